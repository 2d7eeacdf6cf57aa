/*
 * Wraps an EMTransition child for full-screen fades. Init finds it and disables its camera,
 * FadeOut turns the camera on, and FadeIn leaves it as it is. Init must run before either fade.
 */
using System;
using UnityEngine;

namespace Tallafen.Common
{
	public class UiFadeScreen : MonoBehaviour
	{
		private EMTransition m_Transition;
		private Camera m_Camera;

		public UiFadeScreen()
		{
		}
		
		public void Init()
		{
			m_Transition = transform.FindChild("EMTransition").GetComponent<EMTransition>();
			m_Camera = transform.FindChild("EMTransition/Camera").GetComponent<Camera>();
			m_Camera.enabled = false;
		}

		public void FadeOut(System.Action callback)
		{
			m_Transition.FadeOut(callback);
			m_Camera.enabled = true;
		}

		public void FadeIn(System.Action callback)
		{
			m_Transition.FadeIn(callback);
		}
	}
}
