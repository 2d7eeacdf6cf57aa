/*
 * A vertical scroll frame that moves the SlideOrigin child along y between m_MinY and m_MaxY. It
 * allows overscroll of up to SLIDE_MARGIN past either limit. Move applies a drag delta, damped
 * when pushing further past a limit, and restarts a short timer. After that timer runs out, Update
 * either eases the origin back inside the limits or carries on with inertia that shrinks each
 * frame. Init must run first because it finds the children, and Move and Update do nothing until
 * SetEnable(true).
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class SlideFrame : MonoBehaviour
	{
		/// <summary>
		/// Inertia is multiplied by this each frame. Example: 10, then 9, then 8.1, stopping once
		/// below MOVE_MIN.
		/// </summary>
		private const float MOVE_DELTA = 0.9f;
		private const float MOVE_MIN   = 1.0f;
		private const float MOVE_END_MIN = 0.1f;
		/// <summary>
		/// This is the number of seconds after the last Move before inertia or the snap back
		/// starts.
		/// </summary>
		private const float SWIPE_CHECK_INTERVAL = 0.05f;
		private const float SLIDE_MARGIN = 100f;

		private bool m_Enable	= false;
		private float m_MinY	= -300.0f;
		private float m_MaxY	=  300.0f;

		private Transform m_OriginTrans;
		private GameObject m_ArrowUp;
		private GameObject m_ArrowDown;

		private bool m_arrowEnable = true;
		private float m_Timer = 0.0f;
		private float m_MoveY;

		public Transform OriginTrans { get { return m_OriginTrans; } }

		// スライダー監視アップデート
		public System.Action updatingCallback;

		public void Init(float origin)
		{
			// Init sets only the lower limit. The upper limit stays 300 until SetSlideRange or
			// SetLimit changes it.
			m_MinY = origin;

			m_OriginTrans = transform.FindChild("SlideOrigin");
			m_ArrowUp = transform.FindChild("ArrowUp").gameObject;
			m_ArrowDown = transform.FindChild("ArrowDown").gameObject;

			ResetPosition();
		}

		public void SetArrowPosZ(float posZ)
		{
			m_ArrowUp.transform.localPosition = new Vector3(m_ArrowUp.transform.localPosition.x, m_ArrowUp.transform.localPosition.y, posZ);
			m_ArrowDown.transform.localPosition = new Vector3(m_ArrowDown.transform.localPosition.x, m_ArrowDown.transform.localPosition.y, posZ);
		}

		public void SetSlideRange(float range)
		{
			// Example: min -300 with range 500 gives max 200.
			m_MaxY = m_MinY + range;
		}

		public void SetLimit(float minY, float maxY)
		{
			m_MinY = minY;
			m_MaxY = maxY;
		}

		public void SetEnable(bool enable)
		{
			m_Enable = enable;

			// 有効のとき矢印表示
			if (m_Enable)
			{
				ShowArrow();
				return;
			}
			
			// スワイプ終了
			m_MoveY = 0;
			HideArrow();
		}

		private void ShowArrow()
		{
			if (!m_arrowEnable)
			{
				return;
			}

			if (m_ArrowUp == null || m_ArrowDown == null)
			{
				return;
			}

			// スライド不能の場合は矢印表示をOFF
			if (m_MinY == m_MaxY)
			{
				m_ArrowUp.SetActive(false);
				m_ArrowDown.SetActive(false);
				return;
			}

			// 下限なら下矢印消灯
			if (m_OriginTrans.localPosition.y <= m_MinY)
			{
				// At or below m_MinY, the up arrow is hidden and only the down arrow shows.
				m_ArrowUp.SetActive(false);
				m_ArrowDown.SetActive(true);
				return;
			}

			// 上限なら上矢印消灯
			if (m_OriginTrans.localPosition.y >= m_MaxY)
			{
				m_ArrowUp.SetActive(true);
				m_ArrowDown.SetActive(false);
				return;
			}

			// 範囲内なら両矢印点灯
			m_ArrowUp  .SetActive(true);
			m_ArrowDown.SetActive(true);
		}

		private void HideArrow()
		{
			m_ArrowUp  .SetActive(false);
			m_ArrowDown.SetActive(false);
		}

		public void SetArrowEnable(bool enable)
		{
			m_arrowEnable = enable;

			if (enable)
			{
				ShowArrow();
				return;
			}

			HideArrow();
		}

		public void SetPosition(float y)
		{
			// This clamps y to [m_MinY - 100, m_MaxY + 100]. Example: with min -300, y -450 is
			// stored as -400.
			if(y <= m_MinY - SLIDE_MARGIN)
			{
				m_OriginTrans.localPosition = new Vector3( m_OriginTrans.localPosition.x, m_MinY - SLIDE_MARGIN, m_OriginTrans.localPosition.z );
			}
			else if(y >= m_MaxY + SLIDE_MARGIN)
			{
				m_OriginTrans.localPosition = new Vector3( m_OriginTrans.localPosition.x, m_MaxY + SLIDE_MARGIN, m_OriginTrans.localPosition.z );
			}
			else
			{
				m_OriginTrans.localPosition = new Vector3( m_OriginTrans.localPosition.x, y, m_OriginTrans.localPosition.z );
			}
			
			ShowArrow();
		}

		public float GetPosition()
		{
			return m_OriginTrans.localPosition.y;
		}

		public void ResetPosition()
		{
			m_OriginTrans.localPosition = new Vector3( m_OriginTrans.localPosition.x, m_MinY, m_OriginTrans.localPosition.z );
			ShowArrow();
		}

		public void Move(float moveY) 
		{
			if(!m_Enable) return ;

			if(m_OriginTrans == null) return ;

			// ハードリミットを越えようとしている場合は、慣性を減衰させる
			if(m_OriginTrans.localPosition.y > m_MaxY && moveY < 0 ) {
				if( m_OriginTrans.localPosition.y > m_MaxY + 80 && updatingCallback != null )updatingCallback();

				// This is the fraction of the margin still left past the limit, applied squared.
				// Example: 50 past max gives (100 - 50) / 100 = 0.5, so moveY is scaled by 0.25,
				// and 100 past gives 0, which allows no movement.
				float deltaScale = ( ( SLIDE_MARGIN - (m_OriginTrans.localPosition.y - m_MaxY) )/SLIDE_MARGIN);
				moveY = moveY * deltaScale * deltaScale;
			}
			else if(m_OriginTrans.localPosition.y < m_MinY && moveY > 0 ) {
				float deltaScale = ( ( SLIDE_MARGIN - (m_MinY - m_OriginTrans.localPosition.y) )/SLIDE_MARGIN);
				moveY = moveY * deltaScale * deltaScale;
			}

			// The position goes down by moveY, so a positive moveY lowers y.
			SetPosition(m_OriginTrans.localPosition.y - moveY);

			m_MoveY = moveY;
			m_Timer = SWIPE_CHECK_INTERVAL;
		}

		void Update() {
			if(!m_Enable) return ;

			// スワイプ終了してから確認時間分待つ、待ってる間に次のスワイプが挿入されたらリセットされる
			if (m_Timer > 0) {
				m_Timer -= Time.deltaTime;
				return;
			}

			// リミット超えた場合の慣性
			if(m_OriginTrans.localPosition.y > m_MaxY) {
				m_MoveY = 0;
				float delta = m_OriginTrans.localPosition.y - m_MaxY;
				// This eases back 20% of the overshoot per frame. Example: 50 over moves 10,
				// leaving 40. It snaps exactly to the limit once the step is under 0.1, which
				// means an overshoot under 0.5.
				delta *= 0.2f;
				if(Mathf.Abs(delta) < MOVE_END_MIN) {
					SetPosition(m_MaxY);
				}
				else {
					SetPosition(m_OriginTrans.localPosition.y - delta);
				}
				return;
			}

			if(m_OriginTrans.localPosition.y < m_MinY) {
				m_MoveY = 0;
				// delta is negative here, so subtracting it raises y back toward m_MinY.
				float delta = m_OriginTrans.localPosition.y - m_MinY;
				delta *= 0.2f;
				if(Mathf.Abs(delta) < MOVE_END_MIN) {
					SetPosition(m_MinY);
				}
				else {
					SetPosition(m_OriginTrans.localPosition.y - delta);
				}
				return;
			}

			// 減衰しながらスライドさせる
			m_MoveY *= MOVE_DELTA;
			
			if(Mathf.Abs(m_MoveY) < MOVE_MIN) {
				//	スワイプ停止直前の挙動が乱れるので、しきい値以下では動かさない
				// リセット
				m_MoveY = 0;
			}else {
				// スワイプ挿入されなかった場合は指定位置まで減衰させながら移動
				SetPosition(m_OriginTrans.localPosition.y - m_MoveY);
			}
		}

		public void setArrowUpPosition(float Y)
		{
			m_ArrowUp.transform.localPosition = new Vector3( m_ArrowUp.transform.localPosition.x, Y, m_ArrowUp.transform.localPosition.z );;
		}

		public void setArrowDownPosition(float Y)
		{
			m_ArrowDown.transform.localPosition = new Vector3( m_ArrowDown.transform.localPosition.x, Y, m_ArrowDown.transform.localPosition.z );;
		}
		
		public void setLayer(string layerName)
		{
			m_ArrowUp.transform.FindChild("Icon").gameObject.layer = LayerMask.NameToLayer (layerName);;
			m_ArrowDown.transform.FindChild("Icon").gameObject.layer = LayerMask.NameToLayer (layerName);;
		}
	}
}
