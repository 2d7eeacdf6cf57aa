/*
 * On entry hides the back button and sets IsComminucation, then in the AchievementRequest callback
 * shows the view, shows the Google Play frame and back button only outside the tutorial, and
 * clears the flag; exit hides the view without animation.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	public class State_ArugiraChallenge : State<ShopController>
	{
		public override void OnEnter()
		{
			Owner.ShopView.FarmController.UiController.SetBackButtonVisible(false);
			Owner.ArugiraChallengeView.IsComminucation = true;

			Owner.ShopView.FarmController.AchievementRequest(() => {
				Owner.ArugiraChallengeView.Show();

				if (Owner.ShopView.FarmController.IsArugiraChallengeTutorial)
				{
					Owner.ArugiraChallengeView.GooglePlayFrame.Hide(false);
					Owner.ShopView.FarmController.UiController.SetBackButtonVisible(false);
				}
				else
				{
					Owner.ArugiraChallengeView.GooglePlayFrame.Show(true);
					Owner.ShopView.FarmController.UiController.SetBackButtonVisible(true);
				}

				Owner.ArugiraChallengeView.IsComminucation = false;

			}, false);

		}

		public override void OnExit()
		{
			Owner.ArugiraChallengeView.Hide(false);
		}
	}
}
