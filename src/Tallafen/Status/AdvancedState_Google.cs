/*
 * Advanced-settings state that shows the Google view on entry and hides it on exit.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_Google : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedGoogleView.Show();
		}
		
		public override void OnExit()
		{
			this.Owner.advancedGoogleView.Hide();
		}
	}
}
