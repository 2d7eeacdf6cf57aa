/*
 * Advanced-settings state that shows and hides the same change view that AdvancedState_Change
 * uses.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_GooglePasswordChange : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedChangeView.Show();
		}
		
		public override void OnExit()
		{
			this.Owner.advancedChangeView.Hide();
		}
	}
}
