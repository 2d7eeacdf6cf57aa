/*
 * Deck selection screen shown inside a joined coop room. While it is shown, it registers handlers
 * for the deck, disconnect, leave and move-to-battle packets and for the local connection error;
 * RemoveSocketEvent detaches them again on hide or on entering battle. Pressing next sends this
 * player's deck. Each ROOM_DECK packet marks that slot as DECK, and when the room owner sees every
 * active slot in DECK, it gathers the decks, asks the server to prepare the battle and enters it.
 * A MOVE_PREPARE_BATTLE packet runs StartBattle instead. m_ForceClose is set whenever the screen
 * is already leaving, so later disconnect or leave handlers do nothing.
 */
using Tallafen.Common;
using Tallafen.Coop;
using System;
using System.Linq;
using UnityEngine;
//対戦または協力をする際のパーティー選択画面（一緒に戦う味方プレイヤーが引き金を引いて次画面に進める）

namespace Tallafen.Quest.Coop
{
    public class CoopPartySelectView : MultiPlayViewBase
    {
        [Serializable]
        private class Prefab
        {
            public Party party;
        }

        [SerializeField]
        private Prefab m_prefab;

        [SerializeField]
        protected Transform m_MainField;

        [SerializeField]
        private GeneralButton m_PrepareButton;

        /// <summary>
        /// Single party instance, created in OnInit and parented under m_MainField.
        /// </summary>
        protected Party m_Party;

        /// <summary>
        /// Reset in OnShow; set by the back button, by a failed battle request, when the host goes
        /// away, or when too few players remain.
        /// </summary>
        private bool m_ForceClose = false;

        protected override void OnInit()
        {
            // An existing party is reused, but it is re-parented, re-centred and re-initialised on
            // every OnInit.
            if (m_Party == null)
            {
                m_Party = GameObject.Instantiate(m_prefab.party, Vector3.zero, Quaternion.Euler(0, 0, 0)) as Party;
            }
            m_Party.transform.parent = m_MainField;
            m_Party.transform.localPosition = Vector3.zero;
            m_Party.Init(m_View);
            this.gameObject.SetActive(false);
        }

        protected override void OnShow()
        {
            m_ForceClose = false;
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_DECK_SELECT"));
            // Handlers are keyed by packet type; RemoveSocketEvent removes the same four keys, so
            // the two lists must stay in step.
            CoopManager.I.AddEvent(PACKET_TYPE.ROOM_DECK, Socket_ReceiveDeck);
            CoopManager.I.AddEvent(PACKET_TYPE.DISCONNECT, Socket_Disconnected);
            CoopManager.I.AddEvent(PACKET_TYPE.ROOM_LEAVE, Socket_Leaved);
            CoopManager.I.AddEvent(PACKET_TYPE.MOVE_PREPARE_BATTLE, Socket_GotoBattleScene);
            //自分のソケットが切断された時
            CoopManager.I.OnConnectErrorAction += MySocket_Disconnected;
            m_Party.Show();
            m_PrepareButton.SetEnable(true, GeneralButton.ButtonType.Positive, GeneralButton.ButtonType.Disable, false);
            this.gameObject.SetActive(true);
        }

        protected override void OnHide()
        {
            RemoveSocketEvent();
            this.gameObject.SetActive(false);
            m_Party.Hide();
        }

        private void OnTouch_NextButton()
        {
            {
                var questContext = QuestManager.I.GetContext();
                // Sends the selected deck number and the characters of that deck.
                CoopManager.I.NotifyDeck(questContext.SelectedDeckNum, questContext.GetCoopUserCharasFromSelectDeck());
            }
            // The prepare button is disabled after sending, so the deck cannot be sent twice from
            // this screen.
            m_PrepareButton.SetEnable(false, GeneralButton.ButtonType.Positive, GeneralButton.ButtonType.Disable, false);
            m_View.Controller.UiController.NativeSceneManager.ShowCommunicating();
        }

