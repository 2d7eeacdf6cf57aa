/*
 * Lists the open rooms a player can join for the chosen coop stage. OnShow reads the stage id,
 * level and player count from the quest context, starts a room search and shows the communicating
 * indicator. OnSearchCompleteRecieved hides the loading indicator, then either shows the
 * empty-list field or fills a pool of select buttons, creating new ones only when the list is
 * longer than the pool. m_IsShowingSearchAlert links OnTouch_Whole to the callback: only a search
 * started from that handler can open the not-found popup.
 */
using Tallafen.Common;
using Tallafen.Coop;
using Tallafen.Quest.Coop;
using System;
using System.Collections.Generic;
using UnityEngine;
//参加時の相手の選択画面

namespace Tallafen.Quest.Coop
{
    public sealed class CoopPartnerSelectView : MultiPlayViewBase
    {
        /// <summary>
        /// Inspector-assigned prefab references; only the select button template is used, as the
        /// source of every new pooled button.
        /// </summary>
        [Serializable]
        private class Prefab
        {
            public CoopPartnerSelectView_SelectButton selectButton;
        }

        [SerializeField]
        private Prefab m_prefab;

        [SerializeField]
        private Transform m_WaitingUserListField;

        [SerializeField]
        private Transform m_NoneWaitingUserField;

        /// <summary>
        /// Stage id, level and player count are cached in OnShow so that OnTouch_Whole can repeat
        /// the same search.
        /// </summary>
        private int m_StageId;

        private int m_Level;

        private int m_PlayerNum;

        /// <summary>
        /// True only while the pending search was started by OnTouch_Whole; OnShow resets it, so
        /// the first search on showing never opens the not-found popup.
        /// </summary>
        private bool m_IsShowingSearchAlert;

        /// <summary>
        /// Button pool reused across searches; entry i sits at local y = -200 * i, and the pool
        /// grows but is never shrunk.
        /// </summary>
        private List<CoopPartnerSelectView_SelectButton> m_WaitingUsers = new List<CoopPartnerSelectView_SelectButton>();

        protected override void OnInit()
        {
            // The view stays hidden until OnShow activates it.
            this.gameObject.SetActive(false);
        }

        protected override void OnShow()
        {
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_PARTNER_SELECT"));
            m_View.Controller.UiController.NativeSceneManager.ShowCommunicating();
            m_IsShowingSearchAlert = false;

            var questContext = QuestManager.I.GetContext();
            m_StageId = questContext.CoopStage.id;
            m_Level = questContext.CoopStage.level;
            m_PlayerNum = (int)questContext.PlayerNum;

            CoopManager.I.SearchRoom(CoopManager.MultiType.Pvp, m_StageId, m_Level, m_PlayerNum, OnSearchCompleteRecieved);

            // The empty-list field stays hidden until a result with no lobbies arrives.
            m_NoneWaitingUserField.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
        }


        protected override void OnHide()
        {
            this.gameObject.SetActive(false);

            // Buttons are hidden but kept in m_WaitingUsers for reuse on the next search.
            m_WaitingUsers.ForEach((button) =>
            {
                button.Hide();
            });
        }

        public override void OnTouchBackButton()
        {
            // Back returns to the player-count screen.
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PLAYER_NUM);
        }


