/*
 * Advanced-settings state that shows the top view on entry and hides it on exit.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_Top : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedTopView.Show();
		}
		
		public override void OnExit()
		{
			this.Owner.advancedTopView.Hide();
		}
	}
}
