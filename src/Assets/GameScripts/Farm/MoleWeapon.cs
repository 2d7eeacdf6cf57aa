/*
 * A farm object for the equipped mole item. It pulses its sprite while less than 30 minutes remain
 * and owns a MoleWeaponBalloon that shows the item name and time. ChangeItem starts a swap effect
 * and OnChangeItem applies the stored item. OnCompleteChangeItem then repositions the balloon,
 * removes the effect and re-enables the collider.
 */
using System;
using UnityEngine;

namespace Tallafen.Farm
{
	public class MoleWeapon : FarmObjectBase
	{
		private GameObject m_SoilOption;

		private Transform m_BalloonOrigin;

		private MoleWeaponBalloon m_Balloon;

		private TimeSpan m_TimeSpan;

		private float m_EffectTimer;

		[SerializeField]
		private GameObject m_ChangeEffectPrefab;

		private GameObject m_ChangeEffect;

		private MoleItem m_MoleItem;

		public MoleWeaponBalloon Balloon
		{
			get
			{
				return this.m_Balloon;
			}
		}

		protected override void OnInit()
		{
			this.m_SoilOption = this.transform.FindChild("SoilOption").gameObject;
			this.m_SoilOption.SetActive(true);
			this.m_BalloonOrigin = this.transform.FindChild("BalloonOrigin");
			this.m_Balloon = (this.m_BalloonOrigin.FindChild("Balloon").GetComponent(typeof(MoleWeaponBalloon)) as MoleWeaponBalloon);
			this.m_Balloon.Init();
			// MaxValue keeps OnUpdate at plain white until SetRemainingTime supplies a real span.
			this.m_TimeSpan = TimeSpan.MaxValue;
		}

		protected override void OnSelect()
		{
			App.PlaySound("SELECT", 1f, false);
			base.animation.Stop();
			base.animation.Play("MoleWeaponTouch");
			this.m_Balloon.Show();
		}

		protected override void OnUpdate()
		{
			if (this.m_TimeSpan.TotalMinutes >= 30.0)
			{
				this.m_Sprite.color = Color.white;
				this.m_EffectTimer = 0f;
				return;
			}
			this.m_EffectTimer += Time.deltaTime;
			// Green and blue swing between 0.7 and 1 following |sin(3t)|, while red and alpha are
			// pinned to 1; t=0 gives (1,0.7,0.7,1). A negative span is also under 30 minutes and
			// pulses.
			Color color = Color.white * Mathf.Lerp(0.7f, 1f, Mathf.Abs(Mathf.Sin(this.m_EffectTimer * 3f)));
			color.r = 1f;
			color.a = 1f;
			this.m_Sprite.color = color;
		}

		public void ChangeItem(MoleItem item)
		{
			// An inactive object gets the new item's sprite, effect and title immediately and is
			// activated, then still runs the change animation below.
			if (!base.gameObject.activeSelf)
			{
				this.SetSprite(item.AtlasId, item.TextureName);
				this.SetEffect(item);
				this.m_Balloon.SetTitle(item.ItemName);
				base.gameObject.SetActive(true);
			}
			this.m_BoxCollider.enabled = false;
			this.m_ChangeEffect = (UnityEngine.Object.Instantiate(this.m_ChangeEffectPrefab) as GameObject);
			this.m_ChangeEffect.transform.parent = this.transform;
			this.m_ChangeEffect.transform.localPosition = new Vector3(0f, 0f, -400f);
			this.m_MoleItem = item;
			App.PlaySound("FARM_ITEM_CHANGE", 1f, false);
			base.animation.Stop();
			base.animation.Play("ChangeMoleWeapon");
		}

		public void OnChangeItem()
		{
			if (this.m_MoleItem == null)
			{
				return;
			}
			this.m_Balloon.SetTitle(this.m_MoleItem.ItemName);
			this.SetSprite(this.m_MoleItem.AtlasId, this.m_MoleItem.TextureName);
			this.SetEffect(this.m_MoleItem);
			// Clearing the pending item makes a second OnChangeItem call do nothing.
			this.m_MoleItem = null;
		}

		public void OnCompleteChangeItem()
		{
			this.ResetBalloonOrigin();
			UnityEngine.Object.Destroy(this.m_ChangeEffect);
			this.m_BoxCollider.enabled = true;
		}

		public void SetEffect(MoleItem item)
		{
			if (item.IsNeedOptionSoil)
			{
				this.m_SoilOption.SetActive(true);
			}
			else
			{
				this.m_SoilOption.SetActive(false);
			}
		}

		public void ResetBalloonOrigin()
		{
			// Places the balloon 40 units above the scaled sprite height; a height of 150 at scale
			// 1 gives y 190.
			this.m_BalloonOrigin.localPosition = new Vector3(this.m_BalloonOrigin.localPosition.x, this.m_Sprite.height * this.m_Sprite.scale.y + 40f, this.m_BalloonOrigin.localPosition.z);
		}

		public void SetRemainingTime(TimeSpan time)
		{
			this.m_Balloon.SetTime(time);
			this.m_TimeSpan = time;
		}
	}
}
