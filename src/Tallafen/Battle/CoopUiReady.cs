/*
 * Drives the co-op pre-battle ready screen, where each room member's unit list is shown and
 * players mark themselves prepared before sortie. Init rebuilds one partner list per other active
 * slot and sizes the slide frame to them; OnOpen then subscribes room packet handlers, which
 * OnClose removes again. Position swaps, prepare, cancel, leave and disconnect packets update the
 * partner lists or open a popup that leaves the room. m_ForceClose is shared by the leave paths,
 * so only the first failure opens a dialog. When every active slot has status 50, the room owner
 * broadcasts sortie and all clients run Sortie.
 */
#region Using

using Tallafen.Common;
using Tallafen.Coop;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

namespace Tallafen.Battle
{
	public class CoopUiReady : UIReady, ISlideEventReceiver
	{
		#region Field
		[SerializeField]Common.SlideFrame m_SlideFrame;
		[SerializeField]float m_SlideOffset;
		
		[SerializeField]UIGrid m_PartnerParent;
		Dictionary<int, CoopReadyList> m_PartnerReadys = new Dictionary<int, CoopReadyList>();
		[SerializeField]CoopReadyList m_2pPartnerPrefab;
		[SerializeField]CoopReadyList m_3pPartnerPrefab;
		[SerializeField]EventDispatcher eventDispatcher;
		private CoopReadyList MyReadyList { get { return (CoopReadyList)m_MyReadyList; } }
		
		[SerializeField]CoopBattleButton m_PrepareButton;
		private bool m_ForceClose;
		#endregion

		#region Getter, Setter
		protected Camera OverviewCamera { get { return eventDispatcher.camera; } }
		#endregion

		/// <summary>
		/// Seven ready slots per player; the last UnsortieCharaCount of them are removed from
		/// battle in Sortie.
		/// </summary>
		protected override int ReadyCharaCount { get { return 7; } }
		/// <summary>
		/// Integer division of six regular slots among players: 2 players gives 3 each, 3 players
		/// gives 2.
		/// </summary>
		protected override int RegularCount { get { return 6/CoopManager.I.PlayerNum; } }
		protected int UnsortieCharaCount { get { return 2; } }
		protected override int PlayerNum { get { return CoopManager.I.PlayerNum; } }
		/// <summary>
		/// Deck changes stop once this player's own slot has status 50, the value set when a
		/// prepare packet arrives.
		/// </summary>
		protected override bool IsCanDeckChange { get { return base.IsCanDeckChange && CoopManager.I.GetMySlotInfo().status != 50; } }

		public override void Init()
		{
			// Cleared on every rebuild so the disconnect and leave handlers can show their popup
			// again.
			m_ForceClose = false;
			foreach(CoopReadyList oldList in m_PartnerReadys.Values)
			{
				if (oldList != null)
				{
					// Unparented before Destroy, which only takes effect at frame end, so the
					// Reposition below does not lay out stale lists.
					oldList.transform.parent = null;
					Destroy(oldList.gameObject);
				}
			}
			m_PartnerReadys.Clear();

			CoopReadyList prefab = (CoopManager.I.PlayerNum==3)?m_3pPartnerPrefab:m_2pPartnerPrefab;
			IEnumerable<RoomModel.SlotInfo> slotInfos = CoopManager.I.GetActiveSlotInfosWithoutMySlot();
			foreach(RoomModel.SlotInfo slotInfo in slotInfos)
			{
				int userId = slotInfo.userInfo.id;

				CoopReadyList list = (CoopReadyList)Instantiate(prefab, Vector3.zero, Quaternion.identity);
				list.transform.parent = m_PartnerParent.transform;
				// Takes only partner-side units owned by this slot's user, so each list shows one
				// player's units.
				List<Unit> units = battleController.units.Where(x=>((x.side==(int)BattleSide.Partner)&&(x.unitFolder.userId==userId))).ToList<Unit>();
				list.Init(units, RegularCount, ReadyCharaCount, PlayerNum, true);
				list.SetOverviewCamera(OverviewCamera);
				list.SetUserInfo(slotInfo.userInfo);

				m_PartnerReadys[userId] = list;
			}
			
			m_PartnerParent.Reposition();
			
			m_SlideFrame.Init(0);
			m_SlideFrame.SetArrowPosZ(-100);
			float cellSizeY = m_PartnerParent.cellSize.y;
			// The scroll range is one grid cell height per partner list; for example, two partners
			// with cells 200 high give 400.
			m_SlideFrame.SetSlideRange(cellSizeY * slotInfos.Count());

			SetButtonEnable();
			base.Init();

			MyReadyList.SetOverviewCamera(OverviewCamera);			
		}

