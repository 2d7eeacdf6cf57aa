/*
 * Stores a callback set by Init and invokes it from EndAnimation, and passes sound and voice tags
 * to App playback.
 */
using UnityEngine;
// コールバック
// サウンド追加
public class CutInEffect : MonoBehaviour
{
	// 終了コールバック
	private System.Action m_callback;

	public CutInEffect()
	{
	}

	public void Init(System.Action callback)
	{
		m_callback = callback;
	}

	public void EndAnimation()
	{
		// Skipped when Init was never called or was given null.
		if( m_callback != null ){
			m_callback();
		}
	}
	
	public void PlaySound(string tag)
	{
		App.PlaySound(tag, 1f, false);
	}
	
	public void PlayVoice(string tag)
	{
		App.PlayVoice(tag, 1f, false);
	}
}