        private void OnTouch_Recruitment()
        {
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_MATCHING_ROOM);
        }

        private void OnTouch_Neighborhood()
        {
            PopupDialog.CustomButtonInfo info = new PopupDialog.CustomButtonInfo();
            info.desc = Util.Translate("QUEST_POPUP_DESC_SEND_LOCATION");
            info.label1 = Util.Translate("COMMON_QUIT");
            info.label2 = Util.Translate("COMMON_SEND");
            info.labelColor1 = Color.white;
            info.labelColor2 = Color.white;
            info.type1 = GeneralButton.ButtonType.Negative;
            info.type2 = GeneralButton.ButtonType.Positive;
            info.callback = (PopupDialog.ButtonType type) =>
            {
                switch (type)
                {
                    case PopupDialog.ButtonType.Button1:
                        break;

                    case PopupDialog.ButtonType.Button2:
                        break;
                    default:
                        break;
                }
            };
            PopupBase<PopupDialog>.I.OpenCustomButton(info);
        }

        private void OnTouch_Whole()
        {
            // Set before SearchRoom so the callback knows this search may raise the not-found
            // popup.
            m_IsShowingSearchAlert = true;
            CoopManager.I.SearchRoom(CoopManager.MultiType.Pvp, m_StageId, m_Level, m_PlayerNum, OnSearchCompleteRecieved);
            m_View.Controller.UiController.NativeSceneManager.ShowCommunicating();
        }

        void OnSearchCompleteRecieved(bool success, RoomListModel.Param roomList)
        {
            // Runs before the success check, so the indicator is hidden on failure too.
            m_View.Controller.UiController.NativeSceneManager.HideLoading();

            // On failure the buttons from the previous result stay as they were.
            if (!success)
            {
                //検索失敗
                return;
            }

            // A null lobby list is treated the same as an empty one.
            if (roomList.lobbies == null || roomList.lobbies.Count <= 0)
            {
                if (m_IsShowingSearchAlert)
                {
                    var info = new PopupDialog.CustomButtonInfo();
                    info.desc = Util.Translate("QUEST_POPUP_DESC_PARTNER_NOT_FOUND");
                    info.label1 = Util.Translate("QUEST_POPUP_BUTTON_PARTNER_NOT_FOUND");
                    info.labelColor1 = Color.white;
                    info.type1 = GeneralButton.ButtonType.Negative;
                    info.callback = (type) =>
                    {
                        switch (type)
                        {
                            case PopupDialog.ButtonType.Button1:
                                // The popup's only button moves to the COOP_RECRUITMENT state.
                                m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_RECRUITMENT);
                                break;
                            default:
                                break;
                        }
                    };
                    PopupBase<PopupDialog>.I.OpenCustomButton(info);
                    // Cleared so that a later empty result raises no second popup unless
                    // OnTouch_Whole runs again.
                    m_IsShowingSearchAlert = false;
                }

                m_WaitingUsers.ForEach((button) => button.Hide());
                m_NoneWaitingUserField.gameObject.SetActive(true);
                return;
            }

            m_NoneWaitingUserField.gameObject.SetActive(false);

            // If the new list is shorter than the last one, the extra pooled buttons are hidden
            // below. Only the first roomList.lobbies.Count buttons are refreshed.
            int i = 0;
            foreach (var lobby in roomList.lobbies)
            {
                CoopPartnerSelectView_SelectButton button;
                // Reuses the pooled button at this index when there is one.
                if (m_WaitingUsers.Count > i)
                {
                    button = m_WaitingUsers[i];
                }
                else
                {
                    // Example: with 2 pooled buttons and 3 lobbies, a button is created only for i
                    // = 2 and placed at y = -400.
                    button = GameObject.Instantiate(m_prefab.selectButton) as CoopPartnerSelectView_SelectButton;
                    button.transform.parent = m_WaitingUserListField;
                    // The position is set to (1, 1, 1) first, so x and z stay 1 while the next
                    // line replaces y.
                    button.transform.localPosition = Vector3.one;
                    button.transform.SetLocalPositionY(-200 * i);
                    // Init runs once per new button, before its first Show.
                    button.Init(m_View);
                    m_WaitingUsers.Add(button);
                }
                button.Show(lobby);
                i++;
            }
            // Example: with 5 pooled buttons and 2 lobbies, buttons 2 to 4 are hidden.
            for (; i < m_WaitingUsers.Count; i++)
            {
                m_WaitingUsers[i].Hide();
            }
        }
    }
}
