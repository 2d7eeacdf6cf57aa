/*
 * Shows a beginner guide in a slide frame and registers with the shared UiController to receive
 * slide events: Show configures and resets the frame, OnMove scrolls it by the vertical drag, and
 * OnClose tears it down.
 */
using UnityEngine;
using System;

namespace Tallafen.Common
{
	public class BeginnerGuideController : MonoBehaviour,ISlideEventReceiver
	{
		[SerializeField] private SlideFrame m_slideFrame;
		[SerializeField] private Camera m_mainCamera;
		public Camera MainCamera
		{
			get { return m_mainCamera; }
			set { m_mainCamera = value; }
		}

		private Action m_closeCallBack;
		public Action CloseCallBack
		{
			set { m_closeCallBack = value; }
		}

		void Start() 
		{
			UiController.GetInstance().AddSlideEventReceiver(this);
		}

		public void Show()
		{
			App.PlaySound("PAGE");
			m_slideFrame.Init(0);
			m_slideFrame.SetSlideRange(1200f);
			m_slideFrame.SetEnable(true);
			m_slideFrame.setArrowUpPosition(-210);
			m_slideFrame.setArrowDownPosition(-1095);
			m_slideFrame.SetArrowEnable(true);
			m_slideFrame.ResetPosition();

		}

		public void OnMove(Vector2 move)
		{
			m_slideFrame.Move(move.y);
		} 

		public UnityEngine.Object GetObject()	{
			return this;
		}

		/// <summary>
		/// Acts only when a callback was set, destroying this object before invoking it; the field
		/// is then cleared, so a second close does nothing.
		/// </summary>
		public void OnClose()
		{
			if( m_closeCallBack != null)
			{
				Destroy( gameObject );
				m_closeCallBack();	
			}	
			m_closeCallBack = null;
		}
	}
}
