/*
 * Runs the co-op character-ready screen. OnInit prepares the animator, the player's own deck and
 * the slide frame, then hides the object; OnShow picks the partner layout for the player count,
 * shows the deck, wires socket, connection-error, slide and touch handlers, and starts the boss
 * animation; OnHide undoes that wiring. Touches on the player's characters switch the slide frame
 * off and back on, so dragging a character does not also scroll it. Disconnect and room-leave
 * packets share one handler, which deletes the slot's player and, if the host left, leaves the
 * room and returns to the top screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Coop;

namespace Tallafen.Quest
{
    namespace Coop
    {
        public class CoopCharaReadyView_2 : MultiPlayViewBase, ISlideEventReceiver
        {
            [SerializeField] protected Transform m_2pDeckTrans;
            [SerializeField] protected Transform m_3pDeckTrans;

            [SerializeField] protected SlideFrame m_SlideFlame;
            [SerializeField] protected TextMesh m_WinText;
            [SerializeField] protected TextMesh m_BossComment;
            [SerializeField] protected GameObject m_BossImage;
            [SerializeField] protected CoopCharaReadyView_MyDeck m_MyDeck;
            [SerializeField] protected List<CoopCharaReadyView_PartnerDeck> m_PartnerDecks;
            [SerializeField] protected GeneralButton m_PrepareOkButton;

            private float m_SlideFlameOffset;
            private Animator m_Animator;
            /// <summary>
            /// Vertical slide range handed to the slide frame in OnInit.
            /// </summary>
            private float m_SlideRange = 315f;

            protected override void OnInit()
            {
                // GetComponent runs only the first time, so repeated OnInit calls keep the cached
                // Animator.
                if (m_Animator == null)
                {
                    m_Animator = GetComponent<Animator>();
                }

                m_MyDeck.Init();
                m_SlideFlame.Init(m_SlideFlameOffset);
                m_SlideFlame.SetSlideRange(m_SlideRange);
                // The frame stays disabled until OnShow, so it cannot move while the view is
                // hidden.
                m_SlideFlame.SetEnable(false);
                gameObject.SetActive(false);
            }


            protected override void OnShow()
            {
                m_View.Controller.UiController.SetHeaderVisible(false);
                m_View.Controller.UiController.SetFooterVisible(false);
                // Slide moves are only routed to OnMove from here until OnHide removes this
                // receiver.
                m_View.Controller.UiController.AddSlideEventReceiver(this);
                // Partner decks are rebuilt on every show, so a changed player count selects the
                // matching layout.
                CachePartnerDeck();
                // Must come before the touch subscriptions below: MyDeck.Show creates the
                // character views on first use, and AddOnTouchStartEvent and AddOnTouchEndEvent
                // reach only views that already exist.
                m_MyDeck.Show();
                // The ready button starts disabled on every show.
                m_PrepareOkButton.SetEnable(false, GeneralButton.ButtonType.Positive, GeneralButton.ButtonType.Disable, false);
                m_SlideFlame.SetEnable(true);

                // ソケットイベント
                CoopManager.I.AddEvent(PACKET_TYPE.DISCONNECT, Socket_Disconnected, false);
                // A room leave is handled the same way as a disconnect: the slot's player is
                // deleted.
                CoopManager.I.AddEvent(PACKET_TYPE.ROOM_LEAVE, Socket_Disconnected, false);
                CoopManager.I.AddEvent(PACKET_TYPE.ROOM_DECK, Socket_ReceiveDeck, false);
                CoopManager.I.AddEvent(PACKET_TYPE.BATTLE_PREPARE, Socket_BattlePrepared, false);
                CoopManager.I.AddEvent(PACKET_TYPE.BATTLE_START, Socket_BattleStart, false);
                // Fires for this client's own connection failure, unlike DISCONNECT, which carries
                // another slot's info.
                CoopManager.I.OnConnectErrorAction += MySocket_Disconnected;

                m_MyDeck.AddOnTouchStartEvent(OnTouchStart);
                m_MyDeck.AddOnTouchEndEvent(OnTouchEnd);

                gameObject.SetActive(true);

                // Every partner deck found by CachePartnerDeck starts in its waiting state.
                m_PartnerDecks.ForEach(x => { x.Waiting(); });

                // The "boss" trigger is set 0.5 seconds after showing, not at once.
                Util.SetTimeout(0.5f, () => { m_Animator.SetTrigger("boss"); });
            }

            /// <summary>
            /// Undoes each subscription made in OnShow, so handlers do not pile up across repeated
            /// show and hide cycles.
            /// </summary>
            protected override void OnHide()
            {
                m_SlideFlame.SetEnable(false);
                m_View.Controller.UiController.RemoveSlideEventReceiver(this);

                // ソケットイベント
                CoopManager.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
                CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
                CoopManager.I.RemoveEvent(PACKET_TYPE.BATTLE_PREPARE);
                CoopManager.I.RemoveEvent(PACKET_TYPE.BATTLE_START);
                CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_DECK);
                CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;

                m_MyDeck.RemoveOnTouchStartEvent(OnTouchStart);
                m_MyDeck.RemoveOnTouchEndEvent(OnTouchEnd);
                gameObject.SetActive(false);
            }

            public override void OnTouchBackButton()
            {
                // Passes whether this client owns the room, then closes co-op and returns to the
                // top screen in the callback whatever the result.
                CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), result =>
                {
                    m_View.Controller.CloseCoopAndGotoTop();
                });
            }

            private void CachePartnerDeck()
            {
                Transform trans;
                // Player count 2 selects the two-player layout; 3 and every other value fall to
                // the three-player layout, and the unused layout is deactivated.
                switch (CoopManager.I.PlayerNum)
                {
                    case 2:
                        trans = m_2pDeckTrans;
                        m_3pDeckTrans.gameObject.SetActive(false);
                        break;

                    case 3:
                    default:
                        trans = m_3pDeckTrans;
                        m_2pDeckTrans.gameObject.SetActive(false);
                        break;
                }

                // Clearing first keeps repeated shows from adding the same decks twice.
                m_PartnerDecks.Clear();
                // The chosen layout must have a child named "PartnerField"; Transform.Find returns
                // null otherwise and the loop would throw.
                var partnerField = trans.Find("PartnerField");
                for (int i = 0, childCount = partnerField.childCount; i < childCount; i++)
                {
                    // Only direct children carrying a partner-deck component are kept; each is
                    // initialised before it is listed.
                    var deck = partnerField.GetChild(i).GetComponent<CoopCharaReadyView_PartnerDeck>();
                    if (deck != null)
                    {
                        deck.Init();
                        m_PartnerDecks.Add(deck);
                    }
                }

                trans.gameObject.SetActive(true);
            }

            private void OnTouchStart(ActionEventHandler e)
            {
                m_SlideFlame.SetEnable(false);
            }

            private void OnTouchEnd(ActionEventHandler e)
            {
                m_SlideFlame.SetEnable(true);
            }

            #region Socket

            /// <summary>
            /// Any OK in the popup closes co-op and returns to the top screen.
            /// </summary>
            protected void MySocket_Disconnected()
            {
                // 自分の接続が切れた場合
                PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"), (type) =>
                {
                    m_View.Controller.CloseCoopAndGotoTop();
                });
            }

            /// <summary>
            /// 切断通知受け取り
            /// </summary>
            /// <param name="slotInfo"></param>
            /// <param name="coopModel"></param>
            protected void Socket_Disconnected(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
            {
                // Packets with no slot info are ignored entirely.
                if (slotInfo == null)
                {
                    return;
                }

                // Only a host disconnect shows the popup; after it, this client leaves the room
                // and returns to the top screen.
                if (slotInfo.IsHost)
                {
                    // ホストの接続が切れた場合
                    PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_HOST_USER"), (type) =>
                    {
                        CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), result =>
                        {
                            m_View.Controller.CloseCoopAndGotoTop();
                        });
                    });
                }

                // Runs for every non-null slot, host included, straight away and without waiting
                // for the popup to close.
                CoopManager.I.DeletePlayer(slotInfo);
            }

            protected void Socket_ReceiveDeck(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
            {

            }

            protected void Socket_BattlePrepared(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
            {

            }

            protected void Socket_BattleStart(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
            {

            }

            #endregion Socket

            #region SlideEventReceiver

            public void OnMove(Vector2 move)
            {
                // Only the vertical part of the slide is used; horizontal movement is dropped.
                m_SlideFlame.Move(move.y);
            }

            public UnityEngine.Object GetObject()
            {
                // Returns this component itself as the receiver's object.
                return this;
            }

            #endregion SlideEventReceiver
        }
    }
}
