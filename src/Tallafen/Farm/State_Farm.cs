/*
 * Main farm state. On entry it hides the header and back button, shows the footer unless the
 * harvest-and-purchase tutorial flag is set, and shows FarmView. It hides the loading screen and
 * fades in only when the previous view was neither the shop nor storage, both of which keep
 * FarmView shown. CurrentView is assigned last because that check reads the previous value. On
 * exit it hides FarmView and forces the golem controller to send pending harvest data.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    /** 農場ステート
     */ 
    public class State_Farm : State<FarmController>
    {
        public State_Farm()
        {
        }

        public override void OnEnter()
        {
            this.Owner.UiController.SetHeaderBackgroundVisible(false);
            this.Owner.UiController.SetBackButtonVisible(false);
            if (Owner.IsHarvestAndPurchaseTutorial)
            {
                this.Owner.UiController.SetFooterVisible(false);
            }
            else
            {
                this.Owner.UiController.SetFooterVisible(true);
            }
            this.Owner.FarmView.Show();
            // For example, returning from ShopView or StorageView skips the loading-screen hide
            // and the fade. Coming from any other current view runs both.
            if (this.Owner.CurrentView != Owner.ShopView && this.Owner.CurrentView != Owner.StorageView)
            {
                Owner.UiController.NativeSceneManager.HideLoadingScreenWithoutFade(null);
                Owner.UiController.FadeIn(() =>
                {
                    // The prevention collider is disabled only in this fade callback, so the shop
                    // and storage return path does not change it here.
                    Owner.PreventionCollider.enabled = false;
                });
            }

            this.Owner.CurrentView = Owner.FarmView;
        }

        public override void OnExit()
        {
            this.Owner.FarmView.Hide();
            // The harvest send is forced on every exit from the farm state.
            this.Owner.FarmView.GolemController.ForceSendHarvest();
        }
    }
}
