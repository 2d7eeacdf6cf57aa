/*
 * Animates a curtain value toward a target over time in a single coroutine and runs a callback
 * when it arrives.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Tallafen.Battle
{
	/// <summary>
	/// カメラの前の幕を濃くしたり薄くしたりする. 幕が出ている間 isVisible.
	/// </summary>
	public class FadeCamera : MonoBehaviour
	{
		private float m_value;

		public bool isVisible
		{
			get { return m_value > 0f; }
		}

		/// <summary>幕の濃さ (0 透明 .. 1).</summary>
		public float value
		{
			get { return m_value; }
		}

		public void FadeIn(float duration, float delay, Action action)
		{
			FadeIn(duration, delay, 1f, action);
		}

		public void FadeIn(float duration, float delay, float value, Action action)
		{
			// Stopping first cancels any running fade, and that fade's callback then never runs.
			StopAllCoroutines();
			StartCoroutine(Fade(duration, delay, value, action));
		}

		public void FadeOut(float duration, float delay, Action action)
		{
			StopAllCoroutines();
			StartCoroutine(Fade(duration, delay, 0f, action));
		}

		private IEnumerator Fade(float duration, float delay, float to, Action action)
		{
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}
			// The start value is read after the delay, so it continues from wherever an earlier
			// fade stopped; for example 0 to 1 over 0.5 s is at 0.5 after 0.25 s.
			float from = m_value;
			float t = 0f;
			while (t < duration)
			{
				t += Time.deltaTime;
				m_value = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
				yield return null;
			}
			// Set exactly at the end; a duration of zero or less skips the loop and jumps straight
			// here.
			m_value = to;
			if (action != null)
			{
				action();
			}
		}
	}
}
