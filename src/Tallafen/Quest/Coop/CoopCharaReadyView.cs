/*
 * Runs the co-op room screen where the local player and partners ready their decks before a
 * battle. Showing the view subscribes to the local deck's events and to room packet handlers on
 * CoopManager. It then creates a room over HTTP when the quest context has no lobby, or joins the
 * given lobby otherwise; hiding removes each subscription. Socket packets fill, update, empty or
 * mark ready the partner slots, and local deck edits are broadcast as deck packets. Once the
 * owner's own deck and every partner slot report prepared, the owner sends the combined deck list
 * to PrepareBattle, whose HTTP reply broadcasts a start packet and hands off to
 * QuestManager.StartCoop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Tallafen.Common;
using Tallafen.Coop;

namespace Tallafen.Quest.Coop
{
    public class CoopCharaReadyView : MultiPlayViewBase
    {
		#region serialize members
		[SerializeField] protected CoopCharaReadyView_MyDeck m_MyDeck;
		[SerializeField] protected List<CoopCharaReadyView_PartnerDeck> m_PartnerDecks;
		[SerializeField] protected GeneralButton m_ButtonYes;
		#endregion serialize members

		#region protected members
		/// <summary>
		/// Set at the end of OnShow and cleared by OnHide, a host departure or a disconnect;
		/// LeavedRoom and DisconnectRecieved do nothing while it is false, so those popups appear
		/// once per showing.
		/// </summary>
		protected bool m_IsActive;
		#endregion protected members

		#region protected methods

		/// <summary>
		/// Initializes every deck widget and starts hidden and inactive; the view becomes visible
		/// only through OnShow.
		/// </summary>
		protected override void OnInit()
		{
			m_MyDeck.Init();
			m_PartnerDecks.ForEach((CoopCharaReadyView_PartnerDeck partner) => partner.Init());

			m_IsActive = false;
			gameObject.SetActive(false);
		}

		protected override void OnShow()
		{
			m_View.Controller.UiController.SetHeaderVisible(false);
			m_View.Controller.UiController.SetFooterVisible(false);
			m_View.Controller.UiController.SetTitle (Util.Translate("QUEST_HEADER_MULTIPLAY_PARTNER_SELECT"));
            // The communicating indicator stays up until the create or join HTTP callback calls
            // HideLoading.
            m_View.Controller.UiController.NativeSceneManager.ShowCommunicating();
            
            // Added here and removed in OnHide; showing twice without hiding would add each
            // delegate twice.
            m_MyDeck.OnAddedRegular += OnAddedRegular;
            m_MyDeck.OnAlertNothingRegular += OnAlertNothingRegular;
            m_MyDeck.OnSendUpdateCharacter += OnSendUpdateCharacter;
            m_MyDeck.Show();

            // Confirmation starts disabled and is enabled when the local deck reports a regular
            // character or a partner joins.
            m_ButtonYes.buttonType = GeneralButton.ButtonType.Disable;
            m_ButtonYes.collider.enabled = false;

			gameObject.SetActive(true);

			CoopManager.I.SetCoopScene(CoopManager.COOP_SCENE.ROOM);
            CoopManager.I.OnConnectErrorAction += ConnectErrorRecieved;
			CoopManager.I.AddEvent(PACKET_TYPE.ROOM_JOIN, JoinCompleteRecieved_Socket, false);
			CoopManager.I.AddEvent(PACKET_TYPE.ROOM_DECK, UpdateCharacterRecieved_Socket, false);
			CoopManager.I.AddEvent(PACKET_TYPE.ROOM_LEAVE, LeaveCompleteRecieved_Socket, false);
			CoopManager.I.AddEvent(PACKET_TYPE.BATTLE_PREPARE, PrepareBattleRecieved_Socket, false);
			CoopManager.I.AddEvent(PACKET_TYPE.BATTLE_START, StartBattleRecieved_Socket, false);
			CoopManager.I.AddEvent(PACKET_TYPE.DISCONNECT, DisconnectRecieved_Socket, false);
			
			// With no lobby in the quest context this player creates the room from the stage id,
			// level and player count. Otherwise it joins the existing lobby, and only the joiner
			// announces itself with a join packet after the HTTP reply.
			var q = QuestManager.I.GetContext();
			if (q.CurrentLobby == null)
			{
				CoopManager.I.CreateRoom(CoopManager.MultiType.Coop, q.CoopStage.id, q.CoopStage.level, (int)q.PlayerNum, CreateCompleteRecieved_Http);
			}
			else
			{
				CoopManager.I.JoinRoom(CoopManager.MultiType.Coop, q.CurrentLobby, JoinCompleteRecieved_Http);
			}

			// Every partner slot is reset to waiting until join packets fill it.
			foreach (var w in m_PartnerDecks)
            {
                w.Waiting();
            }
            
			m_IsActive = true;
		}

		protected override void OnHide()
		{
			gameObject.SetActive(false);

			CoopManager.I.OnConnectErrorAction -= ConnectErrorRecieved;
			CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_JOIN);
			CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_DECK);
			CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
			CoopManager.I.RemoveEvent(PACKET_TYPE.BATTLE_PREPARE);
			CoopManager.I.RemoveEvent(PACKET_TYPE.BATTLE_START);
			CoopManager.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
            
            m_MyDeck.OnAddedRegular -= OnAddedRegular;
            m_MyDeck.OnAlertNothingRegular -= OnAlertNothingRegular;
            m_MyDeck.OnSendUpdateCharacter -= OnSendUpdateCharacter;
            m_MyDeck.Hide();
			
			m_View.Controller.UiController.SetFooterVisible(true);
			m_View.Controller.UiController.SetHeaderVisible(true);

			m_IsActive = false;
		}

		public override void OnTouchBackButton()
		{
			Cancel();
		}

		/// <summary>
		/// The first button just closes the dialog so the player can reselect. Deciding marks the
		/// local deck prepared, locks the button, lets an owner try to start at once through
		/// SendPrepare, then broadcasts a prepare packet so the others mark this slot ready. A
		/// broadcast result of -1 is handled as a disconnect.
		/// </summary>
		protected void OnTouch_Yes()
		{
			var info = new PopupDialog.CustomButtonInfo();
			info.desc = Util.Translate("QUEST_POPUP_DESC_DECISION_COOP_CHARA");
			info.label1 = Util.Translate("COMMON_RESELECT");
			info.label2 = Util.Translate("COMMON_DECISION");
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
					m_MyDeck.PrepareOk();
					m_ButtonYes.buttonType = GeneralButton.ButtonType.Disable;
					m_ButtonYes.collider.enabled = false;

					SendPrepare();

					var prepare = new Coop_Model_Battle_Prepare();
					if (CoopManager.I.SendRoomPacketBroadcast(prepare) == -1)
					{
						DisconnectRecieved();
					}

					break;
				}
			};
			PopupBase<PopupDialog>.I.OpenCustomButton(info);
		}

		protected void OnTouch_Back()
		{
			Cancel();
		}

		/// <summary>
		/// isForce is passed to LeaveRoom and is true only when leaving after the host departed.
		/// Whatever the HTTP result, LeaveCompleteRecieved_Http closes co-op and returns to the top
		/// screen.
		/// </summary>
		protected void Cancel(bool isForce = false)
		{
			var q = QuestManager.I.GetContext();
			CoopManager.I.LeaveRoom(isForce, LeaveCompleteRecieved_Http);
		}

		protected void OnAddedRegular()
		{
			m_ButtonYes.buttonType = GeneralButton.ButtonType.Positive;
			m_ButtonYes.collider.enabled = true;
		}

        /// <summary>
        /// Called when the local deck reports no regular character; after the fixed warning,
        /// confirmation is locked until OnAddedRegular enables it again.
        /// </summary>
        protected void OnAlertNothingRegular()
        {
			PopupBase<PopupDialog>.I.OpenOk("必ずレギュラーにキャラクターを選択してください", (PopupDialog.ButtonType bType)=>{});
            m_ButtonYes.buttonType = GeneralButton.ButtonType.Disable;
            m_ButtonYes.collider.enabled = false;
        }

		/// <summary>
		/// Broadcasts only the slots involved in a change. Each matching view becomes one entry
		/// with posNo set to its Id. A view with no character is still sent, with only its position
		/// filled in. Example: fromId 1 and toId 3 yield at most two entries, posNo 1 and 3, in
		/// CharacterViews order.
		/// </summary>
		protected void OnSendUpdateCharacter(int fromId, int toId)
        {
            var model = new Coop_Model_Room_Deck();
            
            var uChar = new List<Coop_Model_Chara>();
            foreach (var c in m_MyDeck.CharacterViews.Where(c => c.Id == fromId || c.Id == toId))
            {
                var uc = new Coop_Model_Chara();
                uc.posNo = c.Id;
                if (c.CoopUserChara != null)
                {
                    uc.ucId = c.CoopUserChara.ucId;
                    uc.id = c.CoopUserChara.chara.id;
                    uc.cIId = c.CoopUserChara.chara.cIId;
                    uc.type = c.CoopUserChara.chara.type;
                    uc.r = c.CoopUserChara.chara.r;
                }
                
                uChar.Add(uc);
            }
            model.deck.userId = m_MyDeck.UserId;
            model.deck.deckNo = m_MyDeck.DeckNo;
            // The intermediate list is mapped back into CoopUserChara entries, with num carrying
            // the position.
            model.deck.userCharas = uChar.Select(uc => new CoopUserChara { num = uc.posNo, ucId = uc.ucId, chara = new CoopChara { id = uc.id, cIId = uc.cIId, type = uc.type, r = uc.r } }).ToList();
            
			if (CoopManager.I.SendRoomPacketBroadcast(model) == -1)
			{
				DisconnectRecieved();
			}
        }

        /// <summary>
        /// Announces this user to the room with a join packet; receivers fill a free partner slot
        /// from it.
        /// </summary>
        protected void SendDeckInfo(bool isReturn = false)
        {
            var model = new Coop_Model_Room_Join();

			if (CoopManager.I.SendRoomPacketBroadcast(model) == -1)
			{
				DisconnectRecieved();
			}
        }

		/// <summary>
		/// Handles both leave and disconnect packets. When the host leaves, the screen deactivates
		/// and, after OK, force-leaves the room. Otherwise the leaver's slot is reset to waiting.
		/// </summary>
		protected void LeavedRoom(int userId, bool isHost)
		{
            if (!m_IsActive) return;

			if (isHost)
			{
                m_IsActive = false;
				PopupBase<PopupDialog>.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_HOST_USER"), 
					(PopupDialog.ButtonType type) =>
				{
					switch (type)
					{
					case PopupDialog.ButtonType.Ok:
						Cancel(true);
						break;
					}
				});
				return;
			}

			var partners = m_PartnerDecks.Where(p => p.UserId == userId);
			if (partners.Count() == 0) return;

			var partner = partners.First();

			partner.Waiting();

			// After the reset, if no partner slot still holds a user (UserId 0 marks empty), the
			// local deck's prepared state is cancelled and confirmation is enabled again.
			partners = m_PartnerDecks.Where(p => (true && p.UserId != 0));
			if (partners.Count() == 0)
			{
				m_ButtonYes.buttonType = GeneralButton.ButtonType.Positive;
				m_ButtonYes.collider.enabled = true;
				m_MyDeck.PrepareCancel();
			}
		}

		/// <summary>
		/// Acts only on the room owner, and only when its own deck and every partner slot are
		/// prepared. It is called after the local decision and after each partner's prepare packet,
		/// so whichever comes last sends the request. Example: with two partners, one of them
		/// unprepared, the wait count is 1 and nothing is sent.
		/// </summary>
		protected void SendPrepare()
		{
			if (!CoopManager.I.IsRoomOwner())
			{
				return;
			}

			if (!m_MyDeck.Prepared)
			{
				return;
			}

			var preparaWaitCount = m_PartnerDecks.Where(p => (p.Prepared == false)).Count();
			if (preparaWaitCount > 0)
			{
				return;
			}

			var deckList = new CoopDeckList();
			deckList.decks = new List<CoopDeck>();
			var myDeck = new CoopDeck();
			myDeck.userId = m_MyDeck.UserId;
			myDeck.deckNo = m_MyDeck.DeckNo;
			myDeck.userCharas = new List<CoopUserChara>();
			// The list holds the owner's deck first, then each partner slot in order; only views
			// holding a character are included, each stamped with its position and current state.
			foreach (var m in m_MyDeck.CharacterViews.Where(c => c.CoopUserChara != null))
			{
				var u = m.CoopUserChara;
				u.num = m.Id;
				u.state = (int)m.CurrentState;
				myDeck.userCharas.Add(u);
			}
			deckList.decks.Add(myDeck);

			foreach (var m in m_PartnerDecks)
			{
				var partnerDeck = new CoopDeck();
				partnerDeck.userId = m.UserId;
				partnerDeck.deckNo = m.DeckNo;
				partnerDeck.userCharas = new List<CoopUserChara>();
				foreach (var c in m.CharacterViews.Where(c => c.CoopUserChara != null))
				{
					var u = c.CoopUserChara;
					u.num = c.Id;
					u.state = (int)c.CurrentState;
					partnerDeck.userCharas.Add(u);
				}
				deckList.decks.Add(partnerDeck);
			}

			var q = QuestManager.I.GetContext();
			CoopManager.I.PrepareBattle(q.CoopStage.id, q.CoopStage.level, deckList, PrepareBattleCompleteRecieved_Http);
		}
        
        /// <summary>
        /// Ignored while inactive or while any dialog is open, so repeated errors show one popup.
        /// After OK it returns the multiplayer view to partner selection, closes the socket with
        /// the normal closure code 1000, and clears the co-op state.
        /// </summary>
        protected void DisconnectRecieved()
        {
            if (!m_IsActive) return;
            if (PopupBase<PopupDialog>.I.IsOpen) return;
            
            m_IsActive = false;
			PopupBase<PopupDialog>.I.OpenOk("接続が途切れた為、パートナー選択画面に戻ります", (PopupDialog.ButtonType bType)=>{
				
				m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PARTNER);

				ValnetixWebSocket.I.Close(1000, "Bye!");
				CoopManager.I.Clear();
				CoopManager.I.UnregisterRoomPacketRecieveAction();
			});
        }

        protected void ConnectErrorRecieved()
        {
            DisconnectRecieved();
        }

		/// <summary>
		/// The creator only hides the loader and starts receiving room packets; unlike a joiner, it
		/// sends no join packet.
		/// </summary>
		protected void CreateCompleteRecieved_Http(bool success)
		{
			m_View.Controller.UiController.NativeSceneManager.HideLoading();

            if (success)
            {
				CoopManager.I.RegisterRoomPacketRecieveAction();
            }
		}

		protected void JoinCompleteRecieved_Http(bool success)
		{
			m_View.Controller.UiController.NativeSceneManager.HideLoading();

            if (success)
            {
				CoopManager.I.RegisterRoomPacketRecieveAction();
				SendDeckInfo(true);
            }
		}

		protected void LeaveCompleteRecieved_Http(bool success)
		{
			m_View.Controller.CloseCoopAndGotoTop();
		}

		/// <summary>
		/// Owner path: the start packet makes partners request StartBattle. The owner then keeps
		/// CoopManager across the scene change, stops room packet handling and starts the co-op
		/// quest with the returned text.
		/// </summary>
		protected void PrepareBattleCompleteRecieved_Http(bool success, string text)
		{
			var startPacket = new Coop_Model_Battle_Start();
			if (CoopManager.I.SendRoomPacketBroadcast(startPacket) == -1)
			{
				DisconnectRecieved();
				return;
			}

			CoopManager.I.DontDestroy();
			CoopManager.I.UnregisterRoomPacketRecieveAction();
			QuestManager.I.StartCoop(text);
			Hide();
		}

		/// <summary>
		/// Partner path, reached from StartBattleRecieved_Socket; a failed request is handled as a
		/// disconnect.
		/// </summary>
		protected void StartBattleCompleteRecieved_Http(bool success, string text)
		{
			if (!success)
			{
				DisconnectRecieved();
				return;
			}
			CoopManager.I.DontDestroy();
			CoopManager.I.UnregisterRoomPacketRecieveAction();
			QuestManager.I.StartCoop(text);
			Hide();
		}


		protected void JoinCompleteRecieved_Socket(RoomModel.SlotInfo info, Coop_Model_Base model)
		{
			var join = model as Coop_Model_Room_Join;
			
			// A join fills an empty slot, which is one whose UserId is 0, with the user and its deck
			// number. With no empty slot the packet is ignored; otherwise confirming is enabled.
			var partners = m_PartnerDecks.Where(p => (false || p.UserId == 0));
			if (partners.Count() == 0) return;
			
			m_ButtonYes.buttonType = GeneralButton.ButtonType.Positive;
			m_ButtonYes.collider.enabled = true;
			
			var partner = partners.First();
			// The new partner's deck starts empty; its characters arrive in later deck packets.
			partner.Show(info.userInfo.id, join.deckNum, new List<Coop_Model_Chara>());
		}

		protected void UpdateCharacterRecieved_Socket(RoomModel.SlotInfo info, Coop_Model_Base model)
		{
			var room = model as Coop_Model_Room_Deck;
			
			var partners = m_PartnerDecks.Where(p => p.UserId == info.userInfo.id);
			if (partners.Count() == 0) return;
			
			var partner = partners.First();
			// Each received entry is converted using its num as the position.
			partner.UpdateCharacter(room.deck.userCharas.Select(u => Coop_Model_Chara.Convert(u, u.num)).ToList());
		}

		/// <summary>
		/// A disconnect packet without slot info is ignored; otherwise it is handled like a leave.
		/// </summary>
		protected void DisconnectRecieved_Socket(RoomModel.SlotInfo info, Coop_Model_Base model)
		{
			if (info == null)
				return;

			var userId = info.userInfo.id;
			var isHost = info.IsHost;
			
			LeavedRoom(userId, isHost);
		}

		protected void LeaveCompleteRecieved_Socket(RoomModel.SlotInfo info, Coop_Model_Base model)
		{
			var userId = info.userInfo.id;
			var isHost = info.IsHost;
			
			LeavedRoom(userId, isHost);
		}

		protected void PrepareBattleRecieved_Socket(RoomModel.SlotInfo info, Coop_Model_Base model)
		{
			// Marks the sender's slot prepared, then lets the owner check whether everyone is
			// ready.
			var partners = m_PartnerDecks.Where(p => p.UserId == info.userInfo.id);
			if (partners.Count() == 0) return;

			var partner = partners.First();
			partner.PrepareOk();

			SendPrepare();
		}
		
		protected void StartBattleRecieved_Socket(RoomModel.SlotInfo info, Coop_Model_Base model)
		{
			CoopManager.I.StartBattle(StartBattleCompleteRecieved_Http);
		}

		#endregion protected methods
    }
}
