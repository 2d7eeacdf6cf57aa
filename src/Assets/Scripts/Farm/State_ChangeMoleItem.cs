/*
 * Entry sets the centre frame to full alpha and shows the mole change view; exit does nothing.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class State_ChangeMoleItem:State<ShopController>
	{
		public override void  OnEnter()
		{
			Owner.CenterFrame.SetFadeAlphaCollor(1f);
			Owner.ChangeMoleItemView.Show();
		}

		public override void OnExit()
		{
		}
	}
}
