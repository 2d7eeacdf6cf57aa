/*
 * Lobby screen for a co-op room: it shows the room code, up to three player slots and a countdown.
 * OnShow registers five socket packet handlers and a handler for this client's own connection
 * error. OnHide removes all of them again, so the two lists must stay paired. The owner's timer
 * starts at once, and only the owner gets an OK button, which is enabled when more than one player
 * is present. A joiner announces itself, and its timer starts only when a remaining-time packet
 * arrives. Joins, disconnects and leaves update CoopManager's players and the slot boxes. When the
 * host leaves or drops, the other players see a popup and leave the room.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;
using Tallafen.Coop;
using Tallafen.Status;
using UICommon = Tallafen.Common;

namespace Tallafen.Quest.Coop {
    public class CoopMatchingRoom : MultiPlayViewBase {

        /// <summary>
        /// Length of the countdown in seconds. TimeUp runs when it reaches the end.
        /// </summary>
        [SerializeField]
        float m_TimeOut = 180f;

        [SerializeField]
        UnityEngine.TextMesh m_CodeText;

        [SerializeField]
        GeneralButton m_OkButton;

        [SerializeField]
        WaitingTextMesh m_Description;

        [SerializeField]
        Timer_exSpriteFont m_Timer;

        [SerializeField]
        UserStatusBox m_UserStatusBoxPrefab;

        [SerializeField]
        UIGrid m_PlayersGrid;

        string m_WaitingText = "募集中";

        /// <summary>
        /// Created once in OnInit and reused. Box i mirrors CoopManager.SlotInfos[i].
        /// </summary>
        List<UserStatusBox> m_PlayerProfiles = new List<UserStatusBox>();

        protected override void OnInit() {
            // The number of boxes is fixed at three. UpdatePlayerSlot hides any box past the slot
            // count.
            const int SLOT_MAX = 3;

            for (int i = 0; i < SLOT_MAX; i++) {
                var t_profile   = (UserStatusBox)Instantiate(m_UserStatusBoxPrefab);
                var t_trans     = t_profile.transform;
                t_trans.parent        = m_PlayersGrid.transform;
                t_trans.localScale    = Vector3.one;
                t_trans.localRotation = Quaternion.identity;
                t_trans.name          = string.Format("Player_{0}", i + 1);
                m_PlayerProfiles.Add(t_profile);
            }

            // Lays out the grid after all three boxes are parented to it.
            m_PlayersGrid.Reposition();

            gameObject.SetActive(false);
        }

        protected override void OnShow() {
            m_View.Controller.UiController.SetHeaderVisible(true);
            m_View.Controller.UiController.SetFooterVisible(false);
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_JOIN_MEMBER"));

            // コーム情報を取得.
            var t_cm = CoopManager.I;
            var t_userLobby = t_cm.UserLobby;

            // Bind Recieve.
            t_cm.AddEvent(PACKET_TYPE.ROOM_JOIN, Socket_Joined, true);
            t_cm.AddEvent(PACKET_TYPE.DISCONNECT, Socket_Disconnected, true);
            t_cm.AddEvent(PACKET_TYPE.ROOM_LEAVE, Socket_Leaved, false);
            t_cm.AddEvent(PACKET_TYPE.SEND_REMAIN_TIME, Socket_ReceiveRemainTime, false);
            t_cm.AddEvent(PACKET_TYPE.START_STAGE_SELECT, Socket_StartStageSelect, false);

            // マイソケット切断.
            t_cm.OnConnectErrorAction += MySocket_Disconnected;

            // ルームオーナーは、タイマーが進むので、一緒に送信する.
            bool t_isRoomOwner = t_cm.IsRoomOwner();
            if (t_isRoomOwner) {
                // Init returns the timer, so Start can be chained on. Only the owner starts
                // counting here.
                m_Timer.Init(m_TimeOut, TimeUp).Start();
                m_OkButton.SetEnable(IsAnyPartner(),
                                     GeneralButton.ButtonType.Positive,
                                     GeneralButton.ButtonType.Disable,
                                     false);
            }
            else {
                // For a joiner the timer is only set up here. Socket_ReceiveRemainTime starts it.
                m_Timer.Init(m_TimeOut, TimeUp);
                t_cm.NotifyJoin(t_cm.GetMySlotInfo(), 0);
                m_Description.StartInterval(string.Empty, string.Empty);
            }
            m_CodeText.text           = t_userLobby.lobbyId;
            m_OkButton.gameObject.SetActive(t_isRoomOwner);
            m_Description.gameObject.SetActive(!t_isRoomOwner);
            gameObject.SetActive(true);

            // Runs after the object is activated and fills the boxes from the current slot list.
            UpdatePlayerSlot();
        }

        protected override void OnHide() {
            m_Timer.Stop();
            m_Description.Stop();

            foreach (var t_player in m_PlayerProfiles) {
                // Resets every box to its waiting state with the default text.
                t_player.ActiveWaiting(false, "参加受付中");
            }

            CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_JOIN);
            CoopManager.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
            CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
            CoopManager.I.RemoveEvent(PACKET_TYPE.SEND_REMAIN_TIME);
            CoopManager.I.RemoveEvent(PACKET_TYPE.START_STAGE_SELECT);

            CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;

            gameObject.SetActive(false);
        }

        public override void OnTouchBackButton() {
            CoopManager.I.LeaveRoom( CoopManager.I.IsRoomOwner(), delegate(bool result) {
                m_View.Controller.ChangeState( QuestController.State.TOP );
            } );
        }

        void UpdatePlayerSlot() {
            var t_slotInfos = CoopManager.I.SlotInfos;

            // With two slot infos, boxes 0 and 1 show a user or the waiting text, and box 2 is
            // hidden.
            for ( int i = 0; i < m_PlayerProfiles.Count; i++ ) {
                var t_profile = m_PlayerProfiles[i];

                if ( i < t_slotInfos.Count ) {
                    var t_slotInfo = t_slotInfos[i];

                    if( t_slotInfo.userInfo != null ) {
                        t_profile.Show( t_slotInfo.userInfo, t_slotInfo.IsHost );
                    } else {
                        t_profile.ActiveWaiting( true, m_WaitingText );
                    }
                    t_profile.gameObject.SetActive( true );
                }
                else {
                    t_profile.gameObject.SetActive(false);
                }
            }
        }

        bool IsAnyPartner() {
            // True when there are at least two players, for example the owner and one partner.
            return 1 < CoopManager.I.PlayerNum;
        }

        void TimeUp() {
            // An owner with at least one partner goes on as if OK had been pressed. A joiner, or
            // an owner alone, leaves the room and goes back to the top.
            if( CoopManager.I.IsRoomOwner() && IsAnyPartner() ) {
                OnOk();
            } else {
                CoopManager.I.LeaveRoom( CoopManager.I.IsRoomOwner(), delegate(bool result) {
                    m_View.Controller.ChangeState( QuestController.State.TOP );
                } );
            }
        }

        void OnOk() {
            // Does nothing for a joiner. Joiners move on when they receive the START_STAGE_SELECT
            // packet.
            if( CoopManager.I.IsRoomOwner() ) {
                CoopManager.I.NotifyStartStageSelect();

                m_View.Controller.MultiPlayView.ChangeState( MultiPlayView.State.COOP_STAGE_LIST );
            }
        }

        void OnTouch_Recruitment() {
            UICommon.PopupBase<PopupDialog>.I.OpenRecruitmentDialog( m_CodeText.text, delegate(PopupDialog.ButtonType buttonType) {
            } );
        }

        /// マイソケット切断.
        protected void MySocket_Disconnected() {
            var t_cm = CoopManager.I;
            // Unsubscribed first, so further connection errors do not call it again while the
            // popup is open.
            t_cm.OnConnectErrorAction -= MySocket_Disconnected;

            UICommon.PopupBase<PopupDialog>.I.OpenOk( Util.Translate( "QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT" ), delegate(PopupDialog.ButtonType type) {
                t_cm.Close();
                m_View.Controller.ChangeState( QuestController.State.TOP );
            } );
        }

        /// ルームに誰かが参加したとき.
        protected void Socket_Joined(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
            var t_joinModel = coopModel as Coop_Model_Room_Join;

            RoomModel.SlotInfo t_joinedSlot = t_joinModel.slotInfo;

            // Only an index of 0 or more counts as a registration. In that case the timer's
            // current time is sent so the newcomer can sync, the box at that index shows the user,
            // and the OK button is refreshed.
            int t_registPlayerIndex = CoopManager.I.RegistPlayer( t_joinedSlot );

            if ( -1 < t_registPlayerIndex ) {
                // 時間を送信.
                CoopManager.I.NotifyRemainTime(m_Timer.CurrentTime);

                var t_profile = m_PlayerProfiles[t_registPlayerIndex];
                t_profile.Show( t_joinedSlot.userInfo, t_joinedSlot.IsHost );

                m_OkButton.SetEnable(IsAnyPartner(),
                                     GeneralButton.ButtonType.Positive,
                                     GeneralButton.ButtonType.Disable,
                                     false);
            }
        }

        /// ルームに誰かが接続を切断したとき.
        protected void Socket_Disconnected(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
            // A packet without slot info is ignored.
            if (slotInfo == null) {
                return;
            }

            CoopManager.I.DeletePlayer(slotInfo);

            // Losing the host ends the room. After the popup is confirmed, this client leaves and
            // goes back to the top.
            if( slotInfo.IsHost ) {
                UICommon.PopupBase<PopupDialog>.I.OpenOk( Util.Translate( "QUEST_POPUP_DESC_DISCONNECT_HOST_USER" ), delegate(PopupDialog.ButtonType type) {
                    CoopManager.I.LeaveRoom( CoopManager.I.IsRoomOwner(), delegate(bool result) {
                        m_View.Controller.CloseCoopAndGotoTop();
                    } );
                } );
            } else {

                // The box is found by user id. If no box matches, no box changes, but the OK
                // button is still refreshed.
                var t_list = m_PlayerProfiles.Where( x => x.userInfo.userId == slotInfo.userInfo.id );
                var t_userStatusBox = t_list.FirstOrDefault();

                if( t_userStatusBox != null ) {
                    t_userStatusBox.ActiveWaiting( true, m_WaitingText );
                }

                m_OkButton.SetEnable(IsAnyPartner(),
                                     GeneralButton.ButtonType.Positive,
                                     GeneralButton.ButtonType.Disable,
                                     false);
            }

        }

        /// ルームから誰かがLeaveしたとき.
        protected void Socket_Leaved(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
            if (slotInfo == null) {
                return;
            }

            CoopManager.I.DeletePlayer(slotInfo);

            // Handled the same way as a disconnect; only the popup text differs.
            if( slotInfo.IsHost ) {
                UICommon.PopupBase<PopupDialog>.I.OpenOk( Util.Translate( "QUEST_POPUP_DESC_LEAVE_HOST_USER" ), delegate(PopupDialog.ButtonType type) {
                    CoopManager.I.LeaveRoom( CoopManager.I.IsRoomOwner(), delegate(bool result) {
                        m_View.Controller.CloseCoopAndGotoTop();
                    } );
                } );
            } else {

                var t_list = m_PlayerProfiles.Where( x => x.userInfo.userId == slotInfo.userInfo.id );
                var t_userStatusBox = t_list.FirstOrDefault();

                if( t_userStatusBox != null ) {
                    t_userStatusBox.ActiveWaiting( true, m_WaitingText );
                }

                m_OkButton.SetEnable(IsAnyPartner(),
                                     GeneralButton.ButtonType.Positive,
                                     GeneralButton.ButtonType.Disable,
                                     false);
            }

        }

        /// クエスト選択画面に遷移通知を受け取ったとき.

        protected void Socket_StartStageSelect(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
            
            // 参戦者の場合のみ処理を受け取る.
            if( !CoopManager.I.IsRoomOwner() ) {
                // Only joiners move on. The owner already changed state in OnOk.
                m_View.Controller.MultiPlayView.ChangeState( MultiPlayView.State.COOP_RULE_WAITING );
            }
        }

        /// 残り時間受信処理
        protected void Socket_ReceiveRemainTime(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
            var t_model = coopModel as Coop_Model_Send_Remain_Time;
            // Init and Start run again with the received time, so a running timer is reset to that
            // value.
            m_Timer.Init(t_model.remainTime, TimeUp).Start();
        }
    }
}
