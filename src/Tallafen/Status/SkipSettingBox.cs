/*
 * Two-position slider that stores whether enemy events are skipped. Start reads the saved value
 * and puts the button at the left end (off) or the right end (on). A drag moves the button with
 * the pointer. On release the button snaps to one end, the live battle controller is updated if
 * one exists, and the value is saved. OnTouchStart must run first, because move and end both
 * measure from the origin it records.
 */
using UnityEngine;
using Tallafen.Common;

// スキップ設定ボックス。
namespace Tallafen.Status
{
	public class SkipSettingBox : MonoBehaviour
	{
		private const float m_MinPosX = -50.0f;
		private const float m_MaxPosX = 50.0f;
		
		private bool m_skipEnemyEvent;
		
		[SerializeField]
		private UnityEngine.GameObject m_button;
		[SerializeField]
		private UnityEngine.BoxCollider m_collider;

		private float  globalDefaultPositionX = 0.0f;
		private float  localDefaultPositionX  = 0.0f;
		private float  localPositionX   = 0.0f;
		
		private int m_prefsVal = 0;

		// 初期化
		public void Start()
		{
			// PlayerPrefs.GetInt returns 0 for a missing key, so skipping starts off when nothing
			// has been saved.
			this.m_prefsVal = PlayerPrefs.GetInt("SkipEnemyEvent");
			
			this.m_skipEnemyEvent = this.m_prefsVal == 1 ? true : false;

			if(!this.m_skipEnemyEvent)
			{
				localPositionX = m_MinPosX;
			}
			else
			{
				localPositionX = m_MaxPosX;
			}

			TransformWrapper.SetLocalPositionX(this.m_button.transform, localPositionX);

			this.m_button.SetActive(true);
		}

		// スライダの起点をセット
		public void OnTouchStart(Tallafen.Common.EventHandler e)
		{
			globalDefaultPositionX = e.mousePosition.current.x;
			localDefaultPositionX  = this.m_button.transform.localPosition.x;
		}

		// スライダ移動
		public void OnTouchMove(Tallafen.Common.EventHandler e)
		{
			float globalPositionX = e.mousePosition.current.x;
			// The pointer's horizontal movement since the touch began is added to the button's
			// starting x and then clamped; for example, starting at -50 and moving +130 gives 80,
			// which is clamped to 50.
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			
			if(localPositionX < m_MinPosX)
			{
				localPositionX = m_MinPosX;
			}
			else if(localPositionX > m_MaxPosX)
			{
				localPositionX = m_MaxPosX;
			}

			TransformWrapper.SetLocalPositionX(this.m_button.transform, localPositionX);
		}

		// スライダ移動終了
		public void OnTouchEnd(Tallafen.Common.EventHandler e)
		{
			// スライダ移動終了時に右端以外であればゼロ（左端）に寄せる
			float globalPositionX = e.mousePosition.current.x;
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			
			// The button snaps by side, not by distance: any position at or left of centre,
			// including exactly 0, becomes off.
			if(localPositionX <= 0.0f)
			{
				localPositionX = m_MinPosX;
				this.m_skipEnemyEvent = false;
			}
			else
			{
				localPositionX = m_MaxPosX;
				this.m_skipEnemyEvent = true;
			}

			// スライダ移動終了時BattleController.Iがあればset
			if(BattleController.I != null)
			{
				// The saved value is applied to a running battle immediately, not only on the next
				// read of the preference.
				BattleController.I.SkipEnemyEvent = this.m_skipEnemyEvent;
			}

			TransformWrapper.SetLocalPositionX(this.m_button.transform, localPositionX);
			
			this.m_prefsVal = (m_skipEnemyEvent) ? 1 : 0;
			PlayerPrefs.SetInt("SkipEnemyEvent", this.m_prefsVal);
		}
	}
}
