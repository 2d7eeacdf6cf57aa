/*
 * Shows the fertilizer in use. A touch plays an animation and opens a balloon with the in-use
 * fertilizer's condition. CheckCondition opens the same balloon with a warning sound when the
 * condition is 2 or lower. Swapping fertilizer is split across animation events: ChangeItem starts
 * the effect and animation, OnChangeItem applies the new item's title and sprite, and
 * OnCompleteChangeItem repositions the balloon and restores touch.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	/// <summary>
	/// 肥料
	/// </summary>
	public class Fertilizer : FarmObjectBase
	{
		//! フキダシの親
		private Transform m_BalloonOrigin;
		//! フキダシ
		private FreshnessBalloon m_Balloon;
		//! 肥料が変更された際に表示するエフェクト
		[SerializeField]
		private GameObject m_ChangeEffectPrefab;
		//! 肥料が変更された際に表示するエフェクトのインスタンス
		private GameObject m_ChangeEffect;
		//! 変更した肥料
		private FarmItem m_FarmItem;

		public FreshnessBalloon Balloon { get{ return m_Balloon;} }

		protected override void OnInit()
		{
			m_BalloonOrigin = transform.FindChild("BalloonOrigin");
			m_Balloon = m_BalloonOrigin.FindChild("Balloon").GetComponent<FreshnessBalloon>();
			m_Balloon.Init(m_View.Camera);
		}
		protected override void OnSelect()
		{
			animation.Stop();
			animation.Play("FertilizerTouch");
			m_Balloon.SetFreshness( m_View.FarmController.GetInUseFarmItem(FarmItem.ItemType.FERTILIZER).Condition );
			m_Balloon.Show();

	        // 肥料の効果音
	        App.PlaySound("FARM_FERTILISER");
		}
		public override void ChangeItem( FarmItem item )
		{
			// Touch stays off until OnCompleteChangeItem, so the object cannot be selected
			// mid-swap.
			m_BoxCollider.enabled = false;
			m_ChangeEffect = Instantiate(m_ChangeEffectPrefab) as GameObject;
			m_ChangeEffect.transform.parent = transform;
			// The effect sits half the sprite width to the left of the origin, at local z -400.
			m_ChangeEffect.transform.localPosition = new Vector3(-m_Sprite.width * 0.5F, 0F, -400F);
			m_FarmItem = item;

			//肥料変更時の効果音
			App.PlaySound("FARM_ITEM_CHANGE");
			animation.Stop();
			animation.Play("ChangeFertilizer");
		}
		//! アニメーションから呼ばれるイベントを受け取る処理
		public void OnChangeItem()
		{
			if(m_FarmItem == null)
			{
				return;
			}
			m_Balloon.SetTitle(m_FarmItem.ItemName);
			SetSprite(m_FarmItem.AtlasId, m_FarmItem.TextureName);
			// Clearing the stored item makes a repeated event do nothing.
			m_FarmItem = null;
		}
		//! アニメーションから呼ばれるイベントを受け取る処理
		public void OnCompleteChangeItem()
		{
			// This runs after OnChangeItem, so the balloon height uses the new sprite's size.
			ResetBalloonOrigin();
			Destroy(m_ChangeEffect);
			m_BoxCollider.enabled = true;
		}

		/// <summary>
		/// Balloonの親要素の位置のリセット
		/// </summary>
		public void ResetBalloonOrigin()
		{
			// Keeps x and z and places the balloon 50 units above the scaled sprite height; for
			// example, height 120 at scale 1 gives y 170.
			m_BalloonOrigin.localPosition = new Vector3(
				m_BalloonOrigin.localPosition.x,
				m_Sprite.height * m_Sprite.scale.y + 50F,
				m_BalloonOrigin.localPosition.z
			);
		}

		/// <summary>
		/// 肥料の状態に変化があるかのチェック
		/// </summary>
		public void CheckCondition()
		{
			int condition = m_View.FarmController.GetInUseFarmItem(FarmItem.ItemType.FERTILIZER).Condition;
			if(condition <= 2)
			{
				m_Balloon.SetFreshness(condition);
				m_Balloon.Show();
	            App.PlaySound("NOTICE_NG");
	        }
		}
	}
}
