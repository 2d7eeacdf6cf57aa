/*
 * Tells taps apart from drags on a list item. Each touch's absolute movement is summed, and a
 * release is rejected if that sum exceeds MOVE_LIMIT or the flick vector's components add up to
 * more than VECTOR_LIMIT. After a selection, further ones are blocked for m_Interval seconds.
 * Subclasses act by overriding OnSelect.
 */
using UnityEngine;

namespace Tallafen.Common {
	[RequireComponent(typeof(BoxCollider2D))]
	public class SlideListEventListener : EventListener {
		private const float m_Interval = 0.3f;					// 選択 不能周期
		private const float MOVE_LIMIT = 50f;					// 移動距離.
		private const float VECTOR_LIMIT = 25f;					// フリック移動距離.

		private float m_Timer;
		private Vector2 m_TouchMove = Vector2.zero;

		/// <summary>
		/// Update only counts the cooldown down. An override that skips base.Update leaves the
		/// timer stuck and blocks further selections.
		/// </summary>
		public virtual void Update () {
			if (m_Timer > 0) {
				m_Timer -= Time.deltaTime;
				return;
			}
		}

		public override void OnTouchStart( EventDispatcher.MousePosition mPos ){
			m_TouchMove= Vector2.zero;
		}

		public override void OnTouchMove( EventDispatcher.MousePosition mPos ){
			// Absolute values make back-and-forth motion add up. Example: 30 right then 30 left
			// totals 60, which is over 50, so the touch is rejected.
			m_TouchMove += new Vector2( Mathf.Abs( mPos.velocity.x ) , Mathf.Abs( mPos.velocity.y ) );
		}

		public override void OnTouchEnd( EventDispatcher.MousePosition mPos ){
			// 移動距離がMOVE_LIMIT以下ならスワイプとみなさない（スライド中はスワイプが検知される
			if( m_TouchMove.x + m_TouchMove.y > MOVE_LIMIT ) {
				return ;
			}

			// フリック量
			if( mPos.vector.x + mPos.vector.y > VECTOR_LIMIT ) {
				return ;
			}

			if (m_Timer > 0f) return;
			m_Timer = m_Interval;
			
			OnSelect();
		}

		public override void OnTouch( EventDispatcher.MousePosition mPos ){
		}
		protected virtual void OnSelect() {

		}
	}
}
