/*
 * Touch listener that reacts to exactly one kind of touch event, chosen by m_type, and forwards it
 * by calling SendMessage on m_controller with the method named m_fn. It passes itself as the
 * argument, so the receiver can read mousePosition, param and target. TouchMove and Touch are
 * throttled: after each forwarded event, Update counts m_timer down from interval, and events that
 * arrive before it reaches zero are dropped.
 */
using UnityEngine;
using System;

namespace Tallafen.Common
{
	public class EventHandler : EventListener
	{
		/**
		 * Type
		 * 
		 */
		protected enum Type
		{
			TouchStart, TouchMove, TouchEnd, Touch
		};

		/// <summary>
		/// Throttle time in seconds for TouchMove and Touch. For example, with 0.3 a Touch at 0s is
		/// forwarded, one at 0.2s is dropped and one at about 0.31s is forwarded.
		/// </summary>
		[SerializeField]
		private float interval = 0.3f;

		[SerializeField]
		protected GameObject m_controller;

		[SerializeField]
		protected string m_fn;

		[SerializeField]
		protected string m_param;

		[SerializeField]
		protected EventHandler.Type m_type = EventHandler.Type.Touch;

		/// <summary>
		/// Assigned to this GameObject in Start and null before that.
		/// </summary>
		protected GameObject m_target;

		private float m_timer;
		/**
		 * 呼ばれたメソッド内から参照できるマウスの状態
		 * 
		 */
		public EventDispatcher.MousePosition mousePosition;

		/// <summary>
		/// Write-only, so the controller can be changed from code but not read back through this
		/// property.
		/// </summary>
		public GameObject controller
		{
			set
			{
				m_controller = value;
			}
		}

		public string fn
		{
			get
			{
				return m_fn;
			}
			set
			{
				m_fn = value;
			}
		}

		public string param
		{
			get
			{
				return m_param;
			}
			set
			{
				m_param = value;
			}
		}

		public GameObject target
		{
			get
			{
				return m_target;
			}
		}

		void Start()
		{
			m_target = gameObject;
		}

		void Update()
		{
			if (m_timer > 0f)
			{
				m_timer -= Time.deltaTime;
			}
		}

		/**
		 * Overrides
		 * 
		 */

		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
			if (m_type == Type.TouchStart)
			{
				mousePosition = mPos;
				// SendMessage with default options logs an error if m_controller has no method
				// named m_fn. mousePosition is set first so the receiver reads this event's
				// position.
				m_controller.SendMessage(m_fn, this);
			}
		}

		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
			if (m_timer > 0f)
			{
				return;
			}

			if (m_type == Type.TouchMove)
			{
				mousePosition = mPos;
				m_controller.SendMessage(m_fn, this);
				// Starts the throttle window that OnTouchMove and OnTouch check before forwarding.
				m_timer = interval;
			}
		}

		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
			if (m_type == Type.TouchEnd)
			{
				mousePosition = mPos;
				m_controller.SendMessage(m_fn, this);
			}
		}

		public override  void OnTouch(EventDispatcher.MousePosition mPos)
		{
			if (m_timer > 0f)
			{
				return;
			}

			if (m_type == Type.Touch)
			{
				mousePosition = mPos;
				m_controller.SendMessage(m_fn, this);
				m_timer = interval;
			}
		}
	}
}
