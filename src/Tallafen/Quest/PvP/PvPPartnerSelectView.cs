/*
 * Searches for waiting PvP rooms and lists each one as a selectable button. OnShow starts a search
 * without a not-found alert, and the whole-search button repeats it with the alert armed. Both
 * searches end in OnSearchCompleteRecieved, which hides the loading indicator and hides the
 * previous buttons. It then either shows the empty-state field or fills one pooled button per
 * lobby. Buttons are created only when the pool is too small and are hidden, not destroyed, so
 * later searches reuse them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Quest.PvP
{
    /// <summary>
    /// パートナー選択画面
    /// </summary>
    public sealed class PvPPartnerSelectView : MultiPlayViewBase
    {
        /// <summary>
        /// Serializable so that the inspector can assign the button prefab through m_prefab.
        /// </summary>
        [Serializable]
        class Prefab
        {
            public CoopPartnerSelectView_SelectButton selectButton;
        }

        [SerializeField]
        PvPPartnerSelectView.Prefab m_prefab;

        [SerializeField]
        Transform m_WaitingUserListField;

        [SerializeField]
        Transform m_NoneWaitingUserField;

        /// <summary>
        /// Pool of result buttons, indexed by their position in the latest result list.
        /// </summary>
        List<CoopPartnerSelectView_SelectButton> m_WaitingUsers = new List<CoopPartnerSelectView_SelectButton>();

        private int m_StageId;
        private int m_Level;
        private int m_PlayerNum;

        /// <summary>
        /// When true, an empty result opens the not-found popup. Only the whole-search button sets
        /// it, so the automatic search in OnShow never shows the popup.
        /// </summary>
        bool m_IsShowingSearchAlert;

        protected override void OnInit()
        {
            gameObject.SetActive(false);
        }

        protected override void OnShow()
        {
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_PARTNER_SELECT"));
            m_View.Controller.UiController.NativeSceneManager.ShowCommunicating();

            m_IsShowingSearchAlert = false;
            var context = QuestManager.I.GetContext();
                
            m_StageId = 101;
            // Stage id and player count are stored so that OnTouch_Whole repeats the same search.
            m_PlayerNum = (int)context.PlayerNum;
            Tallafen.Coop.CoopManager.I.SearchRoom(
                Tallafen.Coop.CoopManager.MultiType.Pvp, 
                m_StageId, 
                m_Level, 
                m_PlayerNum, 
                OnSearchCompleteRecieved
            );
            // The empty-state field stays hidden until a result says there are no rooms.
            m_NoneWaitingUserField.gameObject.SetActive(false);

            gameObject.SetActive(true);
        }

        protected override void OnHide()
        {
            gameObject.SetActive(false);
            // Buttons are hidden but kept in the pool for the next show.
            m_WaitingUsers.ForEach((CoopPartnerSelectView_SelectButton button) => {
                button.Hide();
            });
        }

        public override void OnTouchBackButton()
        {
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PLAYER_NUM);            
        }

        /// <summary>
        /// 募集ボタン
        /// </summary>
        void OnTouch_Recruitment()
        {
            App.PlaySound("SELECT" );
            m_View.Controller.CreateCoopRoom();
        }

        /// <summary>
        /// ご近所ボタン
        /// </summary>
        void OnTouch_Neighborhood()
        {
            PopupDialog.CustomButtonInfo info = new PopupDialog.CustomButtonInfo() { };
            info.desc = Util.Translate("QUEST_POPUP_DESC_SEND_LOCATION");
            info.label1 = Util.Translate("COMMON_QUIT");
            info.label2 = Util.Translate("COMMON_SEND");
            info.labelColor1 = Color.white;
            info.labelColor2 = Color.white;
            info.type1 = GeneralButton.ButtonType.Negative;
            info.type2 = GeneralButton.ButtonType.Positive;
            info.callback = (PopupDialog.ButtonType type) =>
            {
            };
            PopupDialog.I.OpenCustomButton(info);
            
        }

        /// <summary>
        /// 全体ボタン
        /// </summary>
        void OnTouch_Whole()
        {
            // The flag is set before the search starts, so the callback sees it.
            m_IsShowingSearchAlert = true;
            Tallafen.Coop.CoopManager.I.SearchRoom(
                Tallafen.Coop.CoopManager.MultiType.Pvp,
                m_StageId,
                m_Level,
                m_PlayerNum, 
                OnSearchCompleteRecieved
            );
            m_View.Controller.UiController.NativeSceneManager.ShowCommunicating();
        }

        /// <summary>
        /// 検索結果を受信
        /// </summary>
        /// <param name="success"></param>
        /// <param name="roomList"></param>
        private void OnSearchCompleteRecieved(bool success, RoomListModel.Param roomList)
        {
            // Loading is hidden before the success check, so a failed search also clears the
            // indicator. On failure, the previous buttons stay visible.
            m_View.Controller.UiController.NativeSceneManager.HideLoading();
            if (!success)
            {
                // ルーム検索に失敗
                return;
            }

            // 前回の検索結果の選択肢は一旦非表示にする
            m_WaitingUsers.ForEach((CoopPartnerSelectView_SelectButton waitingUser) => {
                waitingUser.Hide();
            });

            // 受け取ったデータの数だけルーム一覧を表示する
            bool exsistWaitingUser = (roomList.lobbies != null && roomList.lobbies.Count > 0);
            if (!exsistWaitingUser)
            {
                if (m_IsShowingSearchAlert)
                {
                    // 立った人がいないエラー表示
                    PopupDialog.CustomButtonInfo info = new PopupDialog.CustomButtonInfo();
                    info.desc = Util.Translate("QUEST_POPUP_DESC_PARTNER_NOT_FOUND");
                    info.label1 = Util.Translate("QUEST_POPUP_BUTTON_PARTNER_NOT_FOUND");
                    info.labelColor1 = Color.white;
                    info.type1 = GeneralButton.ButtonType.Negative;
                    info.callback = (PopupDialog.ButtonType type) =>
                    {
                        switch(type)
                        {
                            // Only Button1 is handled, and it moves to the recruitment state.
                            case PopupDialog.ButtonType.Button1:
                                m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.PvP_RECRUITMENT);
                                break;
                        }
                    };
                    PopupDialog.I.OpenCustomButton(info);

                    // The flag is cleared after one popup, so only one alert appears per
                    // whole-button search.
                    m_IsShowingSearchAlert = false;
                }
                
                m_NoneWaitingUserField.gameObject.SetActive(true);
                return;
            }
            
            // 候補者がいる場合はいないというテキストは非表示にする
            m_NoneWaitingUserField.gameObject.SetActive(false);
            int index = 0;
            foreach(var lobby in roomList.lobbies)
            {
                // 作成済みの選択肢がある場合は再利用
                CoopPartnerSelectView_SelectButton button = null;
                // A pooled button is reused when one exists at this index. With 3 pooled and 2
                // lobbies, buttons 0 and 1 are shown and button 2 stays hidden. With 4 lobbies, a
                // fourth is created.
                if (m_WaitingUsers.Count > index)
                {
                    button = m_WaitingUsers[index];
                }
                else
                {
                    // 作成済みのものがない場合は新規に作る
                    button = GameObject.Instantiate(m_prefab.selectButton) as CoopPartnerSelectView_SelectButton;
                    button.transform.parent = m_WaitingUserListField;
                    button.transform.localPosition = Vector3.one;
                    // Buttons are stacked 200 units apart. The fourth button, at index 3, sits at
                    // y = -600.
                    button.transform.SetLocalPositionY(-200 * index);

                    // Init runs only when the button is created. Reused buttons only receive Show.
                    button.Init(m_View);
                    m_WaitingUsers.Add(button);
                }

                // ルーム入室の情報を送って、入室してもらう
                button.Show(lobby);
                index++;
            }
        }
    }
}
