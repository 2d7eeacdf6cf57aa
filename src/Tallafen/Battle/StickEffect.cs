/*
 * Plays a lightning particle effect. Play shows the object and starts two coroutines: one fires
 * OnLightnigFinish after 0.4 s, the other fires OnFinish once no child particle system is playing
 * and then hides the object.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Tallafen.Battle
{
public class StickEffect : MonoBehaviour
{
	#region 公開パラメータ

	[SerializeField]
	private ParticleSystem m_Lightning;

	#endregion

    public Action OnLightnigFinish;
    public Action OnFinish;

    // 電撃Start
    public void Play()
    {
        gameObject.SetActive(true);

        StartCoroutine(WatchLightnigFinishEvent());
        StartCoroutine(WatchFinishEvent());
    }

    private IEnumerator WatchLightnigFinishEvent()
    {
        yield return new WaitForSeconds(0.4f);

        if (OnLightnigFinish != null)
        {
            OnLightnigFinish();
        }
    }

    private IEnumerator WatchFinishEvent()
    {
        //DIピカピカが終わるまで監視
        var isPlaying = true;
		while( isPlaying )
        {
			// The first check happens one frame after Play.
			yield return null;

			bool isActive = false;
            // GetComponentsInChildren includes this object and skips inactive children.
            foreach(var ps in GetComponentsInChildren<ParticleSystem>())
            {
				if( ps.isPlaying )
                {
					isActive = true;
					break;
				}
			}
			isPlaying = isActive;
		}

        if (OnFinish != null)
        {
            OnFinish();
        }

        // Deactivating stops this object's coroutines, so if the particles end within 0.4 s,
        // OnLightnigFinish never fires.
        gameObject.SetActive(false);
    }
}
}
