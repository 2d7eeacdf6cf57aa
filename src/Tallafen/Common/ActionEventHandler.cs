/*
 * Touch listener that stores the latest pointer position and forwards each touch phase to an
 * optional delegate, passing itself so handlers can read the position and param. Move and touch
 * callbacks share one cooldown timer, counted down each frame in Update; start and end callbacks
 * are never throttled.
 */
using UnityEngine;
using System;

namespace Tallafen.Common
{	
	public class ActionEventHandler : EventListener
	{
		protected enum Type {
			TouchStart,
			TouchMove,
			TouchEnd,
			Touch
		}
		
		[SerializeField]
		protected string m_param;
		
		public string param {
			get { return this.m_param; }
			set { this.m_param = value; }
		}
		
		private float m_timer = 0f;
		[SerializeField]
		protected float interval = 0.3f;
		
		public EventDispatcher.MousePosition mousePosition;

		public Action<ActionEventHandler> OnTouchStartEvent = null;
		public Action<ActionEventHandler> OnTouchMoveEvent = null;
		public Action<ActionEventHandler> OnTouchEndEvent = null;
		public Action<ActionEventHandler> OnTouchEvent = null;
		
		/// <summary>
		/// The target is null until Start runs.
		/// </summary>
		protected GameObject m_target;
		public GameObject target {
			get { return this.m_target; }
		}
		
		void Start()
		{
			this.m_target = this.gameObject;
		}
		
		void Update()
		{
			if (m_timer > 0) {
				m_timer -= Time.deltaTime;
			}
		}

		
		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
			this.mousePosition = mPos;
			
			if (OnTouchStartEvent != null) {
				OnTouchStartEvent (this);
			}
		}
		
		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
			// The shared timer is checked here. With interval 0.3, a move at t = 0 fires, one at t
			// = 0.1 is dropped, and one at t = 0.35 fires.
			if (m_timer > 0) {
				return;
			}
			
			this.mousePosition = mPos;
			
			if (OnTouchMoveEvent != null) {
				OnTouchMoveEvent (this);
			}
			
			m_timer = this.interval;
		}
		
		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
			this.mousePosition = mPos;
			
			if (OnTouchEndEvent != null) {
				OnTouchEndEvent (this);
			}
		}

		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{

			// A recent move also blocks this callback, because both use the same timer.
			if (m_timer > 0) {
				return;
			}
			
			this.mousePosition = mPos;
			
			if (OnTouchEvent != null) {
				OnTouchEvent (this);
			}
			
			m_timer = this.interval;
		}
	}
}
