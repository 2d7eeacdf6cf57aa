/*
 * Waiting room for a PvP lobby with two player slots. OnShow registers four packet handlers and a
 * connection-error handler on CoopManager, and OnHide removes the same set, so each show is paired
 * with a hide. The host sees the OK and offer buttons. A guest announces itself with NotifyJoin
 * and sees animated waiting text instead. The slot views are filled from CoopManager.SlotInfos,
 * and the join, leave and disconnect packets update them and the OK button. When the host presses
 * OK it sends START_STAGE_SELECT and moves on. Guests follow when that packet arrives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;
using Tallafen.Coop;
using Tallafen.Status;
using SlotInfo = Tallafen.Common.RoomModel.SlotInfo;

namespace Tallafen.Quest.PvP
{
    /// <summary>
    /// つむぐルーム
    /// </summary>
    public class PvPMatchingRoom : MultiPlayViewBase
    {
        /// <summary>
        /// Label shown in a slot that exists but has no user yet.
        /// </summary>
        string m_WaitingText = "募集中";

        /// <summary>
        /// ルーム番号
        /// </summary>
        [SerializeField]
        TextMesh m_CodeText;

        /// <summary>
        /// オッケーボタン
        /// </summary>
        [SerializeField]
        GeneralButton m_OkButton;

        /// <summary>
        /// 待機テキスト
        /// </summary>
        [SerializeField]
        WaitingTextMesh m_Description;

        /// <summary>
        /// プレイヤーステータスプレハブ
        /// </summary>
        [SerializeField]
        UserStatusBox m_UserStatusBoxPrefab;

        /// <summary>
        /// プレイヤースロットの親トランスフォーム
        /// </summary>
        [SerializeField]
        UIGrid m_PlayersGrid;

        /// <summary>
        /// プレイヤー保持プロフィール
        /// </summary>
        List<UserStatusBox> m_PlayerProfiles = new List<UserStatusBox>();

        [SerializeField]
        exSpriteFont m_Count;

        /// <summary>
        /// 対戦を申し込むボタンオブジェクト
        /// </summary>
        [SerializeField]
        GameObject m_OfferButton;

        /// <summary>
        /// マッチング待機時間
        /// </summary>
        readonly float WAIT_MATCHING_TIME = 30f;

        /// <summary>
        /// マッチングしたか
        /// </summary>
        bool m_isMatched;

        /// <summary>
        /// マッチング待機時間
        /// </summary>
        float m_WaitMatchingTime;

        [SerializeField]
        TextMesh m_NinaText;

        protected override void OnInit()
        {
            // Two slot views are created once and reused on every show. UpdatePlayerSlot hides
            // views without a matching SlotInfo, and SlotInfos beyond the second are never shown.
            int max = 2;
            for (var i = 0; i < max; i++)
            {
                var profile = Instantiate(m_UserStatusBoxPrefab) as UserStatusBox;
                var tran = profile.transform;
                // Scale and rotation are reset after parenting so the instances fit the grid.
                // Reposition runs once after both are added.
                tran.parent = m_PlayersGrid.transform;
                tran.localScale = Vector3.one;
                tran.localRotation = Quaternion.identity;
                tran.name = string.Format("Player_{0}", i + 1);
                m_PlayerProfiles.Add(profile);

            }
            m_PlayersGrid.Reposition();
            gameObject.SetActive(false);
        }

        protected override void OnShow()
        {
            // The PvP flag is set on every show, before any packet handler is registered.
            CoopManager.I.IsPvp = true;
            m_View.Controller.UiController.SetHeaderVisible(true);
            m_View.Controller.UiController.SetFooterVisible(false);
            SetHeaderCollider(false);
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_JOIN_MEMBER"));

            var mgr = CoopManager.I;
            var be = mgr.UserLobby;

            // 受信イベントを定義
            mgr.AddEvent(PACKET_TYPE.ROOM_JOIN, Socket_Joined, true);
            // ROOM_JOIN and DISCONNECT are registered with true, and ROOM_LEAVE and
            // START_STAGE_SELECT with false. OnHide removes all four by type.
            mgr.AddEvent(PACKET_TYPE.DISCONNECT, Socket_Disconnected, true);
            mgr.AddEvent(PACKET_TYPE.ROOM_LEAVE, Socket_Leaved, false);
            mgr.AddEvent(PACKET_TYPE.START_STAGE_SELECT, Socket_StartStageSelect, false);
            // This subscription is removed in OnHide and also inside the handler itself. Removing
            // a delegate that is no longer subscribed has no effect, so the double removal does no
            // harm.
            mgr.OnConnectErrorAction += MySocket_Disconnected;

            bool isHost = mgr.IsRoomOwner();
            if (isHost)
            {
                // OK is enabled only when a second player is already present, because IsAnyPartner
                // needs PlayerNum of at least 2.
                m_OkButton.SetEnable(IsAnyPartner());
                m_OfferButton.SetActive(true);
            }
            else
            {
                // Only a guest sends its own slot info, so that the host's Socket_Joined can
                // register it.
                mgr.NotifyJoin(mgr.GetMySlotInfo());
                m_Description.StartInterval(string.Empty, string.Empty);
                m_OfferButton.SetActive(false);
            }
            // The lobby id shown here is also the code that OnTouch_Recruitment passes to the
            // recruitment dialog.
            m_CodeText.text = be.lobbyId;
            m_OkButton.gameObject.SetActive(isHost);
            m_Description.gameObject.SetActive(!isHost);
            gameObject.SetActive(true);
            // Slots are refreshed after the object is activated, so the slot views are updated
            // while active.
            UpdatePlayerSlot();
            m_NinaText.text = be.ninaSpeak;
        }


        protected override void OnHide()
        {
            m_Description.Stop();
            foreach (var p in m_PlayerProfiles)
            {
                // Waiting state is cleared on hide. UpdatePlayerSlot and the leave handlers set it
                // again where needed.
                p.ActiveWaiting(false, "参加受付中");
            }
            CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_JOIN);
            CoopManager.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
            CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
            CoopManager.I.RemoveEvent(PACKET_TYPE.START_STAGE_SELECT);
            CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;

            gameObject.SetActive(false);

            // ヘッダコライダーを有効にする
            SetHeaderCollider(true);
        }

        /// <summary>
        /// 戻るボタン入力のあったときの処理
        /// </summary>
        public override void OnTouchBackButton()
        {
            // ヘッダコライダーを有効にする
            SetHeaderCollider(true);

            // While the recruitment dialog is open, back only closes it and the player stays in
            // the room.
            if(PopupDialog.I.RecruitmentDialog.transform.GetActive())
            {
                PopupDialog.I.CloseRecruitmentDialog();
            }
            else
            {
                var mgr = CoopManager.I;
                // The owner flag is passed to LeaveRoom. The view returns to PvP_TOP in the
                // callback without checking its result.
                mgr.LeaveRoom(mgr.IsRoomOwner(), (result) =>
                {
                    m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.PvP_TOP);
                });
            }
        }


        /// <summary>
        /// プレイヤー情報の更新
        /// </summary>
        void UpdatePlayerSlot()
        {
            var slotInfos = CoopManager.I.SlotInfos;
            // With one SlotInfo holding the host, slot 0 shows the host and slot 1 is hidden. With
            // two SlotInfos where the second has no userInfo, slot 1 shows the waiting label.
            for (var i = 0; i < m_PlayerProfiles.Count; i++)
            {
                var p = m_PlayerProfiles[i];
                if (i < slotInfos.Count)
                {
                    var slot = slotInfos[i];
                    if (slot.userInfo != null)
                    {
                        p.Show(slot.userInfo, slot.IsHost);

                    }
                    else
                    {
                        p.ActiveWaiting(true, m_WaitingText);
                    }
                    p.gameObject.SetActive(true);
                }
                else
                {
                    p.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// ヘッダのコライダー
        /// </summary>
        public void SetHeaderCollider(bool state)
        {
            // Both header colliders switch together. OnShow turns them off, and OnHide and the
            // back button turn them on again.
            m_View.Controller.UiController.UiHeader.SetCookieCollider(state);
            m_View.Controller.UiController.UiHeader.SetLeaderCharaCollider(state);
        }

        /// <summary>
        /// 他の参加者が存在してるか判定する
        /// </summary>
        /// <returns></returns>
        private bool IsAnyPartner()
        {
            // PlayerNum 2 gives true and 1 gives false, so this reads the count that CoopManager
            // keeps after each register or delete.
            return 1 < CoopManager.I.PlayerNum;
        }

        /// <summary>
        /// 申請ボタン
        /// </summary>
        private void OnOk()
        {
            var mgr = CoopManager.I;
            // Only the owner acts here. Guests reach the same state and flag through
            // Socket_StartStageSelect when the notification arrives.
            if (mgr.IsRoomOwner())
            {
                mgr.IsPvpFree = true;
                mgr.NotifyStartStageSelect();
                m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.PvP_PARTY);
            }
        }

        /// <summary>
        /// 対戦をお願いボタン
        /// </summary>
        private void OnTouch_Recruitment()
        {
            PopupDialog.I.OpenRecruitmentDialog(m_CodeText.text, (buttonType) => {
            });
        }

        /// <summary>
        /// 自分のソケット切断
        /// </summary>
        protected void MySocket_Disconnected()
        {
            // The handler unsubscribes before opening the popup, so a repeated error does not
            // stack more popups.
            CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;
            PopupDialog.I.OpenOk(
                Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"),
                (PopupDialog.ButtonType type) =>
                {
                    CoopManager.I.Close();
                    m_View.Controller.ChangeState(QuestController.State.TOP);
                }
            );
        }

        /// <summary>
        /// ルーム参加
        /// </summary>
        /// <param name="slotInfo"></param>
        /// <param name="coopModel"></param>
        protected void Socket_Joined(SlotInfo slotInfo, Coop_Model_Base coopModel)
        {
            // The joining player comes from the packet model, not from the slotInfo parameter.
            var info = ((Coop_Model_Room_Join)coopModel).slotInfo;

            // A negative index means the player was not registered, and the view is left
            // unchanged. Any other index is used directly on m_PlayerProfiles, so it must be 0 or
            // 1.
            int slotIndex = CoopManager.I.RegistPlayer(info);
            if (-1 < slotIndex)
            {
                m_PlayerProfiles[slotIndex].Show(info.userInfo, info.IsHost);
                m_OkButton.SetEnable(IsAnyPartner());
                // The offer button is hidden once a partner joins. The leave and disconnect
                // handlers show it again.
                m_OfferButton.SetActive(false);
            }
        }

        /// <summary>
        /// プレイヤー切断
        /// </summary>
        /// <param name="slotInfo"></param>
        /// <param name="coopModel"></param>
        protected void Socket_Disconnected(SlotInfo slotInfo, Coop_Model_Base coopModel)
        {
            // Packets without slot info are ignored.
            if (slotInfo == null)
                return;

            // The player is deleted before the branches, so IsAnyPartner below already sees the
            // reduced count.
            CoopManager.I.DeletePlayer(slotInfo);
            // If the host is gone, the room cannot continue. After the popup is confirmed, the
            // player leaves and returns to the top, whatever the leave result.
            if (slotInfo.IsHost)
            {
                // ルーム主切断
                PopupDialog.I.OpenOk(
                    Util.Translate("QUEST_POPUP_DESC_DISCONNECT_HOST_USER"),
                    (PopupDialog.ButtonType type) =>
                    {
                        CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (result) =>
                        {
                            m_View.Controller.CloseCoopAndGotoTop();
                        });
                    }
                );
            }
            else
            {
                m_OfferButton.SetActive(true);

                // ホスト以外
                var target = m_PlayerProfiles
                    .Where(x => x.userInfo.userId == slotInfo.userInfo.id).FirstOrDefault();
                if (target != null)
                    target.ActiveWaiting(true, m_WaitingText);

                m_OkButton.SetEnable(IsAnyPartner());
            }
        }

        /// <summary>
        /// プレイヤー退室
        /// </summary>
        /// <param name="slotInfo"></param>
        /// <param name="coopModel"></param>
        protected void Socket_Leaved(SlotInfo slotInfo, Coop_Model_Base coopModel)
        {
            if (slotInfo == null)
                return;

            // Same handling as Socket_Disconnected, with the popup text for a host who left on
            // purpose.
            CoopManager.I.DeletePlayer(slotInfo);
            if (slotInfo.IsHost)
            {
                // ルーム主が抜けた
                PopupDialog.I.OpenOk(
                    Util.Translate("QUEST_POPUP_DESC_LEAVE_HOST_USER"),
                    (PopupDialog.ButtonType type) =>
                    {
                        CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (result) =>
                        {
                            m_View.Controller.CloseCoopAndGotoTop();
                        });
                    }
                );
            }
            else
            {
                m_OfferButton.SetActive(true);

                // ホスト以外
                var target = m_PlayerProfiles
                    .Where(x => x.userInfo.userId == slotInfo.userInfo.id).FirstOrDefault();
                if (target != null)
                    target.ActiveWaiting(true, m_WaitingText);

                m_OkButton.SetEnable(IsAnyPartner());
            }
        }

        /// <summary>
        /// ステージ選択開始
        /// </summary>
        /// <param name="slotInfo"></param>
        /// <param name="coopModel"></param>
        protected void Socket_StartStageSelect(SlotInfo slotInfo, Coop_Model_Base coopModel)
        {
            var mgr = CoopManager.I;
            // The owner already moved in OnOk, so only guests change state on this packet.
            if (!mgr.IsRoomOwner())
            {
                mgr.IsPvpFree = true;

                // ルーム主以外が遷移する
                m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.PvP_PARTY);
            }
        }
    }
}
