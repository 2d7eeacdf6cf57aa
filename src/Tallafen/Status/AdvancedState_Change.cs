/*
 * Advanced-settings state that shows the change view on entry and hides it on exit.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_Change : State<AdvancedView>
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
