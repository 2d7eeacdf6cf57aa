/*
 * The water farm object. Selecting it shows a FreshnessBalloon with the in-use water item's
 * condition and plays shower and/or mister effects chosen by the current effect type, sometimes
 * with a rainbow. ChangeItem spawns a swap effect, and OnChangeItem applies the stored item's
 * sprite, title and effect settings. OnCompleteChangeItem lifts the balloon above the new sprite
 * and re-enables the collider.
 */
using System;
using UnityEngine;

namespace Tallafen.Farm
{
	public class WaterServer : FarmObjectBase
	{
		private enum EffectType
		{
			SHOWER = 1,
			MISTER,
			SHOWER_MISTER
		}

		[SerializeField]
		private GameObject m_ShowerEffectPrefab;

		[SerializeField]
		private GameObject m_MisterEffectPrefab;

		[SerializeField]
		private GameObject m_RainbowEffectPrefab;

		private Transform m_BalloonOrigin;

		private FreshnessBalloon m_Balloon;

		[SerializeField]
		private GameObject m_ChangeEffectPrefab;

		private GameObject m_ChangeEffect;

		private FarmItem m_FarmItem;

		/// <summary>
		/// Starts as a shower until SetEffect supplies an item's type.
		/// </summary>
		private WaterServer.EffectType m_EffectType = WaterServer.EffectType.SHOWER;

		/// <summary>
		/// Default mister position; SetEffect replaces x and y and keeps z at -500, while the
		/// shower and rainbow positions never change.
		/// </summary>
		private Vector3 m_MisterPos = new Vector3(112f, 156f, -500f);

		private Vector3 m_ShowerPos = new Vector3(140f, 170f, -500f);

		private Vector3 m_RainbowPos = new Vector3(110f, 0f, 0f);

		public FreshnessBalloon Balloon
		{
			get
			{
				return this.m_Balloon;
			}
		}

		protected override void OnInit()
		{
			this.m_BalloonOrigin = this.transform.FindChild("BalloonOrigin");
			this.m_Balloon = (this.m_BalloonOrigin.FindChild("Balloon").GetComponent(typeof(FreshnessBalloon)) as FreshnessBalloon);
			this.m_Balloon.Init(this.m_View.Camera);
		}

		protected override void OnSelect()
		{
			base.animation.Stop();
			base.animation.Play("WaterServerTouch");
			this.m_Balloon.SetFreshness(this.m_View.FarmController.GetInUseFarmItem(FarmItem.ItemType.WATER).Condition);
			this.m_Balloon.Show();
			this.StartEffect();
		}

		public override void ChangeItem(FarmItem item)
		{
			this.m_BoxCollider.enabled = false;
			this.m_ChangeEffect = (UnityEngine.Object.Instantiate(this.m_ChangeEffectPrefab) as GameObject);
			this.m_ChangeEffect.transform.parent = this.transform;
			// The swap effect sits at half the sprite width, so a 240-wide sprite places it at x
			// 120.
			this.m_ChangeEffect.transform.localPosition = new Vector3(this.m_Sprite.width * 0.5f, 0f, -400f);
			this.m_FarmItem = item;
			App.PlaySound("FARM_ITEM_CHANGE", 1f, false);
			base.animation.Stop();
			base.animation.Play("ChangeWaterServer");
		}

		public void OnChangeItem()
		{
			if (this.m_FarmItem == null)
			{
				return;
			}
			this.m_Balloon.SetTitle(this.m_FarmItem.ItemName);
			this.SetSprite(this.m_FarmItem.AtlasId, this.m_FarmItem.TextureName);
			this.SetEffect(this.m_FarmItem.EffectType, this.m_FarmItem.EffectPos);
			this.m_FarmItem = null;
		}

		public void OnCompleteChangeItem()
		{
			this.ResetBalloonOrigin();
			UnityEngine.Object.Destroy(this.m_ChangeEffect);
			this.m_BoxCollider.enabled = true;
		}

		public void ResetBalloonOrigin()
		{
			// Places the balloon 60 units above the scaled sprite; a height of 200 at scale 1
			// gives y 260.
			this.m_BalloonOrigin.localPosition = new Vector3(this.m_BalloonOrigin.localPosition.x, this.m_Sprite.height * this.m_Sprite.scale.y + 60f, this.m_BalloonOrigin.localPosition.z);
		}

		public void SetEffect(int type, Vector2 pos)
		{
			// A value outside 1 to 3 matches no case in StartEffect, so selecting the object then
			// plays no effect.
			this.m_EffectType = (WaterServer.EffectType)type;
			this.m_MisterPos = new Vector3(pos.x, pos.y, this.m_MisterPos.z);
		}

		public void StartEffect()
		{
			// Range(0,100) on ints yields 0 to 99, so only 0 to 9 give a rainbow, one chance in
			// ten.
			bool flag = (UnityEngine.Random.Range(0, 100) >= 10) ? false : true;
			switch (this.m_EffectType)
			{
			case WaterServer.EffectType.SHOWER:
				this.StartShower(flag);
				break;
			case WaterServer.EffectType.MISTER:
				this.StartMister(flag);
				break;
			// With both effects, only the shower can carry the rainbow; the mister always gets
			// false.
			case WaterServer.EffectType.SHOWER_MISTER:
				this.StartShower(flag);
				this.StartMister(false);
				break;
			}
		}

		private void StartShower(bool withRainbow)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(this.m_ShowerEffectPrefab) as GameObject;
			gameObject.transform.parent = this.transform;
			gameObject.transform.localPosition = this.m_ShowerPos;
			App.PlaySound("FARM_SHOWER", 1f, false);
			if (withRainbow)
			{
				this.StartRainbow(gameObject.transform);
			}
		}

		private void StartMister(bool withRainbow)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(this.m_MisterEffectPrefab) as GameObject;
			gameObject.transform.parent = this.transform;
			gameObject.transform.localPosition = this.m_MisterPos;
			App.PlaySound("FARM_MISTER", 1f, false);
			if (withRainbow)
			{
				this.StartRainbow(gameObject.transform);
			}
		}

		private void StartRainbow(Transform parent)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(this.m_RainbowEffectPrefab) as GameObject;
			// The rainbow is parented to the effect it decorates, so m_RainbowPos is relative to
			// that shower or mister.
			gameObject.transform.parent = parent;
			gameObject.transform.localPosition = this.m_RainbowPos;
			App.PlaySound("FARM_RAINBOW", 1f, false);
		}

		public void CheckCondition()
		{
			int condition = this.m_View.FarmController.GetInUseFarmItem(FarmItem.ItemType.WATER).Condition;
			// A condition of 2 or lower shows the balloon with that heart count and plays a
			// warning sound.
			if (condition <= 2)
			{
				this.m_Balloon.SetFreshness(condition);
				this.m_Balloon.Show();
				App.PlaySound("NOTICE_NG", 1f, false);
			}
		}
	}
}
