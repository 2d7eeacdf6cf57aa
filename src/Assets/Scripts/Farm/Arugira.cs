/*
 * Runs a farm animal sprite through the FarmObjectBase hooks. Idle time counts down to a random
 * appeal animation. A touch restarts that countdown and switches the farm controller to the SHOP
 * state. A child balloon can be toggled on and off.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	/// <summary>
	/// 家畜アルギラ
	/// </summary>
	public class Arugira : FarmObjectBase
	{
		private readonly float APPEAL_INTERVAL_MIN = 15F;
		private readonly float APPEAL_INTERBAL_MAX = 30F;
		private float m_AppealTime;
		private GameObject m_Balloon;

		protected override void OnInit()
		{
			m_Balloon = transform.FindChild("ArugiraBalloon").gameObject;
			SetBalloonVisible(false);

			ResetAppealTime();
		}
		protected override void OnSelect()
		{
			ResetAppealTime();
			App.PlaySound("FARM_ARUGIRA");
			animation.Stop();
			animation.Play("ArugiraTouch");

			// 出荷畑に遷移する
			m_View.FarmController.ChangeState(FarmController.FarmState.SHOP);
		}
		protected override void OnUpdate()
		{
			if(m_AppealTime > 0F)
			{
				m_AppealTime -= Time.deltaTime;
			}
			else
			{
				animation.Stop();
				animation.Play("ArugiraAppeal");
				ResetAppealTime();
			}
		}

		public void SetImage(int atlasId, int imgId)
		{
			// The custom numeric format keeps the letters as written and pads the number to three
			// digits, so imgId 5 becomes "ARUGIRA_005".
			SetSprite(atlasId, imgId.ToString("ARUGIRA_000"));
		}

		private void ResetAppealTime()
		{
			// Float Random.Range includes both ends, so the next appeal comes 15 to 30 seconds
			// later.
			m_AppealTime = Random.Range(APPEAL_INTERVAL_MIN, APPEAL_INTERBAL_MAX);
		}

		/// <summary>
		/// 中央座標を取得
		/// </summary>
		/// <returns>The position.</returns>
		public Vector3 CenterPos()
		{
			return transform.position + Vector3.up * m_Sprite.height * m_Sprite.scale.y * 0.5F;
		}

		public void SetBalloonVisible(bool isVisible)
		{
	        // Returning early when nothing changes keeps the notice sound from replaying on
	        // repeated calls.
	        if (m_Balloon.activeSelf == isVisible)
	        {
	            return;
	        }
	        m_Balloon.SetActive(isVisible);
			if(isVisible)
			{
				// フキダシの出現音
				Util.SetTimeout( ()=>{ App.PlaySound ("FARM_GOAL_ACHIEVEMENT_NOTICE"); } , 0.2f);
			}
	    }

	}
}
