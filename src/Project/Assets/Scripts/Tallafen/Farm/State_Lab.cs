/*
 * Lab screen state. It sets the title and header, hides the footer, makes LabView current, shows
 * it and fades in; leaving hides only LabView. The back button is hidden while the golem-upgrade
 * tutorial flag is set and shown otherwise.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class State_Lab : State<FarmController>
    {
        public State_Lab()
        {
        }

        public override void OnEnter()
        {
            Owner.UiController.SetTitle(Util.Translate("FARM_LAB_TITLE"));
            Owner.UiController.SetHeaderBackgroundVisible(true);
            if (Owner.IsGolemUpgradeTutorial)
            {
                Owner.UiController.SetBackButtonVisible(false);
            }
            else
            {
                Owner.UiController.SetBackButtonVisible(true);
            }
            Owner.UiController.SetFooterVisible(false);
            // CurrentView is assigned before Show, so it already points at LabView when the fade
            // starts.
            Owner.CurrentView = Owner.LabView;
            Owner.LabView.Show();

            Owner.UiController.FadeIn(null);
        }

        public override void OnExit()
        {
            Owner.LabView.Hide();
        }
    }
}
