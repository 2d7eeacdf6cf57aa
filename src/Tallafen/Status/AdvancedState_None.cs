/*
 * Advanced-settings state that shows the "none" view on entry and hides it on exit.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_None : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedNoneView.Show();
		}
		
		public override void OnExit()
		{
			this.Owner.advancedNoneView.Hide();
		}
	}
}
