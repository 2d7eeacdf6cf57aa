/*
 * Friend-notification screen that only activates and deactivates its GameObject on show and hide;
 * back returns to the COOP_RECRUITMENT state.
 */
using Tallafen.Coop;
using UnityEngine;
//フレンドに募集を知らせる画面

namespace Tallafen.Quest.Coop
{
    public class CoopRecruitmentFriendView : MultiPlayViewBase
    {
        protected override void OnInit()
        {
            this.gameObject.SetActive(false);
        }

        protected override void OnShow()
        {
            this.gameObject.SetActive(true);
        }

        protected override void OnHide()
        {
            this.gameObject.SetActive(false);
        }

        public override void OnTouchBackButton()
        {
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_RECRUITMENT);
        }

        private void OnTouch_Line()
        { 

        }


        private void OnTouch_Facebook()
        {

        }

        private void OnTouch_Twitter()
        {

        }

        private void OnTouch_Google()
        {

        }

        private void OnTouch_Mail()
        {
            
        }
    }
}
