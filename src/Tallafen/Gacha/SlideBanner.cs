/*
 * Turns a horizontal swipe on the banner into prev or next callbacks, using a 70-unit threshold
 * measured from the first touch position. While a rightward drag is past the threshold, the top
 * view's slide frame is disabled, and it is re-enabled on release.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Gacha
{
	public class SlideBanner : EventListener
	{
		private Vector3 m_OldStartPos = Vector3.zero;
		private GachaTopView m_GachaTopView;
		private GachaController m_GachaController; 

		private System.Action m_prevCallback;
		private System.Action m_nextCallback;
		
		public void Init( GachaTopView gachaTopView, System.Action prevCallback, System.Action nextCallback )
		{
			m_prevCallback = prevCallback;
			m_nextCallback = nextCallback;

			m_GachaTopView  = gachaTopView;
		}
		
		public override void OnTouchStart ( EventDispatcher.MousePosition mPos )
		{
			m_OldStartPos = Input.mousePosition;
		}

		public override void OnTouchMove ( EventDispatcher.MousePosition mPos )
		{
			if( ( mPos.current.x - mPos.first.x ) > 70.0f )
			{
				m_GachaTopView.SlideFrameSetEnableFalse();
			}
		}
		
		public override void OnTouchEnd ( EventDispatcher.MousePosition mPos )
		{
			m_GachaTopView.SlideFrameSetEnableTrue();
			// For example, first.x 100 released at 200 gives +100 and calls prev, while release at
			// 40 gives -60, inside the dead zone, so neither runs. Init must run first with
			// non-null callbacks, because they are called without a check.
			if( ( mPos.current.x - mPos.first.x ) > 70.0f )
			{
				m_prevCallback();
			} else if ( ( mPos.current.x - mPos.first.x ) < - 70.0f )
			{
				m_nextCallback();
			}
		}

		public override void OnTouch ( EventDispatcher.MousePosition mPos )
		{
		}
	}
}
