/*
 * Shop screen state. It shows FarmView together with ShopView and then notifies the owner through
 * OnChangeShopView. Unlike the lab and gallery states it does no fade here. Leaving hides only
 * ShopView, so FarmView stays shown.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    /** ショップを触っている状態ステート
     */ 
    public class State_Shop : State<FarmController>
    {
        public State_Shop()
        {
        }
        public override void OnEnter()
        {
            Owner.UiController.SetTitle(Util.Translate("FARM_SHOP_TITLE"));
            Owner.UiController.SetHeaderBackgroundVisible(true);
            // The back button is hidden while the Arugira challenge tutorial flag is set and shown
            // otherwise.
            if (Owner.IsArugiraChallengeTutorial)
            {
                Owner.UiController.SetBackButtonVisible(false);
            }
            else
            {
                Owner.UiController.SetBackButtonVisible(true);
            }
            Owner.UiController.SetFooterVisible(false);
            Owner.CurrentView = Owner.ShopView;
            Owner.FarmView.Show();
            Owner.ShopView.Show();
            // Called last, after CurrentView and both views are set, so the owner sees the shop as
            // current.
            Owner.OnChangeShopView();
        }

        public override void OnExit()
        {
            Owner.ShopView.Hide();
        }
    }
}
