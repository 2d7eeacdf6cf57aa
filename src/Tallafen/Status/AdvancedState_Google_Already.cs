/*
 * Advanced-settings state that shows the Google "already" view while active and hides it on exit.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_Google_Already : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedGoogleAlreadyView.Show();
		}

		public override void OnExit()
		{
			this.Owner.advancedGoogleAlreadyView.Hide();
		}
	}
}
