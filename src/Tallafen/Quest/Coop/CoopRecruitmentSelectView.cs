/*
 * Recruitment menu for multiplayer. OnInit places each slide item at its own layout position with
 * its index and hides it. OnShow plays the page sound, shows the header but not the footer, sets
 * the title and animates the items in. Touch handlers route to room creation, number entry, the
 * party screen or the friend screen. Back returns to the quest top, hides the items and closes
 * CoopManager.
 */
using Tallafen.Common;
using Tallafen.Coop;
using UnityEngine;

namespace Tallafen.Quest.Coop
{
    public class CoopRecruitmentSelectView : MultiPlayViewBase
    {
        /// <summary>
        /// ボタンのルート
        /// </summary>
        [SerializeField]
        private Transform m_ButtonField;
        [SerializeField]
        private SlideListItemBaseNonCollider[] m_SlideItems;
        protected override void OnInit()
        {
            for (int i = 0; i < m_SlideItems.Length; i++)
            {
                var item = m_SlideItems[i];
                // Each item is initialised with its current local position and its array index i,
                // so later show and hide animations work from its layout position.
                item.Init(null, item.transform.localPosition, i, false, true);
                item.Hide(false);
            }
        }

        protected override void OnShow()
        {
            App.PlaySound("PAGE", 1, false);
            m_View.Controller.UiController.SetHeaderVisible(true);
            m_View.Controller.UiController.SetFooterVisible(false);

            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_RECRUITMENT"));
            //表示アニメーション
            ShowSlideItems(m_SlideItems, true);
        }


        protected override void OnHide()
        {
            HideSlideItems(m_SlideItems, false);
        }

        /// <summary>
        /// Public variant of OnHide that passes an extra true argument to HideSlideItems.
        /// </summary>
        public void HideDelay()
        { 
            HideSlideItems(m_SlideItems, false, true);
        }

        public override void OnTouchBackButton()
        {
            // The quest state changes first, then the items are hidden and the coop connection is
            // closed.
            m_View.Controller.ChangeState(QuestController.State.TOP);
            HideSlideItems(m_SlideItems, false);
            CoopManager.I.Close();
        }


        /// <summary>
        /// 部屋作成
        /// </summary>
        private void OnTouch_Recruitment()
        {
            App.PlaySound("SELECT", 1, false);
            // Room creation is handled by the controller rather than by a MultiPlayView state
            // change.
            m_View.Controller.CreateCoopRoom();
        }
        /// <summary>
        /// 募集に参加
        /// </summary>
        private void OnTouch_Join()
        {
            App.PlaySound("SELECT", 1, false);
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_INPUT_NUMBER);
        }
        /// <summary>
        /// 近隣を探す
        /// </summary>
        private void OnTouch_Neighborhood()
        {
            
        }
        /// <summary>
        /// 全体から募集を探す
        /// </summary>
        private void OnTouch_Whole()
        {
            // Goes straight to the COOP_PARTY state, not to the partner list.
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PARTY);
        }

        /// <summary>
        /// フレンドに知らせる
        /// </summary>
        private void OnTouch_Friend()
        {
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_RECRUITMENT_FRIEND);
        }
    }
}
