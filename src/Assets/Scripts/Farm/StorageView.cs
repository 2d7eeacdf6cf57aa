/*
 * Runs the storage screen, whose grow and gallery cards sit in a SlideFrame scrolled by slide
 * events from UiController. On show it computes the gallery completion rate, fades in and brings
 * the cards in one after another; leaving hides the cards, passes the next state to FarmController
 * and fades out. A tap is told apart from a drag by the movement gathered between touch start and
 * end. The grow flow checks conditions, confirms and sends the request, with m_IsAlreadyGrow
 * blocking repeats meanwhile.
 */
using System;
using UnityEngine;
using Tallafen.Common;
using System.Collections.Generic;

namespace Tallafen.Farm
{
	public class StorageView : ViewBase, ISlideEventReceiver
	{
		public enum ItemType
		{
			NONE,
			GROW,
			GALLERY
		}

		private FadeAnim m_FadeAnim;
		private SlideFrame m_SlideFrame;
		private StorageItemGrow m_ItemGrow;
		private StorageItemGallery m_ItemGallery;

		/// <summary>
		/// Maps each item type to its card so OnTouchItemEnd and ChangeState reach cards by type;
		/// filled in OnInit.
		/// </summary>
		private Dictionary<ItemType, StorageItemBase> m_StorageItemDict = new Dictionary<ItemType, StorageItemBase>();
		private ItemType m_TouchItemType;
		private Vector2 m_TouchMove = Vector2.zero;
		private readonly float SLIDE_ORIGIN = -320f;
		/// <summary>
		/// Set when a grow request is sent; OnFinishGrowEffect and OnFailedGrow clear it,
		/// OnCompleteGrow does not.
		/// </summary>
		private bool m_IsAlreadyGrow;


		public void OnFinishGrowEffect()
		{
			m_IsAlreadyGrow = false;
		}

		protected override void OnInit()
		{
			m_FadeAnim = GetComponent<FadeAnim>();
			m_SlideFrame = transform.FindChild("SlideFrame").GetComponent<SlideFrame>();
			m_SlideFrame.Init(SLIDE_ORIGIN);
			m_SlideFrame.SetSlideRange(0f);
			m_SlideFrame.SetEnable(false);

			m_FarmController.UiController.AddSlideEventReceiver(this);

			m_TouchItemType = ItemType.NONE;
			m_ItemGrow = m_SlideFrame.OriginTrans.FindChild("ItemGrow").GetComponent<StorageItemGrow>();
			m_ItemGrow.Init(this);
			m_ItemGallery = m_SlideFrame.OriginTrans.FindChild("ItemGallery").GetComponent<StorageItemGallery>();
			m_ItemGallery.Init(this);
			m_StorageItemDict.Add(ItemType.GROW, m_ItemGrow);
			m_StorageItemDict.Add(ItemType.GALLERY, m_ItemGallery);

			Hide();
		}

		private void OnDestroy()
		{
			// Undoes the registration made in OnInit; UiController is tested with Unity's object
			// check, which is false once it is destroyed.
			if (m_FarmController != null && m_FarmController.UiController)
			{
				m_FarmController.UiController.RemoveSlideEventReceiver(this);
			}
		}
		
		public override void OnShow()
		{
			// gallery
			JSONObject userGolemList = ModelManager<UserGolemModelManager, UserGolemModel>.I.Json;
			SetGalleryData(userGolemList);

			// fade in
			m_FadeAnim.FadeIn(null);
			
			// The slide frame is enabled together with the grow card at 0.08 s, and the gallery
			// card follows at 0.16 s.
			Util.SetTimeout(() => {
				App.PlaySound("PAGE", 1f, false);
				
				m_SlideFrame.SetEnable(true);
				m_ItemGrow.Show(true);
			}, 0.08f);
			Util.SetTimeout(() => m_ItemGallery.Show(true), 0.16f);
		}

		public override void OnHide()
		{
			m_SlideFrame.SetEnable(false);
			m_FadeAnim.FadeOut(null);
		}

		public override void OnTouchBackButton()
		{
			ChangeState(FarmController.FarmState.FARM);
		}

		public override void ForceChangeScene(FarmController.FarmState state)
		{
			ChangeState(state);
		}

		public void ChangeState(FarmController.FarmState state)
		{
			m_SlideFrame.SetEnable(false);
			// Cards hide with animation while the farm state changes and the view fades out.
			foreach (var temp in m_StorageItemDict.Values) {
				temp.Hide(true);
			}
			
			m_FarmController.ChangeState (state);
			m_FadeAnim.FadeOut (null);
		}

