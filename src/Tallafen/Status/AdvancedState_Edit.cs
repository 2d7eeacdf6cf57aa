/*
 * Advanced-settings state that shows the edit view while active and hides it on exit.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_Edit : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedEditView.Show();
		}
		
		public override void OnExit()
		{
			this.Owner.advancedEditView.Hide();
		}
	}
}
