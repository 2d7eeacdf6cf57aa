/*
 * Shows the mole item list on entry and hides it without animation on exit.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class State_SelectMoleItem:State<ShopController>
	{
		public override void  OnEnter()
		{
			Owner.SelectMoleItemView.Show();
		}

		public override void OnExit()
		{
			Owner.SelectMoleItemView.Hide(false);
		}
	}
}