		/// <summary>
		/// Empty slots, those with no userInfo, are skipped; the equips column is the character ids
		/// joined by commas.
		/// </summary>
		public void LogSlotInfo(string where)
		{
			foreach(RoomModel.SlotInfo slotInfo in CoopManager.I.SlotInfos)
			{
				if (slotInfo.userInfo==null)
				{
					continue;
				}
				
				Util.Log("{0} slotNum : {1}, nm : {2}, id : {3}, equips : {4}" 
				         , new object[]{where
				         	, slotInfo.slotNum
				         	, slotInfo.userInfo.nm
				         	, slotInfo.userInfo.id
				         	, string.Join(",", slotInfo.userInfo.unitFolders.Select(x=>x.charaId.ToString()).ToArray())});
			}
		}
		protected override void OnOpen()
		{
			base.OnOpen();
			SetButtonEnable();

			m_SlideFrame.SetEnable(true);
			// Registers this screen for slide input so OnMove can scroll the partner frame.
			UiController.GetInstance().AddSlideEventReceiver(this);

			CoopManager.I.SetCoopScene(CoopManager.COOP_SCENE.ROOM);
			CoopManager.I.AddEvent(PACKET_TYPE.ROOM_LEAVE, Socket_Leaved, false);
			CoopManager.I.AddEvent(PACKET_TYPE.DISCONNECT, Socket_Disconnected, true);
			CoopManager.I.AddEvent(PACKET_TYPE.UPDATE_POSITION, Socket_UpdatePosition, false);
			CoopManager.I.AddEvent(PACKET_TYPE.BATTLE_SORTIE_PREPARE, Socket_Sortie_Prepared, false);
			CoopManager.I.AddEvent(PACKET_TYPE.CANCEL_BATTLE_PREPARE, Socket_CancelPrepared, false);
			CoopManager.I.AddEvent(PACKET_TYPE.BATTLE_SORTIE, Socket_Sortie, false);	

			CoopManager.I.OnConnectErrorAction += MySocket_Disconnected;

			// Local position swaps are forwarded to the room through OnPositionChanged.
			MyReadyList.OnPositionChanged += OnPositionChanged;
		}
		

		protected override void OnClose()
		{
			base.OnClose();
			
			foreach(CoopReadyList list in m_PartnerReadys.Values)
			{
				list.EndDisplay();
			}
			
			UiController.GetInstance().RemoveSlideEventReceiver(this);
			
			CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
			CoopManager.I.RemoveEvent(PACKET_TYPE.UPDATE_POSITION);
			CoopManager.I.RemoveEvent(Tallafen.Coop.PACKET_TYPE.BATTLE_SORTIE_PREPARE);
			CoopManager.I.RemoveEvent(Tallafen.Coop.PACKET_TYPE.CANCEL_BATTLE_PREPARE);
			CoopManager.I.RemoveEvent(Tallafen.Coop.PACKET_TYPE.BATTLE_SORTIE);

			CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;

			MyReadyList.OnPositionChanged -= OnPositionChanged;
		}

		protected override void Update()
		{
			base.Update();
			
			MyReadyList.UpdatePositions();
			foreach(CoopReadyList list in m_PartnerReadys.Values)
			{
				list.UpdatePositions();
			}
		}

		/// <summary>
		/// True when no active slot, including this player's, has a status other than 50.
		/// </summary>
		bool IsAllPlayerPrepared()
		{
			return !CoopManager.I.GetActiveSlotInfos().Any(x=>x.status!=50);
		}
		
		/// <summary>
		/// The default arguments give the positive OK label; passing false gives the negative
		/// reselect label, which OnPrepareButton reads back to choose between prepare and cancel.
		/// </summary>
		void SetButtonEnable(bool isInitialize=true)
		{
			string text = isInitialize?Util.Translate("BATTLE_READY_BUTTON_OK"):Util.Translate("BATTLE_READY_BUTTON_RESELECT");			
			GeneralButton.ButtonType type = isInitialize?GeneralButton.ButtonType.Positive:GeneralButton.ButtonType.Negative;			
			m_PrepareButton.SetText(text, type);
		}
		
