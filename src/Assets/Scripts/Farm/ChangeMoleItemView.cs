/*
 * Drives the shop panel for a mole item, using the same Init, Show and Hide sequence as the farm
 * item view but with its own info component, MoleItemInfo. This view tracks no purchased state, so
 * every touch on the buy button goes through a cost confirmation. If the controller reports that a
 * mole item is already in use, a second yes/no dialog must also be accepted before
 * PurchaseMoleItem runs. SetRemainingTime passes countdown updates down to the info panel, and the
 * panel ignores them unless its item is in use.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>
	/// モグラアイテムショップ用クラス
	/// </summary>
	public class ChangeMoleItemView : MonoBehaviour
	{
		private MoleItemInfo m_ItemInfo = null;
		private ShopController m_Controller;

		public ShopController ShopController{
			get{ return this.m_Controller; }
		}

		public void Init(ShopController controller)
		{
			this.m_Controller = controller;
			this.m_ItemInfo = this.transform.FindChild("ItemInfo").GetComponent<MoleItemInfo>();
			this.m_ItemInfo.Init(this);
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

		public void SetItemData(MoleItem item)
		{
			this.m_ItemInfo.SetItemData(item);
		}
			
		public void OnTouchBuyButton()
		{
			string message = string.Format(Util.Translate("FARM_SHOP_PURCHASE_CONFIRM"), this.m_ItemInfo.ItemName);
			// For free items the popup entry is typed MoleFree instead of Mole, so the
			// confirmation dialog can tell the two priced kinds apart.
			var moleType = this.m_ItemInfo.IsFreeItem ? 
				PopupItem.ItemType.MoleFree : PopupItem.ItemType.Mole;
			List<PopupItem> items = new List<PopupItem>{
				new PopupItem(moleType, PopupItem.DisplayType.Consumption, this.m_ItemInfo.Cost, Tallafen.Common.PopupItem.InputSizeType.Normal, true)
			};

			PopupDialog.I.OpenConsumption(message, items, (Tallafen.Common.PopupDialog.ButtonType type) => {
				if( type == PopupDialog.ButtonType.Yes )
				{
					// アイテムをすでに使っている状態で
					// さらに購入をする場合は確認ポップアップを出す
					if( this.m_Controller.MoleItemInUse )
					{
						// This is a second confirmation when buying more while an item is still
						// running; any answer other than Yes cancels the purchase.
						PopupDialog.I.OpenYesNo(Util.Translate("FARM_SHOP_ALREADY_USE_CONFIRM"), (PopupDialog.ButtonType bType) => {
							switch(bType)
							{
							case PopupDialog.ButtonType.Yes:
								this.m_Controller.PurchaseMoleItem();
								break;
							}
						} );
					}
					// アイテムが切れている場合はそのまま購入する
					else
					{
						this.m_Controller.PurchaseMoleItem();
					}
				}
			} , string.Empty);
		}

		/// <summary>
		/// モグラの残り時間の表示を更新する
		/// </summary>
		/// <param name="span">Span.</param>
		public void SetRemainingTime(System.TimeSpan span)
		{
			this.m_ItemInfo.SetRemainingTime(span);
		}
	}
}
