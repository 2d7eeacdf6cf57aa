/*
 * Advanced-settings state for the question view. On both entry and exit it deactivates the view's
 * confirmation and secret-question sub-objects, so every entry starts with both panels closed.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedState_Question : State<AdvancedView>
	{
		public override void OnEnter()
		{
			this.Owner.advancedQuestionView.Show();
			this.Owner.advancedQuestionView.advancedConfView.gameObject.SetActive(false);
			this.Owner.advancedQuestionView.secretQuestionView.gameObject.SetActive(false);
		}
		
		public override void OnExit()
		{
			this.Owner.advancedQuestionView.Hide();
			this.Owner.advancedQuestionView.advancedConfView.gameObject.SetActive(false);
			this.Owner.advancedQuestionView.secretQuestionView.gameObject.SetActive(false);
		}
	}
}
