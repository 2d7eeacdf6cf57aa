/*
 * Gallery screen state. On entry it counts the golem records whose "count" is non-zero, appends
 * "(owned/total)" to the translated title, sets up the header and footer, gives the same JSON to
 * GalleryView, shows that view and fades in. On exit it hides the view.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class State_Gallery : State<FarmController>
    {
        public State_Gallery()
        {
        }

        public override void OnEnter()
        {
            JSONObject userGolemJson = ModelManager<UserGolemModelManager, UserGolemModel>.I.Json;

            int totalGolemCount = userGolemJson.list.Count;
            int getGolemCount = 0;
            foreach (JSONObject golemData in userGolemJson.list)
            {
                int count = (int)golemData.GetField("count").n;
                // Any non-zero count counts as obtained; the total is simply the number of
                // records.
                if (count != 0) getGolemCount++;
            }

            // For example, 3 obtained out of 20 records appends " (3/20)".
            string subTitle = " " + "(" + getGolemCount.ToString() + "/" + totalGolemCount.ToString() + ")";
            Owner.UiController.SetTitle(Util.Translate("FARM_GALLERY_TITLE") + subTitle);
            Owner.UiController.SetHeaderBackgroundVisible(true);
            Owner.UiController.SetBackButtonVisible(true);
            Owner.UiController.SetFooterVisible(false);
            // The data reaches the view before Show, so the first frame shown already reflects the
            // current counts.
            Owner.GalleryView.UpdateUserGolemData(userGolemJson);
            Owner.CurrentView = Owner.GalleryView;
            Owner.GalleryView.Show();

            Owner.UiController.FadeIn(null);
        }

        public override void OnExit()
        {
            Owner.GalleryView.Hide();
        }
    }
}
