/*
 * Entry brings the centre frame to full alpha, shows the change-item view and notifies the farm
 * controller; exit does nothing.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class State_ChangeItem:State<ShopController>
	{
		public override void  OnEnter()
		{
			Owner.CenterFrame.SetFadeAlphaCollor(1f);
			Owner.ChangeItemView.Show();
			Owner.ShopView.FarmController.OnChangeShopItemChangeView();
		}

		public override void OnExit()
		{
		}
	}
}