		void OnPositionChanged(int sourceNum, int destNum)
		{
			CoopManager.I.NotifyUpdatePosition(sourceNum, destNum);
		}

		public override void OnBackKey()
		{
			m_ForceClose = true;
			// The room owner flag is passed to LeaveRoom; the screen closes only from its
			// completion callback.
			CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result)=>{
				base.OnBackKey();
				battleController.Close(string.Empty, true);
			});
		}

		void OnPrepareButton()
		{
			switch(m_PrepareButton.ButtonType)
			{
				case GeneralButton.ButtonType.Positive:
				Coop_Model_Battle_Sortie_Prepare coop_prepare = new Coop_Model_Battle_Sortie_Prepare();
				// A return of -1 is handled as a lost connection and the button stays in its OK
				// state.
				if (CoopManager.I.SendRoomPacketBroadcast(coop_prepare, true, true)==-1)
				{
					MySocket_Disconnected();
				}
				else
				{
					SetButtonEnable(false);
				}
				break;
				
				default:
				// Any non-positive state cancels the earlier prepare and returns the button to OK.
				CoopManager.I.NotifyCancelBattlePrepared();
				SetButtonEnable();
				break;
			}
		}

		public override void PlaySortieSE()
		{
			base.PlaySortieSE();
			// Partner lists play their appear motion along with the sortie sound.
			foreach(CoopReadyList list in m_PartnerReadys.Values)
			{
				list.AppearMotionAll();
			}
		}
		protected override void _OnSortieAnimationEnd()
		{
			// Room packet actions are unregistered before the battle state starts, so ready-screen
			// handlers no longer receive packets.
			CoopManager.I.UnregisterRoomPacketRecieveAction();
			if (battleController.IsCoop)
			{
				battleController.StartCoop(BattleController.State.InBattle);
			}
			else if (battleController.IsPvp)
			{
				battleController.StartPvp(BattleController.State.InBattle);
			}
			gameObject.SetActive(false);
			OnClose();
		}

		protected override BattleUIButton.Type OnMouseDown()
		{
			// The base hit type is returned unchanged; this override only records m_TapType for
			// OnMouseUp.
			BattleUIButton.Type type = base.OnMouseDown();
			switch(type)
			{
				case BattleUIButton.Type.CoopReadyBattleStart:
				if ((m_State==State.CharaSelect))
				{
					m_TapType = TapType.BattleStart;
				}
				break;
				
				case BattleUIButton.Type.UIReadyCharaThumb:
				if ((m_State==State.CharaSelect)&&(m_TapType==TapType.ReadyCharaThumb))
				{
					// Slide scrolling is paused while a character thumbnail is held so dragging
					// the thumbnail does not scroll the frame.
					m_SlideFrame.SetEnable(false);	
				}
				break;
				
				default:
				// The back button lives on the overview camera, so it needs its own raycast when
				// the main hit matched nothing handled.
				BattleUIButton.Type overviewType = BattleUIButton.Raycast(Input.mousePosition, OverviewCamera);
				switch(overviewType)
				{
					case BattleUIButton.Type.CoopReadyBattleBack:
					if ((m_State==State.CharaSelect))
					{
						m_TapType = TapType.Back;
					}
					break;
					
					default:
					m_TapType = TapType.None;
					break;
				}
				break;
			}

			return type;
		}
		
		protected override void OnMouseUp ()
		{
			base.OnMouseUp ();

			switch(m_TapType)
			{
				case TapType.BattleStart:
				if ((m_State==State.CharaSelect))
				{
					// Raycasts again on release, so prepare only fires when the press ends over
					// the same start button.
					BattleUIButton.Type type = BattleUIButton.Raycast(Input.mousePosition, null);
					switch(type)
					{
						case BattleUIButton.Type.CoopReadyBattleStart:
						OnPrepareButton();
						break;
						
						default:
						break;
					}
				}
				break;
			
				case TapType.ReadyCharaThumb:
				if ((m_State==State.CharaSelect))
				{
					// Restores slide scrolling paused in OnMouseDown.
					m_SlideFrame.SetEnable(true);
				}
				break;
			}
		}

		protected void MySocket_Disconnected()
		{
			// Once a close is underway, further connection errors open no second popup.
			if (m_ForceClose)
			{
				return;
			}
			
			m_ForceClose = true;
			PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"), (type)=>{
				OnBackKey();
			});
		}
		
		protected void Socket_Disconnected(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
		{
			if (slotInfo==null)
			{
				return;
			}

			if (m_ForceClose)
			{
				return;
			}

			// The player is deleted before the check, and a host or user message is chosen; either
			// way the popup leads to leaving the room.
			CoopManager.I.DeletePlayer(slotInfo);			
			if (slotInfo.IsHost)
			{
				m_ForceClose = true;
				PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_HOST_USER"), (type)=>{
					OnBackKey();
				});	
			}
			else
			{
				m_ForceClose = true;
				string message = string.Format(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_USER"), slotInfo.userInfo.nm);
				PopupDialog.I.OpenOk(message, (type)=>{
					OnBackKey();
				});	
			}
		}

		protected void Socket_Leaved(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
		{
			if (slotInfo==null)
			{
				return;
			}

			if (m_ForceClose)
			{
				return;
			}

			// Same flow as Socket_Disconnected but with the leave messages.
			CoopManager.I.DeletePlayer(slotInfo);
			if (slotInfo.IsHost)
			{
				m_ForceClose = true;
				PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_LEAVE_HOST_USER"), (type)=>{
					OnBackKey();
				});	
			}
			else
			{
				m_ForceClose = true;
				string message = string.Format(Util.Translate("QUEST_POPUP_DESC_LEAVE_USER"), slotInfo.userInfo.nm);
				PopupDialog.I.OpenOk(message, (type)=>{
					OnBackKey();
				});	
			}
		}

		protected void Socket_UpdatePosition(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
		{
			Coop_Model_Update_Position model = (Coop_Model_Update_Position)coopModel;
			int userId = slotInfo.userInfo.id;
			
			// Indexes the dictionary directly, so the sender must have a partner list built by
			// Init.
			m_PartnerReadys[userId].ChangeThumbPosition(model.sourceNum, model.destNum);
		}

		protected void Socket_Sortie_Prepared(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel=null)
		{
			// Stored and re-registered so IsAllPlayerPrepared and IsCanDeckChange see the new
			// status.
			slotInfo.status = 50;
			CoopManager.I.RegistPlayer(slotInfo);
			
			int userId = slotInfo.userInfo.id;
			if (userId==CoopManager.I.CurrentUserId)
			{
				MyReadyList.ShowPrepare();
			}
			else if (m_PartnerReadys.ContainsKey(userId))
			{
				m_PartnerReadys[userId].ShowPrepare();
			}

			// Only the room owner decides the sortie; it broadcasts and then runs Sortie itself,
			// since others run it from Socket_Sortie.
			if (CoopManager.I.IsRoomOwner() && IsAllPlayerPrepared())
			{
				Coop_Model_Battle_Sortie model = new Coop_Model_Battle_Sortie();
				if (CoopManager.I.SendRoomPacketBroadcast(model)==-1)
				{
					MySocket_Disconnected();
				}
				Sortie();
			}
		}

		protected void Socket_CancelPrepared(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
		{
			// Status 40 takes the slot out of the set counted as prepared.
			slotInfo.status = 40;
			CoopManager.I.RegistPlayer(slotInfo);
			
			int userId = slotInfo.userInfo.id;
			if (userId==CoopManager.I.CurrentUserId)
			{
				MyReadyList.HidePrepare();
			}
			else if (m_PartnerReadys.ContainsKey(userId))
			{
				m_PartnerReadys[userId].HidePrepare();
			}
		}

		protected void Socket_Sortie(RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
		{
			Sortie();
		}

		void Sortie()
		{
			PlaySortie();
			
			// With 7 ready slots and 2 unsortied, own-side units with startNum above 5, such as 6
			// and 7, are removed from the battle.
			List<Unit> units = battleController.units.Where(u=>BattleSideHelper.IsSameSideWith(u.battleSide, BattleSide.Own))
				.Where(u=>u.startNum>ReadyCharaCount-UnsortieCharaCount).ToList();
			foreach(Unit unit in units)
			{
				battleController.units.Remove(unit);
			}
		}

		public void OnMove(Vector2 move)
		{
			// Only the vertical drag component scrolls the frame.
			m_SlideFrame.Move(move.y);
		}
		
		public UnityEngine.Object GetObject()
		{
			// Returns this screen itself as the slide receiver object.
			return this;
		}
	}
}
