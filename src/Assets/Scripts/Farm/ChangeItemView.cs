/*
 * Drives the shop panel for a single farm item and hands its decisions to the ShopController. Init
 * finds the child "ItemInfo" component and gives it this view, and from then on display calls go
 * down to that panel while touch events come back up. Show opens the controller's center frame and
 * reveals the item image in the frame's completion callback, and the info panel itself appears
 * after a 0.1 second timeout. The purchase and refresh handlers read the flags that the info panel
 * stored in SetItemData. Init must run before any other member, because every method dereferences
 * the fields it sets.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>
	/// 牧場お買物アイテム表示管理用クラス
	/// </summary>
	public class ChangeItemView : MonoBehaviour
	{
		private ItemInfo m_ItemInfo = null;
		private ShopController m_Controller;

		public ShopController ShopController{
			get{ return this.m_Controller; }
		}

		public void Init(ShopController controller)
		{
			this.m_Controller = controller;
			this.m_ItemInfo = this.transform.FindChild("ItemInfo").GetComponent<ItemInfo>();
			this.m_ItemInfo.Init(this);
		}

		public Transform PurchaseButtonTrans()
		{
			return this.m_ItemInfo.ChangeButtonTrans;
		}

		public void Show()
		{
			this.m_Controller.CenterFrame.Show(()=>{this.m_ItemInfo.ShowItem();});

			Util.SetTimeout(()=>{this.m_ItemInfo.Show();}, 0.1f);
		}

		public void Hide(System.Action callback)
		{
			this.m_ItemInfo.Hide();
			this.m_Controller.CenterFrame.Hide(callback);
		}

		public void SetItemData(FarmItem item)
		{
			this.m_ItemInfo.SetItemData(item);
		}

		/// <summary>
		/// The checks run in a fixed order: an item in use is ignored, an owned item is switched
		/// to, the tutorial buys with no dialog, and any other case asks for confirmation with the
		/// item's cost.
		/// </summary>
		public void OnTouchBuyButton()
		{
			// 使用中では処理しない
			if( this.m_ItemInfo.IsInUse ) return;

			// 購入済みであれば、変更する
			if( this.m_ItemInfo.IsPurchased )
			{
				this.m_Controller.ChangeItem();
				return;
			}

			// 収穫からの一連のチュートリアル中は確認なしで購入する
			if( this.m_Controller.ShopView.FarmController.IsHarvestAndPurchaseTutorial )
			{
				this.m_Controller.ShopView.FarmController.OnTouchPurchaseButton();
				this.m_Controller.PurchaseItem();
				return;
			}
				
			string message = string.Format(Util.Translate("FARM_SHOP_PURCHASE_CONFIRM"), this.m_ItemInfo.ItemName);
			List<PopupItem> items = new List<PopupItem>{
				new PopupItem(PopupItem.ItemType.Money, PopupItem.DisplayType.Consumption, this.m_ItemInfo.Cost, Tallafen.Common.PopupItem.InputSizeType.Normal, true)
			};

			// Only the Yes button buys the item; any other button type closes the dialog and does
			// nothing.
			PopupDialog.I.OpenConsumption(message, items, (Tallafen.Common.PopupDialog.ButtonType type) => {
				if( type == PopupDialog.ButtonType.Yes )
				{
					this.m_Controller.PurchaseItem();
				}
			} , string.Empty);
		}

		public void OnTouchRefreshButton()
		{
			// Refreshing applies only to owned items, so a touch on an item that has not been
			// bought is ignored.
			if( !this.m_ItemInfo.IsPurchased ) return;

			this.m_Controller.RefreshItem();
		}
	}
}
