/*
 * Plays a skill effect and calls back once it ends. Play stores the callback and starts a
 * coroutine that waits for the Animation to stop, then calls Stop, which hides the object and
 * calls the callback once.
 */
using UnityEngine;
using System.Collections;

namespace Tallafen.Battle
{
	/// <summary>
	/// スキル発動の演出. 再生中は戦闘を止める. 終わると onEnd で戦闘を返す.
	/// </summary>
	public class BattleSkillEffect : MonoBehaviour
	{
		private System.Action m_onEnd;

		public void Play(System.Action onEnd)
		{
			m_onEnd = onEnd;
			gameObject.SetActive(true);
			StartCoroutine(WaitEnd());
		}

		/// <summary>
		/// 演出のアニメーションが終わるまで待って止める.
		/// </summary>
		private IEnumerator WaitEnd()
		{
			var anim = GetComponent<Animation>();
			// Waits at least one frame; with no Animation component it stops after that frame.
			do
			{
				yield return null;
			} while (anim != null && anim.isPlaying);
			Stop();
		}

		public void Stop()
		{
			// Deactivating the object also stops its running coroutines in Unity, so an early Stop
			// ends WaitEnd.
			gameObject.SetActive(false);
			var onEnd = m_onEnd;
			// Cleared before the call so the callback runs at most once, even if Stop is called
			// again.
			m_onEnd = null;
			if (onEnd != null)
			{
				onEnd();
			}
		}
	}
}
