// Stands in for the EMTransition screen-transition asset: a component that fades the screen out
// (covered) or in (revealed) over its duration and then calls the caller's callback.
using System;
using UnityEngine;

public class EMTransition : MonoBehaviour
{
	public float duration = 0.5f;
	float cutoff;
	float m_From, m_To, m_Elapsed;
	Action m_Callback;
	bool m_Running;

	public void FadeOut(Action callback) { Begin(1f, callback); }
	public void FadeIn(Action callback) { Begin(0f, callback); }

	void Begin(float to, Action callback)
	{
		m_From = cutoff;
		m_To = to;
		m_Elapsed = 0f;
		m_Callback = callback;
		m_Running = true;
	}

	void Update()
	{
		if (!m_Running) return;
		m_Elapsed += Time.deltaTime;
		float p = duration > 0f ? Mathf.Clamp01(m_Elapsed / duration) : 1f;
		cutoff = m_From + (m_To - m_From) * p;
		if (p < 1f) return;
		m_Running = false;
		var cb = m_Callback;
		m_Callback = null;
		if (cb != null) cb();
	}
}
