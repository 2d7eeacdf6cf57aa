using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// Sits on a camera and turns the finger (mouse button 0) into calls on the EventListeners of
	/// the collider under it: OnTouchStart on press, OnTouchMove while held, OnTouchEnd and then
	/// OnTouch on release. The object hit on press keeps the touch until release, even when the
	/// finger leaves it. The owner calls DispatchEvent once a frame.
	/// </summary>
	public class EventDispatcher : MonoBehaviour
	{
		/// <summary>
		/// Touch positions: current, first and latest in world units of the camera, raw in screen
		/// pixels. velocity is the move since the last frame, vector the move since the press.
		/// </summary>
		public class MousePosition
		{
			public class Raw
			{
				public Vector3 current;
				public Vector3 first;
				public Vector3 latest;
			}

			public Vector3 current;
			public Vector3 first;
			public Vector3 latest;
			public Raw raw = new Raw();

			public Vector3 velocity { get { return current - latest; } }
			public Vector3 vector { get { return current - first; } }
			public float sqrSpeed { get { return velocity.sqrMagnitude; } }
		}

		// 一本指なので、押したフレームで最初に拾ったディスパッチャが離すまでタッチを持つ
		private static EventDispatcher s_Owner;
		private static int s_PressFrame = -1;

		private bool m_Enable = true;
		private Camera m_Camera;
		private GameObject m_Target;
		private MousePosition m_MousePosition = new MousePosition();
		private int m_LastFrame = -1;
		private bool m_LastResult;

		public void SetEnable(bool enable)
		{
			m_Enable = enable;
			if (!enable)
			{
				ReleaseTouch();
			}
		}

		/// <summary>
		/// Returns true when this dispatcher took the touch of this frame. A second call in the
		/// same frame answers the same without calling the listeners again.
		/// </summary>
		public bool DispatchEvent()
		{
			if (m_LastFrame == Time.frameCount)
			{
				return m_LastResult;
			}
			m_LastFrame = Time.frameCount;
			m_LastResult = Dispatch();
			return m_LastResult;
		}

		private bool Dispatch()
		{
			if (!m_Enable || !gameObject.activeInHierarchy)
			{
				return false;
			}

			if (Input.GetMouseButtonDown(0))
			{
				if (s_PressFrame == Time.frameCount)
				{
					// 他のディスパッチャが拾った
					return false;
				}
				GameObject target = Pick();
				if (target == null)
				{
					return false;
				}
				if (s_Owner != null)
				{
					s_Owner.ReleaseTouch();
				}
				s_Owner = this;
				s_PressFrame = Time.frameCount;
				m_Target = target;
				UpdatePosition(true);
				foreach (EventListener listener in Listeners())
				{
					listener.OnTouchStart(m_MousePosition);
				}
				return true;
			}

			if (s_Owner != this || m_Target == null)
			{
				return false;
			}

			if (Input.GetMouseButton(0))
			{
				UpdatePosition(false);
				foreach (EventListener listener in Listeners())
				{
					listener.OnTouchMove(m_MousePosition);
				}
				return true;
			}

			if (Input.GetMouseButtonUp(0))
			{
				UpdatePosition(false);
				EventListener[] listeners = Listeners();
				ReleaseTouch();
				foreach (EventListener listener in listeners)
				{
					listener.OnTouchEnd(m_MousePosition);
				}
				foreach (EventListener listener in listeners)
				{
					// OnTouchEnd may have destroyed it
					if (listener != null)
					{
						listener.OnTouch(m_MousePosition);
					}
				}
				return true;
			}

			// ボタンが離されたフレームを逃したときは、タッチを捨てる
			ReleaseTouch();
			return false;
		}

		private Camera GetCamera()
		{
			if (m_Camera == null)
			{
				m_Camera = GetComponent<Camera>();
				if (m_Camera == null)
				{
					m_Camera = Camera.main;
				}
			}
			return m_Camera;
		}

		/// <summary>
		/// The nearest collider along the camera ray through the finger that carries a listener.
		/// </summary>
		private GameObject Pick()
		{
			Camera cam = GetCamera();
			if (cam == null)
			{
				return null;
			}
			Ray ray = cam.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity);
			GameObject nearest = null;
			float distance = Mathf.Infinity;
			foreach (RaycastHit hit in hits)
			{
				if (hit.collider == null || !hit.collider.enabled)
				{
					continue;
				}
				GameObject go = hit.collider.gameObject;
				if (go.GetComponent<EventListener>() == null)
				{
					continue;
				}
				if (hit.distance < distance)
				{
					distance = hit.distance;
					nearest = go;
				}
			}
			return nearest;
		}

		private EventListener[] Listeners()
		{
			if (m_Target == null)
			{
				return new EventListener[0];
			}
			return m_Target.GetComponents<EventListener>();
		}

		private void UpdatePosition(bool isFirst)
		{
			Vector3 screen = Input.mousePosition;
			Camera cam = GetCamera();
			Vector3 world = cam != null ? cam.ScreenToWorldPoint(screen) : screen;
			if (isFirst)
			{
				m_MousePosition = new MousePosition();
				m_MousePosition.first = m_MousePosition.latest = world;
				m_MousePosition.raw.first = m_MousePosition.raw.latest = screen;
			}
			else
			{
				m_MousePosition.latest = m_MousePosition.current;
				m_MousePosition.raw.latest = m_MousePosition.raw.current;
			}
			m_MousePosition.current = world;
			m_MousePosition.raw.current = screen;
		}

		private void ReleaseTouch()
		{
			m_Target = null;
			if (s_Owner == this)
			{
				s_Owner = null;
			}
		}

		void OnDisable()
		{
			ReleaseTouch();
		}
	}
}
