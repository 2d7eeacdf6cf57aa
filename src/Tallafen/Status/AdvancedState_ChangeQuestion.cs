/*
 * Advanced-settings state that shows the change-question view while active and hides it on exit.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_ChangeQuestion : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedChangeQuestionView.Show();
		}
		
		public override void OnExit()
		{
			this.Owner.advancedChangeQuestionView.Hide();
		}
	}
}
