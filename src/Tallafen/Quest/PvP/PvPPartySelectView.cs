/*
 * A PvP deck-selection and matching screen for one host and its guests. OnShow registers handlers
 * for disconnect, leave, join and move-prepare-battle packets and for connection errors.
 * RemoveSocketEvent removes them again on hide, on back, on failure and on entering battle.
 * Pressing next sets m_OwnNextOk. A guest in free mode then announces its deck. Otherwise a room
 * is created. The host registers a joining guest in Socket_Joined and waits for m_OwnNextOk before
 * calling PvPPrepare. The guest starts the battle in Socket_GotoBattleScene. A 30-second countdown
 * coroutine handles timeouts, and m_ForceClose stops the handlers once any close path has begun.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Tallafen;
using Tallafen.Coop;
using Tallafen.Common;

namespace Tallafen.Quest.PvP
{
	public class PvPPartySelectView : MultiPlayViewBase
	{
		/// <summary>
		/// Countdown length in seconds. It is copied into m_WaitMatchingTime each time
		/// ChangeTimerState(true) runs.
		/// </summary>
		private readonly float WAIT_MATCHING_TIME = 30f;
		
		[UnityEngine.SerializeField] private Prefab m_prefab;
		[UnityEngine.SerializeField] protected Transform m_MainField;
		[UnityEngine.SerializeField] private exSpriteFont m_Count;
		[UnityEngine.SerializeField] private GameObject m_Time;
		[UnityEngine.SerializeField] private Tallafen.Common.GeneralButton m_PrepareButton;
		[UnityEngine.SerializeField] private GameObject m_Matching;
		
		protected Party m_Party;
		[UnityEngine.SerializeField] private GameObject m_ButtonOn;
		[UnityEngine.SerializeField] private GameObject m_ButtonOff;
		/// <summary>
		/// Set when a close path starts. The disconnect and leave handlers return early while it is
		/// true, so only one popup and one LeaveRoom run. OnShow clears it.
		/// </summary>
		private bool m_ForceClose = false;
		
		[Serializable]
		private class Prefab
		{
			public Party party;
		}
		
		/// <summary>
		/// Set when the local player confirms a deck. _OwnNextOk polls it, so the host never
		/// prepares the battle before choosing its own deck.
		/// </summary>
		private bool m_OwnNextOk = false;

		/// <summary>
		/// Set by _OwnNextOk. When it is true, the countdown's timeout branch is skipped.
		/// </summary>
		private bool m_isMatched = false;

		private float m_WaitMatchingTime;

		/// <summary>
		/// The previous countdown text, used to detect when the displayed whole second changes.
		/// </summary>
		private string m_preCountText;

		/// <summary>
		/// Kept so that restarting or stopping the timer stops the running countdown rather than
		/// leaving two running.
		/// </summary>
		private Coroutine m_WaitMatchingCoroutine;
		
		/// <summary>
		/// Names of GameObjects whose EventDispatcher SetUIEvent leaves untouched.
		/// </summary>
		private static readonly string[] DontDisableLoadingScreenEventDispatchers = new string[] { "UiCamera", "PopupCamera" };
		
		protected override void OnInit()
		{
			// The party is created from the prefab only once. On each later init it is reparented,
			// moved to the field's origin and initialised again.
			if(m_Party == null)
			{
				m_Party =  Instantiate(m_prefab.party, Vector3.zero, Quaternion.Euler(0,0,0)) as Party;
			}
			m_Party.transform.parent = m_MainField;
			m_Party.transform.localPosition = Vector3.zero;
			m_Party.Init(m_View);
			
			gameObject.SetActive(false);
		}

		protected override void OnShow()
		{
			Singleton<Tallafen.Coop.CoopManager>.I.IsBackButton = true;
			m_ForceClose = false;

			m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_DECK_SELECT"));
			
			Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.DISCONNECT, Socket_Disconnected, false);
			Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.ROOM_LEAVE, Socket_Leaved, false);
			Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.ROOM_JOIN, Socket_Joined, false);
			Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.MOVE_PREPARE_BATTLE, Socket_GotoBattleScene, false);
			Singleton<Tallafen.Coop.CoopManager>.I.OnConnectErrorAction += MySocket_Disconnected;

			m_Party.SetArrowActive(true);
			m_Party.Show();

			// Resets the timer and buttons to their idle state. In free mode the back button is
			// then hidden and the countdown starts at once, so after 30 s _WaitMatchingTime
			// submits the current deck through OnTouch_NextButton.
			ChangeTimerState(false);
			gameObject.SetActive(true);
			
			m_View.Controller.UiController.UiHeader.SetCookieCollider(false);
			m_View.Controller.UiController.UiHeader.SetLeaderCharaCollider(false);
			
			if(Singleton<CoopManager>.I.IsPvpFree)
			{
				m_View.Controller.UiController.UiHeader.SetBackButtonVisible(false);
				ChangeTimerState(true);
			}
		}
		
		protected override void OnHide()
		{
			RemoveSocketEvent();
			gameObject.SetActive(false);
			m_Party.Hide();
		}
		
		private void OnTouch_NextButton()
		{
			Singleton<Tallafen.Coop.CoopManager>.I.IsPvp = true;
			Singleton<Tallafen.Coop.CoopManager>.I.IsCoop = false;
			QuestContext context = QuestManager.I.GetContext();
			
			int deckNum = m_Party.selectedDeckNum;

			if(Singleton<CoopManager>.I.IsPvpFree)
			{
				Tallafen.Coop.CoopManager cpm = Singleton<Tallafen.Coop.CoopManager>.I;
				Tallafen.Common.RoomModel.SlotInfo slotInfo = cpm.GetMySlotInfo();
				
				// The host has nothing to send here. Socket_Joined starts _OwnNextOk, which
				// proceeds once this flag is true.
				m_OwnNextOk = true;
				
				if(cpm.IsRoomOwner())
				{
					//ホストはJOINを待ってからOKを出す。
					//JOINが来た時点でOK出しているかチェックしているのでここで何もなし.
				}
				else
				{
					// The guest sends its slot and chosen deck. The host receives them as a
					// ROOM_JOIN packet.
					cpm.NotifyJoin(slotInfo, deckNum);
				}
				
				m_View.Controller.UiController.NativeSceneManager.ShowWaiting();
				ChangeTimerState(false);
			}
			else
			{
				// Set before CreatePvPRoom so that a join arriving during room creation finds the
				// host already decided.
				m_OwnNextOk = true;
				//選んだ。先に進んでいいよフラグを立てる　//上のが呼ばれるのが前提だからここに配置
				
				Singleton<CoopManager>.I.IsBackButton = false;
				//必ずroomOwner
				m_View.Controller.CreatePvPRoom(deckNum, () =>
				{
					//選んだ
					SetUIEvent(true);
					ChangeTimerState(false);
				}, 
				(string str) =>
				{
					//ルーム構成できなかった
					ChangeTimerState(false);
					RemoveSocketEvent();
					SetUIEvent(true);
					m_View.Controller.ClosePvPAndGotoQuestTop(str);
				});
				// Starts the countdown while waiting for an opponent. Outside free mode,
				// ChangeTimerState also shows the matching indicator.
				ChangeTimerState(true);
			}
			m_Party.SetArrowActive(false);
			// Input stays disabled in both branches until a callback, a handler or a popup
			// re-enables it.
			SetUIEvent(false);
		}
		
		public override void OnTouchBackButton()
		{
			// IsBackButton is cleared once room creation starts, so back is ignored from then on.
			// In free mode back does nothing.
			if(!Singleton<Tallafen.Coop.CoopManager>.I.IsBackButton)
			{
				return;
			}
			
			if(!Singleton<Tallafen.Coop.CoopManager>.I.IsPvpFree)
			{
				SetUIEvent(true);
				m_ForceClose = true;
				RemoveSocketEvent();
				ChangeTimerState(false);
				Singleton<CoopManager>.I.LeaveRoom(Singleton<CoopManager>.I.IsRoomOwner(), (bool result) =>
				{
					m_View.Controller.UiController.NativeSceneManager.HideLoading();
					m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.PvP_TOP);
				});
			}
		}
		
		private void SetUIEvent(bool state)
		{
			m_View.Controller.UiController.UiHeader.SetCookieCollider(state);
			m_View.Controller.UiController.UiHeader.SetLeaderCharaCollider(state);
			
			// Scans every EventDispatcher on each call and toggles all of them except those named
			// in DontDisableLoadingScreenEventDispatchers.
			UnityEngine.Object[] objs = FindObjectsOfType(typeof(EventDispatcher));
			foreach (EventDispatcher obj in objs)
			{
				if(Array.IndexOf(DontDisableLoadingScreenEventDispatchers, obj.gameObject.name) == -1)
				{
					obj.SetEnable(state);
				}
			}
		}

		private bool IsAllPlayerSelected()
		{
			// True when no active slot has a status other than SELECTED. With no active slots, Any
			// is false, so the result is true.
			return !Singleton<Tallafen.Coop.CoopManager>.I.GetActiveSlotInfos().Any(x => x.status != (int)RoomModel.SlotInfo.Status.SELECTED);
		}

		private void GotoBattleScene(string json)
		{
			m_View.Controller.UiController.NativeSceneManager.HideLoading();
			m_View.Controller.UiController.UiHeader.SetBackButtonVisible(false);
			
			// Clears the coop scene, room packet actions and this view's handlers before the
			// battle starts. DontDestroy keeps CoopManager alive across the scene change, and the
			// battle JSON is stored in battleData as well as passed to StartCoop.
			Singleton<CoopManager>.I.SetCoopScene(CoopManager.COOP_SCENE.NONE);
			Singleton<Tallafen.Coop.CoopManager>.I.UnregisterRoomPacketRecieveAction();
			RemoveSocketEvent();
			
			Singleton<Tallafen.Coop.CoopManager>.I.DontDestroy();
			Singleton<Tallafen.Coop.CoopManager>.I.battleData = json;
			QuestManager.I.StartCoop(json);
		}

		/// <summary>
		/// ソケットイベント削除
		/// </summary>
		private void RemoveSocketEvent()
		{
			Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
			Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
			Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.ROOM_JOIN);
			Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.MOVE_PREPARE_BATTLE);
			
			Singleton<Tallafen.Coop.CoopManager>.I.OnConnectErrorAction -= MySocket_Disconnected;
		}
		
		protected void MySocket_Disconnected()
		{
			// Only the first connection error shows a popup. Later errors, and errors during
			// another close path, are ignored.
			if (m_ForceClose)
			{
				return;
			}
			
			m_ForceClose = true;
			PopupBase<PopupDialog>.I.OpenOk(
				Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"),
				(PopupDialog.ButtonType type) =>
				{
					SetUIEvent(true);
					Singleton<CoopManager>.I.Close();
					m_View.Controller.CloseCoopAndGotoTop();
				});
		}
		
		protected void Socket_Disconnected(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
		{
			if (slotInfo == null)
			{
				return;
			}
			
			if (m_ForceClose)
			{
				return;
			}
			
			SetUIEvent(true);
			// The player is deleted before the popup decision, so PlayerNum is read after the
			// removal.
			Singleton<CoopManager>.I.DeletePlayer(slotInfo);
			
			// Losing the host always ends the session. Leaving the room waits for the popup's OK.
			if (slotInfo.IsHost)
			{
				m_ForceClose = true;
				PopupBase<PopupDialog>.I.OpenOk(
					Util.Translate("QUEST_POPUP_DESC_DISCONNECT_HOST_USER"),
					(PopupDialog.ButtonType type) =>
					{
						Singleton<CoopManager>.I.LeaveRoom(Singleton<CoopManager>.I.IsRoomOwner(), (bool result) =>
						{
							m_OwnNextOk = false;
							m_View.Controller.CloseCoopAndGotoTop();
						});
					});
			}
			else
			{
				// Losing a guest ends the session only if at most one player is left. For example,
				// two players minus the lost one gives PlayerNum 1, so the OK button leaves the
				// room. With more players left, the popup only informs.
				m_ForceClose = Singleton<CoopManager>.I.PlayerNum <= 1;
				
				string popupText = string.Format(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_USER"), slotInfo.userInfo.nm);
				PopupBase<PopupDialog>.I.OpenOk(
					popupText,
					(PopupDialog.ButtonType type) =>
					{
						if (m_ForceClose)
						{
							Singleton<CoopManager>.I.LeaveRoom(Singleton<CoopManager>.I.IsRoomOwner(), (bool result) =>
							{
								m_OwnNextOk = false;
								m_View.Controller.CloseCoopAndGotoTop();
							});
						}
					});
			}
		}

		/// <summary>
		/// Works like Socket_Disconnected with the leave texts, except that m_OwnNextOk is not
		/// reset.
		/// </summary>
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
			
			SetUIEvent(true);
			Singleton<CoopManager>.I.DeletePlayer(slotInfo);
			
			if (slotInfo.IsHost)
			{
				m_ForceClose = true;
				PopupBase<PopupDialog>.I.OpenOk(
					Util.Translate("QUEST_POPUP_DESC_LEAVE_HOST_USER"),
					(PopupDialog.ButtonType type) =>
					{
						Singleton<CoopManager>.I.LeaveRoom(Singleton<CoopManager>.I.IsRoomOwner(), (bool result) =>
						{
							m_View.Controller.CloseCoopAndGotoTop();
						});
					});
			}
			else
			{
				m_ForceClose = Singleton<CoopManager>.I.PlayerNum <= 1;
				
				string popupText = string.Format(Util.Translate("QUEST_POPUP_DESC_LEAVE_USER"), slotInfo.userInfo.nm);
				PopupBase<PopupDialog>.I.OpenOk(
					popupText,
					(PopupDialog.ButtonType type) =>
					{
						if (m_ForceClose)
						{
							Singleton<CoopManager>.I.LeaveRoom(Singleton<CoopManager>.I.IsRoomOwner(), (bool result) =>
							{
								m_View.Controller.CloseCoopAndGotoTop();
							});
						}
					});
			}
		}

		protected void Socket_Joined(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
		{
			//ルームオーナー以外なら何もしない。
			if (!Singleton<Tallafen.Coop.CoopManager>.I.IsRoomOwner())
			{
				return;
			}

			SetUIEvent(true);
			
			// The payload of a ROOM_JOIN packet is expected to be a Coop_Model_Room_Join, which
			// carries the guest's slot and deck number.
			Coop_Model_Room_Join model = (Coop_Model_Room_Join)coopModel;
			Tallafen.Common.RoomModel.SlotInfo info = model.slotInfo;

			int playerNumber = Singleton<CoopManager>.I.RegistPlayer(info);
			//ok出してた場合（デッキ選択済み）は続きの処理をする
			if (-1 < playerNumber)
			{
				StartCoroutine(_OwnNextOk(model.deckNum));
			}
		}
		
		protected void Socket_GotoBattleScene(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel)
		{
			//ルームオーナーなら何もしない。
			if(Singleton<Tallafen.Coop.CoopManager>.I.IsRoomOwner())
			{
				return;
			}
			
			SetUIEvent(true);
			// The guest starts the battle with its own deck. On failure it leaves the room and
			// returns to the top.
			Singleton<CoopManager>.I.RoomStartBattle(m_Party.selectedDeckNum, (bool success, string json) => {
				if (!success)
				{
					m_ForceClose = true;
					m_View.Controller.UiController.NativeSceneManager.HideLoading();
					Singleton<CoopManager>.I.LeaveRoom(Singleton<CoopManager>.I.IsRoomOwner(), (bool result) =>
					{
						m_View.Controller.CloseCoopAndGotoTop();
					});
					return;
				}
				GotoBattleScene(json);
			});
		}
		
		/// <summary>
		/// In free mode the timer and the On button follow the flag, and the matching indicator
		/// stays off. Otherwise the timer and matching indicator follow the flag, and the buttons
		/// are inverted. A true flag restarts the full 30-second countdown.
		/// </summary>
		private void ChangeTimerState(bool flag)
		{
			if(Singleton<CoopManager>.I.IsPvpFree)
			{
				m_Time.SetActive(flag);
				m_Matching.SetActive(false);
				
				m_ButtonOn.SetActive(flag);
				m_ButtonOff.SetActive(!flag);
			}
			else
			{
				m_Time.SetActive(flag);
				m_Matching.SetActive(flag);
				m_ButtonOn.SetActive(!flag);
				m_ButtonOff.SetActive(flag);
			}
			
			if(flag)
			{
				m_WaitMatchingTime = WAIT_MATCHING_TIME;
				if(m_WaitMatchingCoroutine != null)
				{
					StopCoroutine(m_WaitMatchingCoroutine);
				}
				m_WaitMatchingCoroutine = StartCoroutine(_WaitMatchingTime());
			}
			else
			{
				if(m_WaitMatchingCoroutine != null)
				{
					// Stops the running countdown, if any.
					StopCoroutine(m_WaitMatchingCoroutine);
					m_WaitMatchingCoroutine = null;
				}
			}
		}
		
		private IEnumerator _OwnNextOk(int deckNum)
		{
			// Polls once per frame until the host has confirmed its own deck.
			while (!m_OwnNextOk)
			{
				yield return null;
			}
			
			m_isMatched = true;
			
			SetUIEvent(true);
			
			// Sends both deck numbers to PvPPrepare. On success, NotifyPrepareBattle sends the
			// guest the move-prepare-battle packet before the host enters the battle.
			JSONObject json = new JSONObject();
			json.AddField("hostDeckNo", m_Party.selectedDeckNum);
			json.AddField("guestDeckNo", deckNum);
			
			Singleton<CoopManager>.I.PvPPrepare(json.ToString(),
				m_Party.selectedDeckNum,
				(bool success, string j) =>
				{
					if (!success)
					{
						m_ForceClose = true;
						m_View.Controller.UiController.NativeSceneManager.HideLoading();
						Singleton<CoopManager>.I.LeaveRoom(Singleton<CoopManager>.I.IsRoomOwner(), (bool result) =>
						{
							m_View.Controller.CloseCoopAndGotoTop();
						});
						return;
					}
					Singleton<CoopManager>.I.NotifyPrepareBattle();
					GotoBattleScene(j);
				});
		}
		
		private IEnumerator _WaitMatchingTime()
		{
			while (m_WaitMatchingTime > 0)
			{
				m_WaitMatchingTime -= Time.deltaTime;
				
				// The displayed number is the floor of the remaining time. At 9.7 s the text shows
				// "9". When the time drops below 9 the text becomes "8", which differs from the
				// previous text, so the warning sound plays once per changed second. At 10.3 s the
				// text shows "10" and no sound plays because the time is not below 10.
				if (Mathf.Floor(m_WaitMatchingTime) <= 0)
				{
					m_Count.text = "0";
				}
				else
				{
					m_preCountText = m_Count.text; 
					m_Count.text = Mathf.Floor(m_WaitMatchingTime).ToString();
					if(m_Time.GetActive() && m_preCountText != m_Count.text && m_WaitMatchingTime < 10)
					{
						App.PlaySound("BATTLE_LIMIT_10SECOND", 1, false);
					}
				}
				
				yield return null;
			}
			App.PlaySound("OK", 1, false);
			
			// This branch is reached only if the countdown ran to zero without being stopped and
			// no match happened. In free mode the current deck is submitted automatically.
			// Otherwise the room is left and a timeout popup follows. m_ForceClose is set first so
			// that packet handlers ignore events meanwhile.
			if(!m_isMatched && gameObject != null)
			{
				m_ForceClose = true;
				ChangeTimerState(false);
				
				if(Singleton<CoopManager>.I.IsPvpFree)
				{
					OnTouch_NextButton();
				}
				else
				{
					Singleton<CoopManager>.I.LeaveRoom(Singleton<CoopManager>.I.IsRoomOwner(), (bool result) =>
					{
						PopupBase<PopupDialog>.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_MATCHING_TIMEOUT"),
						(PopupDialog.ButtonType type) =>
						{
							SetUIEvent(true);
							m_View.Controller.CloseCoopAndGotoTop();
						});
					});
				}
				
			
			}
		}
		
	}
}
