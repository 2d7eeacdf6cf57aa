/*
 * Turns a horizontal swipe into the previous or next callback given to Init.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class SlideBalloon : EventListener{
		private Action m_prevCallback;
		private Action m_nextCallback;

		private Vector3 m_OldStartPos = Vector3.zero;

		public void Init( Action prevCallback, Action nextCallback )
		{
			this.m_prevCallback = prevCallback;
			this.m_nextCallback = nextCallback;
		}

		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
			m_OldStartPos = Input.mousePosition;
		}

		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
		}

		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
			//右へスライド
			if (mPos.current.x - mPos.first.x > 20f )
			{
				this.m_prevCallback();
			}
			//左へ
			else if (mPos.current.x - mPos.first.x < -20f )
			{
				this.m_nextCallback();
			}
		}

		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{
		}
	}
}