        public override void OnTouchBackButton()
        {
            // Set before LeaveRoom so disconnect or leave packets arriving meanwhile are ignored.
            m_ForceClose = true;
            CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (result) =>
           {
               m_View.Controller.CloseCoopAndGotoTop();
           });
        }

        /// <summary>
        /// 全員がデッキを選択しているかどうか
        /// </summary>
        /// <returns></returns>
        private bool IsAllPlayerSelected()
        {
            // True when no active slot has a status other than DECK; with no active slots, Any is
            // false, so it also returns true.
            return !CoopManager.I.GetActiveSlotInfos().Any(x => x.status != Coop_Model_Base.PlayerStatus.DECK);
        }

        /// <summary>
        /// デッキ情報をサーバーに送る処理
        /// </summary>
        private void SendDeckToServer()
        {
            // Slots with no registered deck are skipped, so the list can hold fewer decks than
            // there are players.
            var list = new CoopDeckList();
            var slotInfos = CoopManager.I.GetActiveSlotInfos();
            foreach (var slotInfo in slotInfos)
            {
                var deck = CoopManager.I.GetUserDeck(slotInfo);
                if (deck == null)
                {
                    //デッキ情報をください！
                    continue;
                }

                list.decks.Add(deck);
            }

            // The stage and level for the battle request come from the room's lobby, not from the
            // quest context.
            var lobby = CoopManager.I.UserLobby;

            //バトル情報をサーバーに問い合わせる
            CoopManager.I.PrepareBattle(lobby.stageId, lobby.level, list, (result, battleJson) =>
           {
               // A failed battle request makes the owner leave the room and return to the top
               // screen.
               if (!result)
               {
                   m_ForceClose = true;
                   CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (leaveResult) =>
                   {
                       m_View.Controller.CloseCoopAndGotoTop();
                   });
                   return;
               }
               //バトル情報の取得に成功した旨を伝える
               CoopManager.I.NotifyMovePrepareBattle();
               // Entered only after NotifyMovePrepareBattle has been called.
               GotoBattleScene(battleJson);
           });
        }

        /// <summary>
        /// バトルシーンへ遷移
        /// </summary>
        private void GotoBattleScene(string json)
        {
            // Socket events are removed before StartCoop, so this view's handlers are detached
            // once the battle starts.
            CoopManager.I.SetCoopScene(CoopManager.COOP_SCENE.NONE);
            RemoveSocketEvent();
            CoopManager.I.DontDestroy();
            QuestManager.I.StartCoop(json);
        }

        private void RemoveSocketEvent()
        {
            CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_DECK);
            CoopManager.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
            CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
            CoopManager.I.RemoveEvent(PACKET_TYPE.MOVE_PREPARE_BATTLE);
            CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;
        }

        #region ソケット通知受け取り処理

        /// <summary>
        /// 自分のソケットが切断された時
        /// </summary>
        protected void MySocket_Disconnected()
        {
            // Only the first error opens a popup; later errors, or errors after a deliberate
            // close, are ignored.
            if (m_ForceClose)
            {
                return;
            }
            m_ForceClose = true;
            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"), (type) =>
                                {
                                    // The coop connection is closed before returning to the top
                                    // screen.
                                    CoopManager.I.Close();
                                    m_View.Controller.CloseCoopAndGotoTop();
                                });
        }

        /// <summary>
        /// 選択したデッキ情報を受け取った時
        /// </summary>
        /// <param name="slotInfo"></param>
        /// <param name="coopModel"></param>
        protected void Socket_ReceiveDeck(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
        {
            // The status is set before RegistPlayer, so the registered slot already carries DECK
            // when IsAllPlayerSelected checks it.
            slotInfo.status = Coop_Model_Base.PlayerStatus.DECK;

            CoopManager.I.RegistPlayer(slotInfo);
            // The explicit cast throws InvalidCastException if a ROOM_DECK packet carries any
            // other model type.
            var model = (Coop_Model_Room_Deck)coopModel;
            CoopManager.I.RegistPlayerDeck(slotInfo, model.deck);

            // Only the room owner starts the battle request; other players wait for the
            // MOVE_PREPARE_BATTLE packet.
            if (CoopManager.I.IsRoomOwner() && IsAllPlayerSelected())
            {
                //全員がデッキ選択！！
                SendDeckToServer();
            }
        }

        /// <summary>
        /// ユーザーのソケットが切断された時
        /// </summary>
        /// <param name="slotInfo"></param>
        /// <param name="coopModel"></param>
        protected void Socket_Disconnected(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
        {
            // Packets without a slot, or arriving after the screen began closing, are ignored.
            if (slotInfo == null)
            {
                return;
            }
            if (m_ForceClose)
            {
                return;
            }

            // The player is removed before the host check, so PlayerNum below is read after the
            // removal.
            CoopManager.I.DeletePlayer(slotInfo);
            if (slotInfo.IsHost)
            {
                //ホストが切断された為、戻る
                m_ForceClose = true;
                PopupBase<PopupDialog>.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_HOST_USER"), (type) =>
                                    {
                                        CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (result) =>
                                       {
                                           m_View.Controller.CloseCoopAndGotoTop();
                                       });
                                    });
            }
            else
            {
                //ユーザーが切断された
                m_ForceClose = CoopManager.I.PlayerNum <= 1;
                // The departed user's name is inserted into the translated message.
                var dsc = string.Format(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_USER"), slotInfo.userInfo.nm);
                PopupBase<PopupDialog>.I.OpenOk(dsc, (type) =>
                                    {
                                        // The flag is read when OK is pressed, not when the popup
                                        // opened.
                                        if (m_ForceClose)
                                        {
                                            CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (result) =>
                                           {
                                               m_View.Controller.CloseCoopAndGotoTop();
                                           });
                                        }
                                    });

            }
        }

        /// <summary>
        /// ユーザーが退出した時
        /// </summary>
        /// <param name="slotInfo"></param>
        /// <param name="coopModel"></param>
        protected void Socket_Leaved(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
        {
            if (slotInfo == null)
            {
                return;
            }
            if (m_ForceClose)
            {
                return;
            }

            // Follows the same steps as Socket_Disconnected but uses the leave messages.
            CoopManager.I.DeletePlayer(slotInfo);
            if (slotInfo.IsHost)
            {
                //ホストが退出したため、戻る
                m_ForceClose = true;
                PopupBase<PopupDialog>.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_LEAVE_HOST_USER"), (type) =>
                                    {
                                        CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (result) =>
                                       {
                                           m_View.Controller.CloseCoopAndGotoTop();
                                       });
                                    });
            }
            else
            {
                //ユーザーが退出した
                m_ForceClose = CoopManager.I.PlayerNum <= 1;
                var dsc = string.Format(Util.Translate("QUEST_POPUP_DESC_LEAVE_USER"), slotInfo.userInfo.nm);
                PopupBase<PopupDialog>.I.OpenOk(dsc, (type) =>
                                    {
                                        if (m_ForceClose)
                                        {
                                            CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (result) =>
                                           {
                                               m_View.Controller.CloseCoopAndGotoTop();
                                           });
                                        }
                                    });
            }
        }

        /// <summary>
        /// ホストからバトルシーンへ遷移の通知
        /// </summary>
        /// <param name="slotInfo"></param>
        /// <param name="coopModel"></param>
        protected void Socket_GotoBattleScene(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
        {
            //ホストからバトルシーンに進めてと言われた
            CoopManager.I.StartBattle((success, json) =>
            {
                // A failed StartBattle leaves the room and returns to the top screen, as in
                // SendDeckToServer.
                if (!success)
                {
                    m_ForceClose = true;
                    CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (leaveResult) =>
                    {
                        m_View.Controller.CloseCoopAndGotoTop();
                    });
                    return;
                }
                // On success, enters battle with the JSON returned by StartBattle.
                GotoBattleScene(json);
            });
        }

        #endregion ソケット通知受け取り処理
    }
}
