/*
 * Turns a drag into per-frame movement in world units for registered receivers. Init finds the
 * child camera's EventDispatcher and works out a pixels-to-world factor. Update runs the
 * dispatcher only while receivers exist and no popup is open. Once OnTouchStart sets the touched
 * flag, each frame sends the scaled screen delta since the last frame to every receiver. This
 * continues until the mouse button is released or OnTouchEnd clears the flag.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Common
{
	public class SlideEventView : EventListener
	{
		private Collider m_Collider;
		private Vector3 m_OldStartPos = Vector3.zero;
		private bool m_IsTouched;

		private EventDispatcher m_EventDispatcher;
		private List<ISlideEventReceiver> m_ReceiverList = new List<ISlideEventReceiver>();

		private float m_ConvertValue;

		public void Init()
		{
			m_EventDispatcher = transform.FindChild("SlideEventCamera").GetComponent<EventDispatcher>();
			Camera cam = m_EventDispatcher.GetComponent<Camera>();

			// This is world units per screen pixel for an orthographic camera. Example: size 5 and
			// height 1000 give 10 / 1000 = 0.01.
			m_ConvertValue = cam.orthographicSize * 2 / Screen.height;
		}

		public void AddReceiver(ISlideEventReceiver receiver)
		{
			if (m_ReceiverList.Contains(receiver))
			{
				return;
			}

			m_ReceiverList.Add(receiver);
		}

		public void RemoveReceiver(ISlideEventReceiver receiver)
		{
			if (!m_ReceiverList.Contains(receiver))
			{
				return;
			}

			m_ReceiverList.Remove(receiver);
		}

		void Update () 
		{
			// With no receivers the dispatcher is not run at all, so no touch start is seen
			// either.
			if (m_ReceiverList.Count == 0) return;
			if (PopupDialog.I.IsOpen) return;

			m_EventDispatcher.DispatchEvent();

			if (!m_IsTouched)	return;

			OnTouchMoveLocal (Input.mousePosition);
			if (Input.GetMouseButtonUp (0)) {
				OnTouchEndAction ();
			}
		}

		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
			m_IsTouched = true;
			m_OldStartPos = Input.mousePosition;
		}

		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
		}

		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{
		}

		public void OnTouchMoveLocal(Vector3 pos)
		{
			// The delta is old minus new, so moving the pointer up gives a negative y. Example:
			// from (100,200) to (100,250) gives (0,-50), which times 0.01 is (0,-0.5).
			Vector3 velocity = m_OldStartPos - pos;
			
			// Receivers whose GetObject returns null are dropped before anyone is notified.
			m_ReceiverList.RemoveAll(item => item.GetObject () == null);
			foreach (ISlideEventReceiver item in m_ReceiverList)
			{
				item.OnMove(new Vector2(velocity.x, velocity.y) * m_ConvertValue);
			}

			// This reads Input.mousePosition rather than pos, so the next delta is measured from
			// the current pointer.
			m_OldStartPos = Input.mousePosition;
		}

		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
			OnTouchEndAction ();
		}

		private void OnTouchEndAction()
		{
			m_IsTouched = false;
			m_OldStartPos = Vector3.zero;
		}
	}
}