		/// <summary>
		/// Only the vertical part scrolls, but both axes count toward drag distance, and only while
		/// a card is held.
		/// </summary>
		public void OnMove(Vector2 move)
		{
			m_SlideFrame.Move(move.y);
			if (m_TouchItemType != ItemType.NONE)
			{
				m_TouchMove += new Vector2(Mathf.Abs(move.x), Mathf.Abs(move.y));
			}
		}

		public UnityEngine.Object GetObject()
		{
			return this;
		}

		public void OnTouchItemStart(ItemType type)
		{
			m_TouchItemType = type;
			m_TouchMove = Vector2.zero;
		}

		public void OnTouchItemEnd(ItemType type)
		{
			// Releasing on a different card from the one pressed cancels the touch with no action.
			if (m_TouchItemType != type)
			{
				m_TouchItemType = ItemType.NONE;
				m_TouchMove = Vector2.zero;
				return;
			}
			m_TouchItemType = ItemType.NONE;
			// Over 50 units of total movement counts as a drag: moves of (10, -30) and (5, 20) add
			// up to 15 + 50 = 65, so no animation plays.
			if (m_TouchMove.x + m_TouchMove.y > 50f)
			{
				m_TouchMove = Vector2.zero;
				return;
			}

			m_TouchMove = Vector2.zero;
			m_StorageItemDict[type].PlayTouchAnim();
		}

		public void SetItemData(StorageItemData data)
		{
			m_ItemGrow.SetCost(data.GrowCost);
		}

		/// <summary>
		/// Checks run in order: a pending grow, a harvest in progress, all golems already
		/// harvestable, then the "gold" balance against the card's CostCount.
		/// </summary>
		public void OnTouchItemGrow()
		{
			if (m_IsAlreadyGrow) {
				return;
			}
			
			if (m_FarmController.IsHarvestProcessing())
			{
				PopupBase<PopupDialog>.I.OpenOk(Util.Translate("FARM_STORAGE_GROW_NOW_HARVESTING"), (type) => {});
				return;
			}
			
			if (m_FarmController.FarmView.GolemController.IsHarvestableAllGolem())
			{
				PopupBase<PopupDialog>.I.OpenOk(Util.Translate("FARM_STORAGE_GROW_ALREADY"), (type) => {});
				return;
			}
			
			int haveExchangePoint = (int)ModelManager<MyExtModelManager, MyExtModel>.I.Json.GetField("gold").n;
            if (haveExchangePoint < m_ItemGrow.CostCount)
            {
                // When the balance is short, a Yes answer opens the cookie controller and no grow
                // request is sent.
                PopupBase<PopupDialog>.I.OpenCustomYesNo(
                    Util.Translate("FARM_STORAGE_GROW_NOT_ENOUGH_COOKIE"),
                    (bType) => {
                        switch (bType)
                        {
                            case PopupDialog.ButtonType.Yes:
                                UiController.GetInstance().CreateCookieController(null);
                                break;
                            case PopupDialog.ButtonType.No:
                                break;
                        }
                    },
                    "移動する",
                    "しない"
                );
            }
            else
            {
                PopupBase<PopupDialog>.I.OpenConsumptionCookie(
                    Util.Translate("FARM_STORAGE_GROW_CONFIRM"),
                    m_ItemGrow.CostCount,
                    (type) => {
                        if (type == PopupDialog.ButtonType.Yes)
                        {
							// The flag is set only after the player confirms, so declining leaves
							// grow available.
							m_FarmController.SendStorageGrow(m_ItemGrow.CostCount);
							m_IsAlreadyGrow = true;
                        }
                    }
                );
            }
		}

		/// <summary>
		/// Returns to the farm; m_IsAlreadyGrow stays set until OnFinishGrowEffect.
		/// </summary>
		public void OnCompleteGrow()
		{
			App.PlayVoice("GrowGolem", 1f, false);
			ChangeState(FarmController.FarmState.FARM);
		}

		public void OnFailedGrow()
		{
			m_IsAlreadyGrow = false;
		}
		
		public void UpdateGrowGolemCost(int cost)
		{
			m_ItemGrow.SetCost(cost);
		}

		private void ShowPopUp(string tag, Action callback)
		{
			PopupBase<PopupDialog>.I.OpenOk(Util.Translate(tag), (type) =>
			{
				if (callback != null)
				{
					callback();
				}
			});
		}

		private void SetGalleryData(JSONObject userGolemList)
		{
			int total = userGolemList.list.Count;
			int count = 0;

			foreach (JSONObject temp in userGolemList.list)
			{
				int tmpCount = (int)temp.GetField("count").n;
				if (tmpCount != 0)
				{
					count += 1;
				}
			}

			// Percentage of entries with a nonzero count, truncated by integer division: 7 of 20
			// gives 35, 2 of 3 gives 66.
			int rate = 100 * count / total;
			m_ItemGallery.SetCompRate(rate);
		}
	}
}
