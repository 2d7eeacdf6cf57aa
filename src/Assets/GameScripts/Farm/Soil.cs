/*
 * The soil farm object: its sprite, a SoilOption overlay drawn from the same atlas, and a
 * FreshnessBalloon that shows the soil item's condition as hearts. ChangeItem spawns two effects,
 * one on the soil and one on the overlay. OnChangeItem then applies the stored item, and
 * OnCompleteChangeItem clears the effects. CheckCondition warns when the in-use soil's condition
 * is 2 or lower.
 */
using System;
using UnityEngine;

namespace Tallafen.Farm
{
	public class Soil : FarmObjectBase
	{
		private exSprite m_SoilOption;

		private FreshnessBalloon m_Balloon;

		[SerializeField]
		private GameObject m_ChangeEffectPrefab1;

		[SerializeField]
		private GameObject m_ChangeEffectPrefab2;

		private GameObject m_ChangeEffect1;

		private GameObject m_ChangeEffect2;

		private FarmItem m_FarmItem;

		public FreshnessBalloon Balloon
		{
			get
			{
				return this.m_Balloon;
			}
		}

		protected override void OnInit()
		{
			this.m_Balloon = (this.transform.FindChild("BalloonOrigin/Balloon").GetComponent(typeof(FreshnessBalloon)) as FreshnessBalloon);
			// The view camera is handed on to the balloon's Freshness child through
			// FreshnessBalloon.Init.
			this.m_Balloon.Init(this.m_View.Camera);
			this.m_SoilOption = (this.transform.FindChild("SoilOption").GetComponent(typeof(exSprite)) as exSprite);
		}

		protected override void OnSelect()
		{
			base.animation.Stop();
			base.animation.Play("SoilTouch");
			this.m_Balloon.SetFreshness(this.m_View.FarmController.GetInUseFarmItem(FarmItem.ItemType.SOIL).Condition);
			this.m_Balloon.Show();
			App.PlaySound("FARM_SOIL", 1f, false);
		}

		public override void ChangeItem(FarmItem item)
		{
			this.m_BoxCollider.enabled = false;
			// Clears any effects still held, for example from GolemGrowEffect, so the new ones
			// replace them instead of piling up.
			this.DestroyEffect();
			this.m_ChangeEffect1 = (UnityEngine.Object.Instantiate(this.m_ChangeEffectPrefab1) as GameObject);
			this.m_ChangeEffect1.transform.parent = this.transform;
			this.m_ChangeEffect1.transform.localPosition = new Vector3(0f, 0f, -400f);
			this.m_ChangeEffect2 = (UnityEngine.Object.Instantiate(this.m_ChangeEffectPrefab2) as GameObject);
			this.m_ChangeEffect2.transform.parent = this.m_SoilOption.transform;
			this.m_ChangeEffect2.transform.localPosition = new Vector3(0f, -100f, -400f);
			this.m_FarmItem = item;
			App.PlaySound("FARM_ITEM_CHANGE", 1f, false);
			base.animation.Stop();
			base.animation.Play("ChangeSoil");
		}

		public void OnChangeItem()
		{
			if (this.m_FarmItem == null)
			{
				return;
			}
			this.m_Balloon.SetTitle(this.m_FarmItem.ItemName);
			this.SetSoilImage(this.m_FarmItem);
			this.m_FarmItem = null;
		}

		public void OnCompleteChangeItem()
		{
			this.DestroyEffect();
			this.m_BoxCollider.enabled = true;
		}

		private void DestroyEffect()
		{
			// The null checks and resets let this run from ChangeItem, OnCompleteChangeItem and
			// the timeout in any order without destroying twice.
			if (this.m_ChangeEffect1 != null)
			{
				UnityEngine.Object.Destroy(this.m_ChangeEffect1);
				this.m_ChangeEffect1 = null;
			}
			if (this.m_ChangeEffect2 != null)
			{
				UnityEngine.Object.Destroy(this.m_ChangeEffect2);
				this.m_ChangeEffect2 = null;
			}
		}

		public void SetSoilImage(FarmItem item)
		{
			this.SetSprite(item.AtlasId, item.TextureName);
			// The overlay texture is looked up in m_Atlas as the SetSprite call above leaves it,
			// so that call must come first.
			this.m_SoilOption.SetSprite(this.m_Atlas, this.m_Atlas.GetIndexByName(item.SoilOptionTextureName));
		}

		public void GolemGrowEffect()
		{
			this.DestroyEffect();
			this.m_ChangeEffect2 = (UnityEngine.Object.Instantiate(this.m_ChangeEffectPrefab2) as GameObject);
			this.m_ChangeEffect2.transform.parent = this.m_SoilOption.transform;
			this.m_ChangeEffect2.transform.localPosition = new Vector3(0f, -100f, -400f);
			App.PlaySound("FARM_ITEM_CHANGE", 1f, false);
			// DestroyEffect is passed to Util.SetTimeout with 3f and clears whatever effects are
			// held when it runs.
			Util.SetTimeout(delegate
			{
				this.DestroyEffect();
			}, 3f);
		}

		public void CheckCondition()
		{
			int condition = this.m_View.FarmController.GetInUseFarmItem(FarmItem.ItemType.SOIL).Condition;
			// A condition of 2 or lower, negatives included, shows the balloon with that heart
			// count and plays a warning sound; 3 and above do nothing.
			if (condition <= 2)
			{
				this.m_Balloon.SetFreshness(condition);
				this.m_Balloon.Show();
				App.PlaySound("NOTICE_NG", 1f, false);
			}
		}
	}
}
