/*
 * Storage screen state, built like the shop state without a tutorial check or notification. It
 * shows FarmView together with StorageView, and leaving hides only StorageView.
 */
using UnityEngine;
using Tallafen.Common; 

namespace Tallafen.Farm
{
    /** ストレージを引き出している状態ステート
     */ 
    public class State_Storage : State<FarmController>
    {
        public State_Storage()
        {
        }
        public override void OnEnter()
        {
            Owner.UiController.SetTitle(Util.Translate("FARM_STORAGE_TITLE"));
            Owner.UiController.SetHeaderBackgroundVisible(true);
            Owner.UiController.SetBackButtonVisible(true);
            Owner.UiController.SetFooterVisible(false);
            Owner.CurrentView = Owner.StorageView;
            // FarmView stays shown under storage, and State_Farm checks for StorageView to skip
            // its fade on return.
            Owner.FarmView.Show();
            Owner.StorageView.Show();
        }
        public override void OnExit()
        {
            Owner.StorageView.Hide();
        }

    }
}
