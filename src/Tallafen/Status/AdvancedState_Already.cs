/*
 * Advanced-settings state that shows the owner's "already" view on entry and hides it on exit.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_Already : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedAlreadyView.Show();
		}
		
		public override void OnExit()
		{
			this.Owner.advancedAlreadyView.Hide();
		}
	}
}
