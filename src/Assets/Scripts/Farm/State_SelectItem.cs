/*
 * Shows the item list and notifies the farm controller on entry, and hides it without animation on
 * exit.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class State_SelectItem:State<ShopController>
	{
		public override void  OnEnter()
		{
			Owner.SelectItemView.Show();
			Owner.ShopView.FarmController.OnChangeShopItemListView();
		}

		public override void OnExit()
		{
			Owner.SelectItemView.Hide(false);
		}
	}
}
