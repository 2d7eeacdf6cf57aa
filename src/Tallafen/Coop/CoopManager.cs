/*
 * Runs multiplayer rooms for coop and PvP play. HTTP requests create, search, join, refresh and
 * leave a lobby, store the returned UserLobby, and then open a relay connection through
 * ValnetixWebSocket using the lobby's wsHost and wsPorts. Incoming socket packets are deserialized
 * by whichever receive handler is registered (room or battle) and queued in PacketReceiver; Update
 * drains that queue each frame according to CurrentCoopScene and hands each packet to the handler
 * registered for its type through AddEvent. Sends return -1 when the socket is down, otherwise the
 * socket's sequence value, which the Notify helpers poll with IsCompleteSend. Most methods read
 * UserLobby, so a lobby must exist before they are called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Quest;
using System.Linq;

namespace Tallafen.Coop
{
	public class CoopManager : Singleton<CoopManager>
	{
		public const int MAX_CLIENT = 2;
		public const float CONNECT_TIMEOUT = 15.0f;

		/// <summary>
		/// Used both as the PlayerPrefs key that CheckInvite reads and as the "k" value that
		/// GetInviteUrl writes, so the two stay matched only while they share this constant.
		/// </summary>
		private const string INVITE_KEY_FOR_TOKEN = "lt";

		/// <summary>
		/// Maps a packet's destination id to the object that should receive it.
		/// ReceiveBattlePacketAction drops the packet when no handler is attached or the handler
		/// returns null. As with any multicast Func, only the last subscriber's return value is
		/// used.
		/// </summary>
		public event System.Func<int, CoopObjectAbstract> GetCoopObject;
        /// <summary>
        /// Forwards subscriptions straight to ValnetixWebSocket.ConnectErrorAction and keeps no
        /// copy here, so Clear and Close never detach these handlers.
        /// </summary>
        public event System.Action OnConnectErrorAction
        {
            add { Singleton<ValnetixWebSocket>.I.ConnectErrorAction += value; }
            remove { Singleton<ValnetixWebSocket>.I.ConnectErrorAction -= value; }
        }

        /// <summary>
        /// Selects which queue processor Update runs. NONE processes nothing, so packets stay
        /// queued until a scene is set.
        /// </summary>
        public enum COOP_SCENE
		{
			NONE,
			ROOM,
			BATTLE
		}

		/// <summary>
		/// Every request coroutine that has separate coop and pvp server paths uses this value to
		/// pick one.
		/// </summary>
		public enum MultiType
		{
			Coop,
			Pvp
		}

		public const string APP_HOST ="";
        public string battleData;

        [SerializeField]
        protected bool m_IsBackButton = true;

        /// <summary>
        /// Starts as NONE, so Update ignores the packet queue until SetCoopScene is called.
        /// </summary>
        private COOP_SCENE m_CoopScene = COOP_SCENE.NONE;

		public COOP_SCENE CurrentCoopScene { get { return m_CoopScene; } }

		public void SetCoopScene(COOP_SCENE sceneEnum)
		{
			m_CoopScene = sceneEnum;
		}

		/// <summary>
		/// The local player's id. It is used to find the player's own slot, to check room ownership
		/// and as the prefix of GenerateToken. Clear reloads it from the player model.
		/// </summary>
		[SerializeField] int	m_UserId;
		[SerializeField] bool	m_IsPvp;
		[SerializeField] bool	m_IsPvpFree;
		[SerializeField] bool	m_IsCoop;
		/// <summary>
		/// May be assigned in the inspector. The PacketReceiver property adds a component on first
		/// access if none is set, but RegisterPacketRecieveAction reads this field directly.
		/// </summary>
		[SerializeField] PacketReceiver		m_PacketReceiver;

		public MultiType multiType;

		public int CurrentUserId { get { return m_UserId; } }

		/// <summary>
		/// Both objects must survive scene loads: this one holds the room state and the socket's
		/// object holds the connection.
		/// </summary>
		public void DontDestroy()
		{
			DontDestroyOnLoad(this.gameObject);
			DontDestroyOnLoad(Singleton<ValnetixWebSocket>.I.gameObject);
		}

		/// <summary>
		/// Returns the manager to its idle state. It resets the scene, the lobby, decks, invite and
		/// refresh flags, detaches the room and battle receive handlers, erases queued packets and
		/// drops all packet-type handlers. m_UserId is updated only when the model callback runs,
		/// not necessarily before Clear returns.
		/// </summary>
		public void Clear()
		{
			m_CoopScene = COOP_SCENE.NONE;
			UserLobby = null;
			m_PlayerDeckTable.Clear();
			refreshCallback = null;
			bInvite = false;
			InviteToken = string.Empty;
			bUpdateRefreshRoomInfo = false;
			bRefreshRoomInfoOnce = false;
			bUpdatedClientInfo = false;

			// Both handlers are detached before the queue is erased, so no packet arriving through
			// them is queued after the erase.
			UnregisterRoomPacketRecieveAction();
			UnregisterBattlePacketRecieveAction();

			PacketReceiver.EraseAllPackets();

			m_RoomEventMap.Clear();

			ModelManager<MyModelManager, MyModel>.I.GetModel(json => {

				if (json.HasField("id"))
				{
					// Parses the field's text form with int.Parse, which throws if that text is
					// not a plain integer.
					m_UserId = int.Parse(json.GetField("id").ToString());
				}
			});
		}

		/// <summary>
		/// 1000 is the WebSocket normal-closure code. State is cleared right after the close
		/// request, without waiting for the socket to report that it is closed.
		/// </summary>
		public void Close()
		{
			Singleton<ValnetixWebSocket>.I.Close(1000, "Bye!");
			Clear();
		}

		/// <summary>
		/// Adds an anonymous handler that queues only packets addressed to id 1000 and then invokes
		/// the packet's rpc by name on this object. Being a lambda, it is not one of the named
		/// handlers that Clear detaches.
		/// </summary>
		public void RegisterPacketRecieveAction()
		{
			Singleton<ValnetixWebSocket>.I.ReceivePacketAction += (PACKET_TYPE type, int id, string s) =>
			{
				var model = JSONSerializer.Deserialize<Coop_Model_Base>(s, type.GetModelType());
				if (id == 1000)
				{
					m_PacketReceiver.Set(model);
					if (!string.IsNullOrEmpty(model.rpc))
					{
						// Unity's SendMessage calls the method named by model.rpc on this
						// GameObject's components.
						SendMessage(model.rpc);
					}
				}
			};
		}

		/// <summary>
		/// When this is false, the room send helpers return -1 and RefreshRoomInfo stops
		/// rescheduling itself.
		/// </summary>
		public bool IsMulti { get { return IsPvp || IsCoop; } }

		public bool IsPvp { get { return m_IsPvp; } set { m_IsPvp = value; } }
		public bool IsPvpFree { get { return m_IsPvpFree; } set { m_IsPvpFree = value; } }
        public bool IsBackButton { get { return m_IsBackButton; } set { m_IsBackButton = value; } }
		public bool IsCoop { get { return m_IsCoop; } set { m_IsCoop = value; } }
		/// <summary>
		/// Adds a PacketReceiver component the first time it is read with none assigned, so reads
		/// through this property are never null.
		/// </summary>
		public PacketReceiver PacketReceiver
		{
			get
			{
				if (m_PacketReceiver == null)
				{
					m_PacketReceiver = this.gameObject.AddComponent<PacketReceiver>();
				}
				return m_PacketReceiver;
			}
		}

		/// <summary>
		/// typeof(T) is the static type at the call site, so a model passed as a base-typed
		/// variable is sent as that base type.
		/// </summary>
		public int SendTo<T>(string accessId, T model, bool promise = true, System.Func<Coop_Model_ACK, bool> onReceiveAck = null) where T : Coop_Model_Base
		{
			return SendTo(accessId, model, typeof(T), promise, onReceiveAck);
		}

		/// <summary>
		/// Returns -1 without sending when the socket is not connected. Otherwise it returns
		/// whatever Send returns, which the Notify and stop-match paths poll with IsCompleteSend.
		/// </summary>
		public int SendTo(string accessId, Coop_Model_Base model, System.Type type, bool promise = true, System.Func<Coop_Model_ACK, bool> onReceiveAck = null)
		{
			if (!Singleton<ValnetixWebSocket>.I.IsConnected()) { return -1; }
			
			return Singleton<ValnetixWebSocket>.I.Send(model, type, accessId, promise, onReceiveAck);
		}

		public int SendToHost<T>(T model, bool promise = true, System.Func<Coop_Model_ACK, bool> onReceiveAck = null) where T : Coop_Model_Base
		{
			return SendToHost(model, typeof(T), promise, onReceiveAck);
		}

		/// <summary>
		/// Looks up the host's token from the slot of UserLobby.hostUserId. The host must be in an
		/// active slot, since a null slot throws when .userInfo is read.
		/// </summary>
		public int SendToHost(Coop_Model_Base model, System.Type type, bool promise = true, System.Func<Coop_Model_ACK, bool> onReceiveAck = null)
		{
			var accessId = GetHostSlotInfo().userInfo.token;

			return SendTo(accessId, model, type, promise, onReceiveAck);
		}

		public int SendBroadcast<T>(T model, bool promise = true, System.Func<Coop_Model_ACK, bool> onReceiveAck = null) where T : Coop_Model_Base
		{
			return SendBroadcast(model, typeof(T), promise, onReceiveAck);
		}

		/// <summary>
		/// Same connection check as SendTo, but the packet is addressed with "@" instead of a user
		/// token.
		/// </summary>
		public int SendBroadcast(Coop_Model_Base model, System.Type type, bool promise = true, System.Func<Coop_Model_ACK, bool> onReceiveAck = null)
		{
			if (!Singleton<ValnetixWebSocket>.I.IsConnected()) { return -1; }

			return Singleton<ValnetixWebSocket>.I.Send(model, type, "@", promise, onReceiveAck);
		}

		/// <summary>
		/// Unity calls this every frame. Room and battle queues are processed by different rules,
		/// chosen from the current scene.
		/// </summary>
		private void Update()
		{
			switch (CurrentCoopScene)
			{
				case COOP_SCENE.ROOM:
					ProcessQueuePackets_Room();
					break;
				case COOP_SCENE.BATTLE:
					ProcessQueuePackets_InGame();
					break;
			}
		}

		/// <summary>
		/// Starts the AjaxRequest and finishes at once with yield break, so yielding on this
		/// coroutine does not wait for the response. Callers wait by polling a flag that the
		/// callbacks set. The response bytes are decoded as UTF-8, and the error detail is
		/// discarded.
		/// </summary>
		private IEnumerator HttpRequestCoroutine(string path, Hashtable data, System.Action<string> onComplete, System.Action onError)
		{

			HTTP.AjaxRequest(path, data, (www, bytes) =>
			{
				var response = System.Text.Encoding.UTF8.GetString(bytes);
				onComplete(response);
			},
			requestError =>
			{
				onError();
			});

			yield break;
		}

		/// <summary>
		/// Connects to the relay, trying each port in order. Each port gets up to HeartbeatTimeout
		/// seconds, stopping early on ERROR status, and the loop stops at the first port that
		/// connects. For example, with ports [8001, 8002] and 8001 failing, it waits on 8001 until
		/// timeout or error and then tries 8002. If none connects, the coroutine simply ends
		/// without any signal.
		/// </summary>
		private IEnumerator RequestCoroutineConnect(string path, List<int> ports, string fromId, string token, int ackPrefix)
		{
			// NOTE: if its already connected, close it for proper flow.
			yield return StartCoroutine(RequestCoroutineClose());

			// NOTE: check is empty ports
			if (ports == null)
			{
				// A null port list is treated like an empty one.
				ports = new List<int>();
			}

			if (ports.Count == 0)
			{
				// With no ports given, the port embedded in path is used. new Uri throws if path
				// is not an absolute URI.
				var serverUri = new System.Uri(path);
				ports.Add(serverUri.Port);
			}

			foreach (var p in ports)
			{
				// The timeout is reset for every port, so the worst-case total wait is
				// HeartbeatTimeout times the number of ports.
				var timeoutTimer = Singleton<ValnetixWebSocket>.I.HeartbeatTimeout;
				var connectPath = GetRelayServerPath(path, (int)p);

				Singleton<ValnetixWebSocket>.I.Connect(connectPath, fromId, token, ackPrefix);
				// Exits when connected, when the timer runs out, or as soon as the socket reports
				// ERROR.
				while (Singleton<ValnetixWebSocket>.I.IsConnected() == false && 0 < timeoutTimer && Singleton<ValnetixWebSocket>.I.CurrentConnectionStatus != ValnetixWebSocket.CONNECTION_STATUS.ERROR)
				{
					timeoutTimer -= Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}

				if (Singleton<ValnetixWebSocket>.I.IsConnected() == true)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Only the port is replaced; the scheme, host and path of the relay address are kept.
		/// </summary>
		private string GetRelayServerPath(string path, int port)
		{
			var builder = new System.UriBuilder(path);
			builder.Port = port;
			return builder.Uri.ToString();
		}

		/// <summary>
		/// Waits frame by frame until the socket reports disconnected, with no timeout of its own.
		/// Does nothing when it is already disconnected.
		/// </summary>
		private IEnumerator RequestCoroutineClose(ushort code = 1000, string message = "Bye!")
		{
			if (Singleton<ValnetixWebSocket>.I.IsConnected())
			{
				Singleton<ValnetixWebSocket>.I.Close(code, message);
				while (Singleton<ValnetixWebSocket>.I.IsConnected())
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

		/// <summary>
		/// Adding the same method twice would deliver each packet twice, so register once per
		/// battle and pair this with the Unregister call or Clear.
		/// </summary>
		public void RegisterBattlePacketRecieveAction()
		{
			Singleton<ValnetixWebSocket>.I.ReceivePacketAction += ReceiveBattlePacketAction;
		}

		public void UnregisterBattlePacketRecieveAction()
		{
			Singleton<ValnetixWebSocket>.I.ReceivePacketAction -= ReceiveBattlePacketAction;
		}

		/// <summary>
		/// Routes battle packets three ways. DISCONNECT goes straight to its registered handler,
		/// bypassing the queue, with the slot found from the disconnected token. Id 1000 is queued
		/// for Update. Any other id goes to the CoopObject resolved by GetCoopObject, whose own
		/// PacketReceiver gets the packet and whose GameObject receives the rpc.
		/// </summary>
		private void ReceiveBattlePacketAction(PACKET_TYPE type, int id, string s)
		{
			var model = JSONSerializer.Deserialize<Coop_Model_Base>(s, type.GetModelType());

			if (type == PACKET_TYPE.DISCONNECT)
			{
				// The slot can be null if the disconnected token is no longer in an active slot;
				// the handler is still called with it.
				var slotInfo = GetSlotInfoFromToken(((Coop_Model_Disconnect)model).token);
				if (m_RoomEventMap.ContainsKey(model.packet_type))
				{
					var action = m_RoomEventMap[model.packet_type];
					if (action != null)
					{
						action(slotInfo, model);
					}
				}
			}
			else if (id == 1000)
			{
				PacketReceiver.Set(model);
			}
			else
			{
				// notify to packet for CoopObject.
				if (this.GetCoopObject == null) { return; }
				var coopObject = this.GetCoopObject(id);

				if (coopObject == null) { return; }
				coopObject.PacketReceiver.Set(model);

				if (!string.IsNullOrEmpty(model.rpc))
				{
					coopObject.gameObject.SendMessage(model.rpc);
				}
			}
		}

		/// <summary>
		/// In battle, only packets whose sender token matches an active slot are executed and,
		/// through ExecutePacket, marked for deletion. Packets from unknown senders are logged as
		/// errors unless they are ACK or DISCONNECT, and this method does not mark them.
		/// </summary>
		private void ProcessQueuePackets_InGame()
		{
            foreach (var packet in Singleton<CoopManager>.I.PacketReceiver.packets)
			{
				var token = packet.from_user_token;

				var slotInfo = GetSlotInfoFromToken(token);

				if(slotInfo == null)
				{
					if (packet.packet_type != PACKET_TYPE.ACK && packet.packet_type != PACKET_TYPE.DISCONNECT)
					{
						Debug.LogError("Not Found Relay User : " + token);
					}
				}
				else
				{
					// ExecutePacket marks the packet through AddDeleteQueue rather than removing
					// it during this loop.
					ExecutePacket(packet);
				}
			}
		}

		/// <summary>
		/// Uses the single BattleModel path, not the coop or pvp paths chosen by multiType.
		/// </summary>
		public void StartBattle(System.Action<bool, string> onComplete)
		{
			StartCoroutine(RequestCoroutineStartBattle(onComplete));
		}

		/// <summary>
		/// Posts the lobby's hostUserId and token. On success the response passes through
		/// BundleInfoUtil.AddFieldData, and completion is flagged only when that callback fires.
		/// onComplete then gets (true, json) or (false, null).
		/// </summary>
		IEnumerator RequestCoroutineStartBattle(System.Action<bool, string> onComplete)
		{
			Hashtable data = new Hashtable();
			data.Add("hostUserId", UserLobby.hostUserId);
			data.Add("token", UserLobby.token);
            string battleJsonString = null;

			bool? isRequestComplete = null;

			yield return StartCoroutine(
				HttpRequestCoroutine(
					BattleModel.RequestStartBattle.path,
					data,
					(text) =>
					{
                        BundleInfoUtil.AddFieldData(text, (fixedJsonString) => {
                            battleJsonString = fixedJsonString;
                            isRequestComplete = true;
                        });
					},
					() =>
					{
						isRequestComplete = false;
					}));

			// Polls each frame until one of the callbacks sets the flag. If AddFieldData never
			// calls back, this loop keeps waiting.
			while (isRequestComplete == null)
			{
				yield return new WaitForEndOfFrame();
			}

			if (onComplete != null)
			{
				onComplete((bool)isRequestComplete, battleJsonString);
			}
		}

		/// <summary>
		/// Reports false at once when there is no lobby, without contacting the server.
		/// </summary>
		public void LeavGameByPause(bool isForce = false, System.Action<bool> onComplete = null)
		{
			if (UserLobby != null)
			{
				StartCoroutine(_LeaveGameByPause(isForce, onComplete));
			}
			else if (onComplete != null)
			{
				onComplete(false);
			}
		}

		/// <summary>
		/// Posts to the leave path, adding "force" only when isForce is true. Unlike _LeaveRoom, it
		/// neither notifies peers nor closes the socket, and UserLobby is kept.
		/// </summary>
		private IEnumerator _LeaveGameByPause(bool isForce, System.Action<bool> onComplete)
		{
			Hashtable postData = new Hashtable();
            postData.Add("lobbyId", UserLobby.lobbyId);
			postData.Add("hostUserId", UserLobby.hostUserId);
			postData.Add("token", UserLobby.token);
            if (isForce){ postData.Add("force", isForce); }


			bool? isResult = null;
			string path = multiType == MultiType.Coop ? RoomModel.RequestLeave.coopPath : RoomModel.RequestLeave.pvpPath;
			this.Request(path, postData,
						 (result, roomModel) =>
			{
				isResult = result;
			});

			while (isResult == null)
			{
				yield return null;
			}

			if (onComplete != null)
			{
				onComplete((bool)isResult);
			}
		}

		/// <summary>
		/// Replaced as a whole by each successful create, join or refresh. It is null before
		/// joining, after Clear and after _LeaveBattle.
		/// </summary>
		public Tallafen.Common.RoomModel.UserLobby UserLobby { get; private set; }
		/// <summary>
		/// Without a lobby this returns a new empty list each time, so RegistPlayer and
		/// DeletePlayer find index -1 and change nothing.
		/// </summary>
		public List<Tallafen.Common.RoomModel.SlotInfo> SlotInfos { get { return UserLobby != null ? UserLobby.slotInfos : new List<Tallafen.Common.RoomModel.SlotInfo>(); } }
		/// <summary>
		/// Counts slots that are non-null and have userInfo; it is recomputed on every read.
		/// </summary>
		public int PlayerNum 
		{ 
			get 
			{
				return GetActiveSlotInfos().Count();
			} 
		}

		/// <summary>
		/// Decks are keyed by userInfo.id, so a player's deck survives slot moves and is dropped
		/// only by DeletePlayerDeck or Clear.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, Tallafen.Quest.CoopDeck> m_PlayerDeckTable
			= new Dictionary<int, Quest.CoopDeck>();

		public bool bUpdatedClientInfo { get; private set; }

		/// <summary>
		/// Seconds to wait between room-info polls. StartRefreshRoomInfo replaces it only with
		/// positive values, so an earlier span carries over when span is 0.
		/// </summary>
		private float refreshRoomInfoSpan = 3.0f;
		public string InviteToken { get; private set; }

		public System.Action CallBack
		{
			set { m_CallBack = value; }
		}

		/// <summary>
		/// First replaces the slot that already holds the same user id; otherwise it fills the
		/// first slot that is null or has no userInfo. It returns the slot index, or -1 when full.
		/// Example: slots [A, empty, B]; registering a new B gives index 2, and registering C gives
		/// index 1.
		/// </summary>
		public int RegistPlayer(Tallafen.Common.RoomModel.SlotInfo slotInfo)
		{
			var index = -1;
			index = SlotInfos.FindIndex(x => x != null && x.userInfo != null && x.userInfo.id == slotInfo.userInfo.id);

			if (-1 < index)
			{
				SlotInfos[index] = slotInfo;

				return index;
			}

			index = SlotInfos.FindIndex(x => x == null || x.userInfo == null);

			if (-1 < index)
			{
				SlotInfos[index] = slotInfo;
			}

			return index;
		}

		/// <summary>
		/// Overwrites the slot with SlotInfo.Empty instead of removing it, so other players keep
		/// their indexes. The deck is deleted even when no slot matched. Returns early for null
		/// input.
		/// </summary>
		public void DeletePlayer(Tallafen.Common.RoomModel.SlotInfo slotInfo)
		{
			if (slotInfo == null || slotInfo.userInfo == null) { return; }

			var index = -1;
			index = SlotInfos.FindIndex(x => x != null && x.userInfo != null && x.userInfo.id == slotInfo.userInfo.id);

			if (-1 < index)
			{
				SlotInfos[index] = Tallafen.Common.RoomModel.SlotInfo.Empty;
			}

			DeletePlayerDeck(slotInfo);
		}

		/// <summary>
		/// Returns null when no deck is registered for this user id; slotInfo.userInfo must be
		/// non-null.
		/// </summary>
		public Tallafen.Quest.CoopDeck GetUserDeck(Tallafen.Common.RoomModel.SlotInfo slotInfo)
		{
			Tallafen.Quest.CoopDeck coopDeck = null;

			m_PlayerDeckTable.TryGetValue(slotInfo.userInfo.id, out coopDeck);

			return coopDeck;
		}

		/// <summary>
		/// Overwrites any deck already stored for the same user id.
		/// </summary>
		public void RegistPlayerDeck(Tallafen.Common.RoomModel.SlotInfo slotInfo, Tallafen.Quest.CoopDeck deck)
		{
			m_PlayerDeckTable[slotInfo.userInfo.id] = deck;
		}

		public void DeletePlayerDeck(Tallafen.Common.RoomModel.SlotInfo slotInfo)
		{
			var userId = slotInfo.userInfo.id;

			if (m_PlayerDeckTable.ContainsKey(userId))
			{
				m_PlayerDeckTable.Remove(userId);
			}
		}

		/// <summary>
		/// Requires a non-null UserLobby. Returns null when the host is not in an active slot.
		/// </summary>
		public Tallafen.Common.RoomModel.SlotInfo GetHostSlotInfo()
		{
			var hostUserId = UserLobby.hostUserId;

			return GetSlotInfoFromUserId(hostUserId);
		}

		public Tallafen.Common.RoomModel.SlotInfo GetMySlotInfo()
		{
			return GetSlotInfoFromUserId(m_UserId);
		}

        /// <summary>
        /// Returns an empty string when the player's own slot is missing; the room send helpers
        /// treat that as not connected.
        /// </summary>
        public string GetMyToken()
        {
			var mySlotInfo = GetMySlotInfo();
			if (mySlotInfo != null)
			{
				return mySlotInfo.userInfo.token;
			}
			else
			{
				return string.Empty;
			}
        }

		/// <summary>
		/// Returns the first active slot with this id, or null.
		/// </summary>
		public Tallafen.Common.RoomModel.SlotInfo GetSlotInfoFromUserId(int userId)
		{
			return GetActiveSlotInfos().Where(x => x.userInfo.id == userId).FirstOrDefault();
		}

		public Tallafen.Common.RoomModel.SlotInfo GetSlotInfoFromToken(string token)
		{
			return GetActiveSlotInfos().Where(x => x.userInfo.token == token).FirstOrDefault();
		}

		/// <summary>
		/// Lazy query, re-evaluated against the current SlotInfos each time it is enumerated.
		/// </summary>
		public IEnumerable<Tallafen.Common.RoomModel.SlotInfo> GetActiveSlotInfos()
		{
			return SlotInfos.Where((x) => x != null && x.userInfo != null);
		}

		public IEnumerable<Tallafen.Common.RoomModel.SlotInfo> GetActiveSlotInfosWithoutMySlot()
		{
			return GetActiveSlotInfos().Where(x => x.userInfo.id != m_UserId);
		}

		/// <summary>
		/// When the player's own slot is missing, IndexOf(null) returns the index of the first null
		/// entry, or -1 if there is none. This value is passed to Connect as ackPrefix.
		/// </summary>
		public int GetMySlotInfoIndex()
		{
			return SlotInfos.IndexOf(GetMySlotInfo());
		}

		/// <summary>
		/// Each of these entry points stores multiType before starting its coroutine, because the
		/// coroutine reads it to choose the coop or pvp path.
		/// </summary>
		public void CreateRoom(MultiType multiType, int stageId, int level, int playerNum, System.Action<bool> onComplete)
		{
			this.multiType = multiType;
			StartCoroutine(RequestCoroutineCreateRoom(stageId, level, playerNum, onComplete));
		}

		public void SearchRoom(MultiType multiType, int stageId, int level, int playerNum, System.Action<bool, RoomListModel.Param> onComplete)
		{
			this.multiType = multiType;
			StartCoroutine(RequestCoroutineSearchRoom(stageId, level, playerNum, onComplete));
		}

		public void UpdateRoom(MultiType multiType, int slotIndex, int friend, int near, System.Action<bool> onComplete)
		{
			this.multiType = multiType;
			StartCoroutine(RequestCoroutineUpdateRoomInfo(slotIndex, friend, near, onComplete));
		}

		public void JoinRoom(MultiType multiType, Tallafen.Common.RoomModel.UserLobby roomData, System.Action<bool> onComplete)
		{
			this.multiType = multiType;
			StartCoroutine(RequestCoroutineJoinRoom(roomData, onComplete));
		}

		public void SearchStageList(MultiType multiType, System.Action<bool, CoopStageListModel> onComplete)
		{
			this.multiType = multiType;
			StartCoroutine(RequestCoroutineSearchStageList(onComplete));
		}

		/// <summary>
		/// False when there is no lobby.
		/// </summary>
		public bool IsRoomOwner()
		{
			return UserLobby != null ? UserLobby.hostUserId == m_UserId : false;
		}

		public int SendRoomPacketTo<T>(string accessId, T model) where T : Tallafen.Coop.Coop_Model_Base
		{
			return this.SendRoomPacketTo(accessId, model, true);
		}

		/// <summary>
		/// If the socket, the lobby or the player's own token is missing, it starts LeaveRoom,
		/// stops refreshing and returns -1. Otherwise it sets destination id 1000, which the
		/// receive handlers route to this manager's queue instead of to a CoopObject.
		/// </summary>
		public int SendRoomPacketTo<T>(string accessId, T model, bool promise) where T : Tallafen.Coop.Coop_Model_Base
		{
			if (!IsMulti) { return -1; }
			
			var conn = Singleton<ValnetixWebSocket>.I.IsConnected();
			conn = conn && UserLobby != null;
			conn = conn && !string.IsNullOrEmpty(GetMyToken());
			if (!conn)
			{
				LeaveRoom();
				StopRefreshRoomInfo();
				return -1;
			}

			model.dest_object_id = 1000;

			return this.SendTo(accessId, model, promise);
		}

		public int SendRoomPacketBroadcast<T>(T model) where T : Tallafen.Coop.Coop_Model_Base
		{
			return this.SendRoomPacketBroadcast(model, true, false);
		}

		public int SendRoomPacketBroadcast<T>(T model, bool promise) where T : Tallafen.Coop.Coop_Model_Base
		{
			return this.SendRoomPacketBroadcast(model, promise, false);
		}

		/// <summary>
		/// When the connection check fails, this only stops refreshing and does not leave the room.
		/// With loopback, a copy is delivered synchronously to the local ReceivePacketAction before
		/// the broadcast, with both tokens set to the player's own, so local handlers see the
		/// packet as peers do. The same model instance, carrying those fields, is then broadcast.
		/// </summary>
		public int SendRoomPacketBroadcast<T>(T model, bool promise, bool loopback) where T : Tallafen.Coop.Coop_Model_Base
		{
			if (!IsMulti) { return -1; }

			var myToken = GetMyToken();
			var conn = Singleton<ValnetixWebSocket>.I.IsConnected() && UserLobby != null && !string.IsNullOrEmpty(myToken);
			if (!conn)
			{
                StopRefreshRoomInfo();
				return -1;
			}

			model.dest_object_id = 1000;

			if (loopback)
			{
				model.from_user_token = myToken;
				model.to_user_token = myToken;
				model.p = false;

				Singleton<ValnetixWebSocket>.I.ReceivePacketAction(model.packet_type, model.dest_object_id, model.Serialize(typeof(T)));
			}

			return this.SendBroadcast(model, promise);
		}

		/// <summary>
		/// Builds a relative query with the invite key and the host's user id; returns an empty
		/// string without a lobby.
		/// </summary>
		public string GetInviteUrl()
		{
			if (UserLobby == null)
			{
				return string.Empty;
			}

			return "/r?k=" + INVITE_KEY_FOR_TOKEN + "&v=" + UserLobby.hostUserId;
		}

		public bool IsInvite()
		{
			return bInvite;
		}

		public void ClearInvite()
		{
			bInvite = false;
		}

		/// <summary>
		/// Unity calls this on focus changes. Invites are checked only when the app regains focus.
		/// </summary>
		private void OnApplicationFocus(bool focusStatus)
		{
			if (!focusStatus)
			{
				return;
			}
			CheckInvite();
		}

		/// <summary>
		/// Reads the pending invite token from PlayerPrefs and deletes it, so each stored token is
		/// consumed once. A token equal to the current InviteToken is ignored. Otherwise it is
		/// stored and bInvite stays raised until ClearInvite or Clear. Clear empties InviteToken,
		/// so the same token is accepted again after a Clear.
		/// </summary>
		private void CheckInvite()
		{
			var inviteToken = PlayerPrefs.GetString(INVITE_KEY_FOR_TOKEN);
			if (string.IsNullOrEmpty(inviteToken))
			{
				return;
			}

			PlayerPrefs.DeleteKey(INVITE_KEY_FOR_TOKEN);
			PlayerPrefs.Save();

			// 前回の処理が終わっていなかった場合はスルー
			if (InviteToken == inviteToken)
			{
				return;
			}
			InviteToken = inviteToken;

			bInvite = true;
		}

		/// <summary>
		/// Concatenates the user id with the GUID's 32 hex digits, dashes removed. For user 42 the
		/// result is "42" followed by 32 hex characters.
		/// </summary>
		public string GenerateToken()
		{
			System.Guid g;
			g = System.Guid.NewGuid();
			return m_UserId + g.ToString().Replace("-", string.Empty);
		}

		/// <summary>
		/// Polls room info: on success it replaces UserLobby and reports None to refreshCallback,
		/// and on transport failure it reports UnknownError. Because HttpRequestCoroutine returns
		/// at once, the span is counted from sending the request, not from receiving the reply. The
		/// loop reschedules itself only while IsMulti and bUpdateRefreshRoomInfo are both true, and
		/// that check is what ends it after StopRefreshRoomInfo.
		/// </summary>
		IEnumerator RefreshRoomInfo()
		{
			Hashtable data = new Hashtable();
			data.Add("hostUserId", UserLobby.hostUserId);
			data.Add("token", UserLobby.token);

			var path = multiType == MultiType.Coop ? RoomModel.RequestRoomInfo.coopPath : RoomModel.RequestRoomInfo.pvpPath;
			yield return StartCoroutine(
				HttpRequestCoroutine(
					path,
					data,
					(text) =>
					{
						var newInfo = JSONSerializer.Deserialize<RoomModel>(text);

                        UserLobby = newInfo.result.userLobby;

						if (this.refreshCallback != null)
						{
							this.refreshCallback(NetworkError.None);
						}
					},
					() =>
					{
						if (this.refreshCallback != null)
						{
							this.refreshCallback(NetworkError.UnknownError);
						}
					}));

			yield return new WaitForSeconds(refreshRoomInfoSpan);

			if (IsMulti)
			{
				if (bUpdateRefreshRoomInfo)
				{
					StartCoroutine(RefreshRoomInfo());
				}
			}
		}

		/// <summary>
		/// A single refresh request that reports through refreshCallback in the same way as the
		/// polling loop.
		/// </summary>
		IEnumerator RefreshRoomInfoOnce(System.Action<NetworkError> onComplete = null)
		{
			Hashtable data = new Hashtable();
			data.Add("hostUserId", UserLobby.hostUserId);
			data.Add("token", UserLobby.token);

			var path = multiType == MultiType.Coop ? RoomModel.RequestRoomInfo.coopPath : RoomModel.RequestRoomInfo.pvpPath;
			yield return StartCoroutine(
				HttpRequestCoroutine(
					path,
					data,
					(text) =>
					{
						var newInfo = JSONSerializer.Deserialize<RoomModel>(text);

						UserLobby = newInfo.result.userLobby;

						if (this.refreshCallback != null)
						{
							this.refreshCallback(NetworkError.None);
						}
					},
					() =>
					{
						if (this.refreshCallback != null)
						{
							this.refreshCallback(NetworkError.UnknownError);
						}
					}));
		}

		/// <summary>
		/// Posts the room parameters with a fresh token. On success it stores the lobby and
		/// connects to the relay before reporting. onComplete reflects only the HTTP result, not
		/// whether the socket connected.
		/// </summary>
		IEnumerator RequestCoroutineCreateRoom(int stageId, int level, int playerNum, System.Action<bool> onComplete)
		{
			Hashtable data = new Hashtable();
			data.Add("stageId", stageId);
			data.Add("level", level);
			data.Add("playerNum", playerNum);
			data.Add("token", GenerateToken());

			RoomModel resultData = null;
			bool? isRequestComplete = null;

			var path = multiType == MultiType.Coop ? RoomModel.RequestCreate.coopPath : RoomModel.RequestCreate.pvpPath;
			yield return StartCoroutine(
				HttpRequestCoroutine(
					path,
					data,
					(text) =>
					{
						var result = JSONSerializer.Deserialize<RoomModel>(text);
						resultData = result;

						UserLobby = resultData.result.userLobby;

						isRequestComplete = true;
					},
					() =>
					{
						isRequestComplete = false;
					}));

			while(isRequestComplete == null)
			{
				yield return new WaitForEndOfFrame();
			}

			if (isRequestComplete == true)
			{
				// Connects only on success. The token and slot index come from the new lobby, so
				// the player's own slot must be in it.
				yield return StartCoroutine(this.RequestCoroutineConnect(UserLobby.wsHost, UserLobby.wsPorts, UserLobby.lobbyId, GetMyToken(), GetMySlotInfoIndex()));
			}

			if (onComplete != null)
			{
				onComplete((bool)isRequestComplete);
			}
		}

		public void RoomStartBattle(int selectDeckNumber, System.Action<bool, string> onComplete)
		{
			StartCoroutine(RequestCoroutineRoomStartBattle(selectDeckNumber, onComplete));
		}
		/// <summary>
		/// Same flow as RequestCoroutineStartBattle, but it sends selectDeckNumber and picks the
		/// coop or pvp path from multiType.
		/// </summary>
		IEnumerator RequestCoroutineRoomStartBattle(int selectDeckNumber, System.Action<bool, string> onComplete)
		{
			Hashtable data = new Hashtable();
			data.Add("hostUserId", UserLobby.hostUserId);
			data.Add("token", UserLobby.token);
			data.Add("selectDeckNumber", selectDeckNumber);

            string battleJsonString = null;

			bool? isRequestComplete = null;
			var path = multiType == MultiType.Coop ? RoomModel.RequestStartBattle.coopPath : RoomModel.RequestStartBattle.pvpPath;

			yield return StartCoroutine(
				HttpRequestCoroutine(
					path,
					data,
					(text) =>
					{
						BundleInfoUtil.AddFieldData(text, (fixedJsonString) => {
                            battleJsonString = fixedJsonString;
							isRequestComplete = true;
						});
					},
					() =>
					{
						isRequestComplete = false;
					}));

			while (isRequestComplete == null)
			{
				yield return new WaitForEndOfFrame();
			}

			if (onComplete != null)
			{
				onComplete((bool)isRequestComplete, battleJsonString);
			}
		}


		/// <summary>
		/// Always switches to Pvp first. A response that carries "errorMessage" is passed to
		/// onError and counts as failure, leaving UserLobby untouched. Otherwise it stores the
		/// lobby and connects to the relay before reporting.
		/// </summary>
		IEnumerator RequestCoroutineSearchOrCreate(int maxPlayerNum, int selectDeckNumber, System.Action<bool> onComplete, System.Action<string> onError = null)
		{
			Hashtable data = new Hashtable();
			data.Add("playerNum", maxPlayerNum);
			data.Add("selectDeckNumber", selectDeckNumber);
			data.Add("token", GenerateToken());
			RoomModel resultData = null;
			bool? isRequestComplete = null;

			this.multiType = MultiType.Pvp;
			var path = (int)this.multiType == (int)MultiType.Coop ? RoomModel.RequestSearchOrCreate.coopPath : RoomModel.RequestSearchOrCreate.pvpPath;
			yield return StartCoroutine(
				HttpRequestCoroutine(
					path,
					data,
					(text) =>
					{
						var node = new JSONInStream(text);
						var p = new JSONObject(text);

						if (p.HasField("errorMessage"))
						{
							//エラー時の処理
							if (onError != null)
							{
								onError(p.GetField("errorMessage").str);
							}
							isRequestComplete = false;
							return;
						}

						var result = JSONSerializer.Deserialize<RoomModel>(text);
						resultData = result;
						UserLobby = resultData.result.userLobby;
						isRequestComplete = true;
					},
					() =>
					{
						isRequestComplete = false;
					}));


			while (isRequestComplete == null)
			{
				yield return new WaitForEndOfFrame();
			}

			if (isRequestComplete == true)
			{
				yield return StartCoroutine(this.RequestCoroutineConnect(UserLobby.wsHost, UserLobby.wsPorts, UserLobby.lobbyId, GetMyToken(), GetMySlotInfoIndex()));
			}

			if (onComplete != null)
			{
				onComplete((bool)isRequestComplete);
			}
		}

		public void PvPPrepare(string dataJsonStr, int selectDeckNumber, System.Action<bool, string> onComplete)
		{
			StartCoroutine(RequestCoroutinePvPPrepare(dataJsonStr, selectDeckNumber, onComplete));
		}

		/// <summary>
		/// Always uses the pvp prepare path. On failure battleJsonStr stays an empty string, where
		/// the StartBattle coroutines pass null.
		/// </summary>
		IEnumerator RequestCoroutinePvPPrepare(string dataJsonStr, int selectDeckNumber, System.Action<bool, string> onComplete)
		{
			bool? isRequestComplete = null;
            string battleJsonStr = string.Empty;
			Hashtable data = new Hashtable();
            data.Add("hostUserId", UserLobby.hostUserId);
            data.Add("selectDeckNumber", selectDeckNumber);
            data.Add("token", UserLobby.token);
            data.Add("data", dataJsonStr);

			yield return StartCoroutine(
				HttpRequestCoroutine(
					RoomModel.RequestPrepareBattle.pvpPath,
					data,
					(text) =>
					{
                        BundleInfoUtil.AddFieldData(text, (fixedJsonString) => {
                            battleJsonStr = fixedJsonString;
                            isRequestComplete = true;
                        });
					},
					() =>
					{
						isRequestComplete = false;
					}));

			while (isRequestComplete == null)
			{
				yield return new WaitForEndOfFrame();
			}

			if (onComplete != null)
			{
				onComplete((bool)isRequestComplete, battleJsonStr);
			}
		}

		/// <summary>
		/// Reports straight from the HTTP callbacks without polling. Lobbies with a null token are
		/// removed before the list is handed over.
		/// </summary>
		IEnumerator RequestCoroutineSearchRoom(int stageId, int level, int playerNum, System.Action<bool, RoomListModel.Param> onComplete)
		{
			Hashtable data = new Hashtable();
			data.Add("stageId", stageId);
			data.Add("level", level);
			data.Add("playerNum", playerNum);

			var path = multiType == MultiType.Coop ? RoomListModel.RequestSearch.coopPath : RoomListModel.RequestSearch.pvpPath;
			yield return StartCoroutine(
				HttpRequestCoroutine(
					path,
					data,
					(text) =>
					{
						var newInfo = JSONSerializer.Deserialize<RoomListModel>(text);
						newInfo.result.lobbies.RemoveAll(l => l.token == null);
						if (onComplete != null)
						{
							onComplete(true, newInfo.result);
						}
					},
					() =>
					{
						if (onComplete != null)
						{
							onComplete(false, null);
						}
					}));
		}

		/// <summary>
		/// slotStatus is always sent as Stay. The response body is ignored, so success only means
		/// the HTTP request succeeded.
		/// </summary>
		IEnumerator RequestCoroutineUpdateRoomInfo(int slotIndex, int friend, int near, System.Action<bool> onComplete)
		{
			Hashtable data = new Hashtable();
			data.Add("hostUserId", UserLobby.hostUserId);
			data.Add("slotIndex", slotIndex);
			data.Add("near", near);
			data.Add("friend", friend);
			data.Add("token", UserLobby.token);
			data.Add("slotStatus", (int)SlotStatus.Stay);

			var path = multiType == MultiType.Coop ? RoomModel.RequestUpdate.coopPath : RoomModel.RequestUpdate.pvpPath;
			yield return StartCoroutine(
				HttpRequestCoroutine(
					path,
					data,
					text =>
					{
						if (onComplete != null)
						{
							onComplete(true);
						}
					},
					() =>
					{
						if (onComplete != null)
						{
							onComplete(false);
						}
					}));
		}

		/// <summary>
		/// Joins with the chosen lobby's hostUserId and token, stores the returned lobby, then
		/// connects to the relay before reporting.
		/// </summary>
		IEnumerator RequestCoroutineJoinRoom(Tallafen.Common.RoomModel.UserLobby roomData, System.Action<bool> onComplete)
		{
			Hashtable data = new Hashtable();
			data.Add("hostUserId", roomData.hostUserId);
			data.Add("token", roomData.token);

			RoomModel resultData = null;
			bool? isRequestComplete = null;

			var path = multiType == MultiType.Coop ? RoomModel.RequestJoin.coopPath : RoomModel.RequestJoin.pvpPath;
			yield return StartCoroutine(
				HttpRequestCoroutine(
					path,
					data,
					(text) =>
					{
						resultData = JSONSerializer.Deserialize<RoomModel>(text);
						UserLobby = resultData.result.userLobby;
						isRequestComplete = true;
					},
					() =>
					{
						isRequestComplete = false;
					}));

			while (isRequestComplete == null)
			{
				yield return new WaitForEndOfFrame();
			}

			if (isRequestComplete == true)
			{
				yield return StartCoroutine(this.RequestCoroutineConnect(UserLobby.wsHost, UserLobby.wsPorts, UserLobby.lobbyId, GetMyToken(), GetMySlotInfoIndex()));
			}

			if (onComplete != null)
			{
				onComplete((bool)isRequestComplete);
			}
		}

		/// <summary>
		/// Public IEnumerator, so the caller must run it with StartCoroutine. It always uses the
		/// coop join path regardless of multiType and posts only the invite token.
		/// </summary>
		public IEnumerator RequestCoroutineJoinInviteRoom(string token, System.Action<bool> onComplete)
		{
			Hashtable data = new Hashtable();
			data.Add("token", token);

			RoomModel resultData = null;
			bool? isRequestComplete = null;

			yield return StartCoroutine(
				HttpRequestCoroutine(
					RoomModel.RequestJoin.coopPath,
					data,
					(text) =>
					{
						resultData = JSONSerializer.Deserialize<RoomModel>(text);
						UserLobby = resultData.result.userLobby;
						isRequestComplete = true;
					},
					() =>
					{
						isRequestComplete = false;
					}));

			while (isRequestComplete == null)
			{
				yield return new WaitForEndOfFrame();
			}

			if (isRequestComplete == true)
			{
				yield return StartCoroutine(this.RequestCoroutineConnect(UserLobby.wsHost, UserLobby.wsPorts, UserLobby.lobbyId, GetMyToken(), GetMySlotInfoIndex()));
			}

			if (onComplete != null)
			{
				onComplete((bool)isRequestComplete);
			}
		}

		/// <summary>
		/// Broadcasts a leave packet and waits until the send completes or the socket drops, then
		/// closes the socket. onComplete gets whether the socket was connected at the start.
		/// </summary>
		IEnumerator RequestCoroutineStopMatch(System.Action<bool> onComplete)
		{
			var isConnected = Singleton<ValnetixWebSocket>.I.IsConnected();
			if (isConnected)
			{
				var model = new Coop_Model_Room_Leave();
				var sequence = SendRoomPacketBroadcast<Coop_Model_Room_Leave>(model);

				while (!Singleton<ValnetixWebSocket>.I.IsCompleteSend(sequence) && Singleton<ValnetixWebSocket>.I.IsConnected())
				{
					yield return new WaitForEndOfFrame();
				}

				Singleton<ValnetixWebSocket>.I.Close(1000, "Bye!");
			}

			if (onComplete != null)
			{
				onComplete(isConnected);
			}
		}

		/// <summary>
		/// Requires a non-null UserLobby, since lobbyId is read before the request.
		/// </summary>
		IEnumerator RequestCoroutineSearchStageList(System.Action<bool, CoopStageListModel> onComplete)
		{
			Hashtable data = new Hashtable();
			data.Add("lobbyId", UserLobby.lobbyId);

			yield return StartCoroutine(
				HttpRequestCoroutine(
					CoopStageListModel.RequestStageList.path,
					data,
					(text) =>
					{
						var newInfo = JSONSerializer.Deserialize<CoopStageListModel>(text);

						if (onComplete != null)
						{
							onComplete(true, newInfo);
						}
					},
					() =>
					{
						if (onComplete != null)
						{
							onComplete(false, null);
						}
					}));
		}

		/// <summary>
		/// Runs the handler registered for the packet type with the sender's slot, which is null if
		/// the sender is not active. It then always marks the packet for deletion, so a packet with
		/// no handler is dropped rather than kept.
		/// </summary>
		private void ExecutePacket(Coop_Model_Base model)
		{
			System.Action<Tallafen.Common.RoomModel.SlotInfo, Coop_Model_Base> act;
			if (m_RoomEventMap.TryGetValue(model.packet_type, out act))
			{
				var slotInfo = GetSlotInfoFromToken(model.from_user_token);

				act(slotInfo, model);
			}
			PacketReceiver.AddDeleteQueue(model);
		}

		/// <summary>
		/// Holds one handler per packet type and is shared by the room and battle paths.
		/// </summary>
		private Dictionary<PACKET_TYPE, System.Action<Tallafen.Common.RoomModel.SlotInfo, Coop_Model_Base>> m_RoomEventMap
			= new Dictionary<PACKET_TYPE, System.Action<Tallafen.Common.RoomModel.SlotInfo, Coop_Model_Base>>();

		/// <summary>
		/// Without isOverWrite, an existing handler wins and the new one is silently ignored. With
		/// isOverWrite, the new action replaces it.
		/// </summary>
		public void AddEvent(PACKET_TYPE type, System.Action<Tallafen.Common.RoomModel.SlotInfo, Coop_Model_Base> action, bool isOverWrite = false)
		{
			if (isOverWrite && m_RoomEventMap.ContainsKey(type))
			{
				m_RoomEventMap.Remove(type);
			}

			if (!m_RoomEventMap.ContainsKey(type))
			{
				m_RoomEventMap.Add(type, action);
			}
		}

		/// <summary>
		/// Does nothing when no handler is registered for the type.
		/// </summary>
		public void RemoveEvent(PACKET_TYPE type)
		{
			if (m_RoomEventMap.ContainsKey(type))
			{
				m_RoomEventMap.Remove(type);
			}
		}

		public void RegisterRoomPacketRecieveAction()
		{
			Singleton<ValnetixWebSocket>.I.ReceivePacketAction += ReceiveRoomPacketAction;
		}

		public void UnregisterRoomPacketRecieveAction()
		{
			Singleton<ValnetixWebSocket>.I.ReceivePacketAction -= ReceiveRoomPacketAction;
		}

		/// <summary>
		/// Queues every room packet regardless of destination id. For DISCONNECT it copies the
		/// disconnected player's token into from_user_token, so ExecutePacket finds the slot of the
		/// player who left rather than the sender's.
		/// </summary>
		private void ReceiveRoomPacketAction(PACKET_TYPE type, int id, string s)
		{
			var model = JSONSerializer.Deserialize<Coop_Model_Base>(s, type.GetModelType());
			if (type == PACKET_TYPE.DISCONNECT)
			{
				var disconnectModel = (Coop_Model_Disconnect)model;
				model.from_user_token = disconnectModel.token;
			}
			PacketReceiver.Set(model);
		}

		/// <summary>
		/// Unlike the in-game path, every queued packet is executed, including those whose sender
		/// has no active slot.
		/// </summary>
		private void ProcessQueuePackets_Room()
		{
			foreach (var packet in Singleton<CoopManager>.I.PacketReceiver.packets)
			{
				ExecutePacket(packet);
			}
		}

		/// <summary>
		/// Each call starts another polling loop by name, so pair it with StopRefreshRoomInfo. The
		/// callback is replaced, even by null.
		/// </summary>
		public void StartRefreshRoomInfo(System.Action<NetworkError> callback = null, float span = 0.0f)
		{
			bUpdateRefreshRoomInfo = true;
			refreshCallback = callback;
			if( 0.0f < span)
			{
				this.refreshRoomInfoSpan = span;
			}
			StartCoroutine("RefreshRoomInfo");
		}

		/// <summary>
		/// The flag is cleared so that a loop waiting out its span will not reschedule. Nulling the
		/// callback means a response still in flight reports nothing.
		/// </summary>
		public void StopRefreshRoomInfo()
		{
			bUpdateRefreshRoomInfo = false;
			StopCoroutine("RefreshRoomInfo");
			refreshCallback = null;
		}

		System.Action<NetworkError> refreshCallback = null;

		private bool bUpdateRefreshRoomInfo = false;

		/// <summary>
		/// Non-owners get false at once without any request.
		/// </summary>
		public void StartMatch(System.Action<bool> onComplete)
		{
			if (!IsRoomOwner())
			{
				if (onComplete != null)
				{
					onComplete(false);
				}
				return;
			}

			StartCoroutine(RequestCoroutineStartMatch(onComplete));
		}

		/// <summary>
		/// Reports false at once when the socket is not connected.
		/// </summary>
		public void StopMatch(System.Action<bool> onComplete)
		{
			if (!Singleton<ValnetixWebSocket>.I.IsConnected())
			{
				if (onComplete != null)
				{
					onComplete(false);
				}
				return;
			}

			StartCoroutine(RequestCoroutineStopMatch(onComplete));
		}

		IEnumerator RequestCoroutineStartMatch(System.Action<bool> onComplete)
		{
			yield break;
		}

		/// <summary>
		/// Wraps an HTTP request with three failure routes. A JSON "errorMessage" field goes to
		/// onError and then onComplete(false, null). A RoomModel with a non-empty error shows a
		/// popup and calls onComplete(false, model) only after the popup is dismissed. A transport
		/// failure gives onComplete(false, null). onComplete must be non-null.
		/// </summary>
		private void Request(string path, Hashtable postData, System.Action<bool, RoomModel> onComplete, System.Action<string> onError = null)
		{
			StartCoroutine(
				HttpRequestCoroutine(
					path,
					postData,
					response =>
					{
						JSONObject json = new JSONObject(response);
						if (json.HasField("errorMessage"))
						{
							if (onError != null)
							{
								onError(json.GetField("errorMessage").str);
							}
							onComplete(false, null);
							return;
						}
						var roomModel = JSONSerializer.Deserialize<RoomModel>(response);
						var result = string.IsNullOrEmpty(roomModel.error);
						if (!result)
						{
							// The waiting coroutine stays suspended until the user closes this
							// dialog.
							PopupDialog.I.OpenOk(roomModel.error, (type) => onComplete(result, roomModel));
						}
						else
						{
							onComplete(result, roomModel);
						}
					},
					() => onComplete(false, null)
				)
			);
		}

		public void SearchOrCreateRoom(int maxPlayerNum, int selectDeckNumber, System.Action<bool> onComplete, System.Action<string> onError = null)
		{
			StartCoroutine(RequestCoroutineSearchOrCreate(maxPlayerNum, selectDeckNumber, onComplete, onError));
		}

		public void CreateRoom(int maxPlayerNum, System.Action<bool> onComplete)
		{
			StartCoroutine(_CreateRoom(maxPlayerNum, onComplete));
		}

		/// <summary>
		/// Sends fixed stageId and level values, uses the current multiType and, unlike
		/// _CreatePvPRoom, does not connect the socket afterwards.
		/// </summary>
		private IEnumerator _CreateRoom(int maxPlayerNum, System.Action<bool> onComplete)
		{
			Hashtable postData = new Hashtable();
			postData.Add("playerNum", maxPlayerNum);
			postData.Add("stageId", 101);
			postData.Add("level", 1);
			postData.Add("token", GenerateToken());
			bool? isResult = null;
			var path = multiType == MultiType.Coop ? RoomModel.RequestCreate.coopPath : RoomModel.RequestCreate.pvpPath;
			Request(path, postData, (result, roomModel) =>
			{
				if (result)
				{
					UserLobby = roomModel.result.userLobby;
				}
				isResult = result;
			});
			while (isResult == null)
			{
				yield return null;
			}
			if (onComplete != null)
			{
				onComplete((bool)isResult);
			}
		}

		public void CreatePvPRoom(int maxPlayerNum, System.Action<bool> onComplete, System.Action<string> onError)
		{
			StartCoroutine(_CreatePvPRoom(maxPlayerNum, onComplete, onError));
		}

		/// <summary>
		/// Forces Pvp, forwards onError to Request, and connects to the relay after a successful
		/// create, before reporting.
		/// </summary>
		private IEnumerator _CreatePvPRoom(int maxPlayerNum, System.Action<bool> onComplete, System.Action<string> onError)
		{
			Hashtable postData = new Hashtable();
			postData.Add("playerNum", maxPlayerNum);
			postData.Add("stageId", 101);
			postData.Add("level", 1);
			postData.Add("token", GenerateToken());
			bool? isResult = null;
			this.multiType = MultiType.Pvp;
			var path = multiType == MultiType.Coop ? RoomModel.RequestCreate.coopPath : RoomModel.RequestCreate.pvpPath;
			Request(path, postData, (result, roomModel) =>
			{
				if (result)
				{
					UserLobby = roomModel.result.userLobby;
				}
				isResult = result;
			}, onError);
			while (isResult == null)
			{
				yield return null;
			}
			if (isResult == true)
			{
				yield return StartCoroutine(this.RequestCoroutineConnect(UserLobby.wsHost, UserLobby.wsPorts, UserLobby.lobbyId, GetMyToken(), GetMySlotInfoIndex()));
			}
			if (onComplete != null)
			{
				onComplete((bool)isResult);
			}
		}

		public void JoinRoom(string lobbyId, System.Action<bool> onComplete)
		{
			StartCoroutine(_JoinRoom(lobbyId, onComplete));
		}

		/// <summary>
		/// Posts the lobby id with the local user's id under "hostUserId". It stores the lobby on
		/// success but does not connect the socket.
		/// </summary>
		private IEnumerator _JoinRoom(string lobbyId, System.Action<bool> onComplete)
		{
			Hashtable postData = new Hashtable();
			postData.Add("lobbyId", lobbyId);
			postData.Add("hostUserId", m_UserId);
			bool? isResult = null;
			var path = multiType == MultiType.Coop ? RoomModel.RequestJoin.coopPath : RoomModel.RequestJoin.pvpPath;
			Request(path, postData, (result, roomModel) =>
			{
				if (result)
				{
					UserLobby = roomModel.result.userLobby;
				}
				isResult = result;
			});
			while (isResult == null)
			{
				yield return null;
			}
			if (onComplete != null)
			{
				onComplete((bool)isResult);
			}
		}

		public void JoinPvPRoom(string lobbyId, System.Action<bool> onComplete, System.Action<string> onError)
		{
			StartCoroutine(_JoinPvPRoom(lobbyId, onComplete, onError));
		}

		/// <summary>
		/// Forces Pvp, forwards onError, and connects to the relay after a successful join, before
		/// reporting.
		/// </summary>
		private IEnumerator _JoinPvPRoom(string lobbyId, System.Action<bool> onComplete, System.Action<string> onError)
		{
			Hashtable postData = new Hashtable();
			postData.Add("lobbyId", lobbyId);
			postData.Add("hostUserId", m_UserId);
			this.multiType = MultiType.Pvp;
			bool? isResult = null;
			var path = multiType == MultiType.Coop ? RoomModel.RequestJoin.coopPath : RoomModel.RequestJoin.pvpPath;
			Request(path, postData, (result, roomModel) =>
			{
				if (result)
				{
					UserLobby = roomModel.result.userLobby;
				}
				isResult = result;
			}, onError);
			while (isResult == null)
			{
				yield return null;
			}
			if (isResult == true)
			{
				yield return StartCoroutine(this.RequestCoroutineConnect(UserLobby.wsHost, UserLobby.wsPorts, UserLobby.lobbyId, GetMyToken(), GetMySlotInfoIndex()));
			}
			if (onComplete != null)
			{
				onComplete((bool)isResult);
			}
		}

		/// <summary>
		/// Set by _LeaveBattle and read by ReJoinRoom; it stays empty until a battle has been left.
		/// </summary>
		string m_BeforeLobbyId = string.Empty;

		/// <summary>
		/// Joins through _JoinRoom with the current multiType, so no socket connection is made.
		/// </summary>
		public void ReJoinRoom(System.Action<bool> onComplete)
		{
			StartCoroutine(_JoinRoom(m_BeforeLobbyId, onComplete));
		}

		/// <summary>
		/// Without a lobby it only reports false when a callback is given.
		/// </summary>
		public void LeaveRoom(bool isForce = false, System.Action<bool> onComplete = null)
		{
			if (UserLobby != null)
			{
				StartCoroutine(_LeaveRoom(isForce, onComplete));
			}
			else if (onComplete != null)
			{
				onComplete(false);
			}
		}

		/// <summary>
		/// Whatever the HTTP result, it then broadcasts a leave packet and calls Close once that
		/// send completes, which also clears state. onComplete runs right after the notify starts,
		/// before that send finishes.
		/// </summary>
		private IEnumerator _LeaveRoom(bool isForce, System.Action<bool> onComplete)
		{
			Hashtable postData = new Hashtable();
			postData.Add("lobbyId", UserLobby.lobbyId);
			postData.Add("hostUserId", UserLobby.hostUserId);
			postData.Add("token", UserLobby.token);
			if (isForce) postData.Add("force", isForce);

			bool? isResult = null;
			var path = multiType == MultiType.Coop ? RoomModel.RequestLeave.coopPath : RoomModel.RequestLeave.pvpPath;
			this.Request(path, postData,
						 (result, roomModel) =>
						 {
							 isResult = result;
						 });

			while (isResult == null)
			{
				yield return null;
			}

            NotifyLeave(() => Singleton<CoopManager>.I.Close());
			if (onComplete != null)
			{
				onComplete((bool)isResult);
			}
		}
        
		public void LeaveReady(bool isForce = false, System.Action<bool> onComplete = null)
		{
			if (UserLobby != null)
			{
				StartCoroutine(_LeaveReady(isForce, onComplete));
			}
			else if (onComplete != null)
			{
				onComplete(false);
			}
		}

		/// <summary>
		/// Same sequence as _LeaveRoom but posts to the leave-ready path.
		/// </summary>
		private IEnumerator _LeaveReady(bool isForce, System.Action<bool> onComplete)
		{
			Hashtable postData = new Hashtable();
			postData.Add("lobbyId", UserLobby.lobbyId);
			postData.Add("hostUserId", UserLobby.hostUserId);
			postData.Add("token", UserLobby.token);
			if (isForce) postData.Add("force", isForce);

			bool? isResult = null;
			var path = multiType == MultiType.Coop ? RoomModel.RequestLeaveReady.coopPath : RoomModel.RequestLeaveReady.pvpPath;
			this.Request(path, postData,
						 (result, roomModel) =>
						 {
							 isResult = result;
						 });

			while (isResult == null)
			{
				yield return null;
			}

            NotifyLeave(() => Singleton<CoopManager>.I.Close());
			if (onComplete != null)
			{
				onComplete((bool)isResult);
			}
		}

		public void LeaveBattle(bool isForce = false, System.Action<bool> onComplete = null)
		{
			StartCoroutine(_LeaveBattle(isForce, onComplete));
		}

		/// <summary>
		/// Needs a non-null UserLobby and remembers its id for ReJoinRoom. It neither notifies
		/// peers nor closes the socket. UserLobby is cleared only after onComplete runs, so the
		/// callback still sees the lobby.
		/// </summary>
		private IEnumerator _LeaveBattle(bool isForce, System.Action<bool> onComplete)
		{
			m_BeforeLobbyId = UserLobby.lobbyId;
			Hashtable postData = new Hashtable();
			postData.Add("lobbyId", UserLobby.lobbyId);
			postData.Add("hostUserId", UserLobby.hostUserId);
			postData.Add("token", UserLobby.token);
			if (isForce)
				postData.Add("force", isForce);

			bool? isResult = null;
			var path = multiType == MultiType.Coop ? RoomModel.RequestLeave.coopPath : RoomModel.RequestLeave.pvpPath;
			this.Request(path, postData,
						 (result, roomModel) =>
						 {
							 isResult = result;
						 });

			while (isResult == null)
			{
				yield return null;
			}
			if (onComplete != null)
			{
				onComplete((bool)isResult);
			}
			UserLobby = null;
		}

		public void PrepareBattle(int stageId, int level, CoopDeckList deckList, System.Action<bool, string> onComplete)
		{
			StartCoroutine(_PrepareBattle(stageId, level, deckList, onComplete));
		}

		/// <summary>
		/// Serializes the deck list into "data" and posts to the BattleModel prepare path. On
		/// success the response goes through AddFieldData; on failure battleJson stays empty.
		/// </summary>
		private IEnumerator _PrepareBattle(int stageId, int level, CoopDeckList deckList, System.Action<bool, string> onComplete)
		{
			var deckJson = JSONSerializer.Serialize<CoopDeckList>(deckList);
			Hashtable postData = new Hashtable();
			postData.Add("hostUserId", UserLobby.hostUserId);
			postData.Add("data", deckJson);
			postData.Add("stageId", stageId);
			postData.Add("level", level);
			postData.Add("token", UserLobby.token);
			bool? isResult = null;
			string battleJson = string.Empty;

			yield return this.StartCoroutine(
				HttpRequestCoroutine(BattleModel.RequestPrepareBattle.path, postData, 
									 (response) => { 
                                         BundleInfoUtil.AddFieldData(response, (fixedJson) =>
                                         {
                                             battleJson = fixedJson;
                                             isResult = true;
                                         });
                                     }, 
									 () => isResult = false
				                    )
			);

			while (isResult == null)
			{
				yield return null;
			}

			if (onComplete != null)
			{
				onComplete((bool)isResult, battleJson);
			}
		}

		/// <summary>
		/// Each Notify method builds one packet model and broadcasts it through _Notify with
		/// promise on.
		/// </summary>
		public void NotifyJoin(Tallafen.Common.RoomModel.SlotInfo mySlotInfo, int deckNum = 0)
		{
			var model = new Coop_Model_Room_Join();
			model.slotInfo = mySlotInfo;
			model.deckNum = deckNum;
			StartCoroutine(this._Notify(model));
		}

		public void NotifyPrepareBattle()
		{
			var sendModel = new Coop_Model_Move_Prepare_Battle();
			StartCoroutine(this._Notify(sendModel));
		}

		public void NotifyRemainTime(float remainTime)
		{
			var sendModel = new Coop_Model_Send_Remain_Time();
			sendModel.remainTime = remainTime;
			StartCoroutine(this._Notify(sendModel));
		}

		public void NotifyStartStageSelect()
		{
			var sendModel = new Coop_Model_Start_Stage_Select();
			StartCoroutine(this._Notify(sendModel));
		}

		/// <summary>
		/// Clears newFlg and clearFlg on the caller's own object before sending, so the caller sees
		/// those changes.
		/// </summary>
		public void NotifyStageSelected(Common.CoopStageModel.CoopStage coopStage)
		{
			var sendModel = new Coop_Model_Stage_Selected();
			coopStage.newFlg = false;
			coopStage.clearFlg = false;
			sendModel.coopStage = coopStage;
			StartCoroutine(this._Notify(sendModel));
		}

		/// <summary>
		/// Sent with loopback, so the local room handler also receives the player's deck.
		/// </summary>
		public void NotifyDeck(int deckNo, List<Tallafen.Quest.CoopUserChara> coopUserCharas)
		{
			var sendModel = new Coop_Model_Room_Deck();
			sendModel.deck.userId = m_UserId;
			sendModel.deck.deckNo = deckNo;
			sendModel.deck.userCharas = coopUserCharas;
			StartCoroutine(this._Notify(sendModel, true, true));
		}

		/// <summary>
		/// Sends the same packet type as NotifyPrepareBattle.
		/// </summary>
		public void NotifyMovePrepareBattle()
		{
			var model = new Coop_Model_Move_Prepare_Battle();
			StartCoroutine(this._Notify(model));
		}

		public void NotifyUpdatePosition(int sourceNum, int destNum)
		{
			var model = new Coop_Model_Update_Position();
			model.sourceNum = sourceNum;
			model.destNum = destNum;
			StartCoroutine(this._Notify(model));
		}

		/// <summary>
		/// Loopback lets the local handler process its own prepared state just as peers do.
		/// </summary>
		public void NotifyBattlePrepared()
		{
			var model = new Coop_Model_Battle_Prepare();
			StartCoroutine(this._Notify(model, true, true));
		}



		public void NotifyCancelBattlePrepared()
		{
			var model = new Coop_Model_Cancel_Battle_Prepare();
			StartCoroutine(this._Notify(model, true, true));
		}

		/// <summary>
		/// onComplete runs only after IsCompleteSend reports the leave packet done.
		/// </summary>
		public void NotifyLeave(System.Action onComplete)
		{
			var model = new Coop_Model_Room_Leave();
			var action = onComplete;
			StartCoroutine(this._Notify(model, true, false, action));
		}

		/// <summary>
		/// Waits until the socket is connected, broadcasts, then polls IsCompleteSend each frame
		/// before calling onComplete. There is no timeout on either wait.
		/// </summary>
		private IEnumerator _Notify<T>(T model, bool promise = true, bool loopback = false, System.Action onComplete = null) where T : Coop_Model_Base
		{
			while (!Singleton<ValnetixWebSocket>.I.IsConnected()) { yield return null; }
            var sequence = this.SendRoomPacketBroadcast(model, promise, loopback);

			while (!Singleton<ValnetixWebSocket>.I.IsCompleteSend(sequence)) { yield return null; }

			if (onComplete != null) { onComplete(); }
		}
        
		private float m_WaitMatchingTime;

		/// <summary>
		/// Counts down HeartbeatTimeout seconds, one frame at a time.
		/// </summary>
		private IEnumerator _WaitMatchingTime()
		{
			m_WaitMatchingTime = Singleton<ValnetixWebSocket>.I.HeartbeatTimeout; // s
			while (0 < m_WaitMatchingTime)
			{
				m_WaitMatchingTime -= Time.deltaTime;
				yield return null;
			}
		}

		/// <summary>
		/// Set by CheckInvite, read by IsInvite, cleared by ClearInvite and Clear.
		/// </summary>
		private bool bInvite = false;

		private System.Action m_CallBack;
        private bool bRefreshRoomInfoOnce = false;

		public void ConnectSocket(System.Action<bool> onComplete = null)
		{
			StartCoroutine(_ConnectSocket(onComplete));
		}

		/// <summary>
		/// Connects once straight to wsHost, with no port list, timeout or prior close; without a
		/// lobby it skips connecting. When a callback is given, it waits while the status is
		/// OPENING and reports true only for CONNECTED. Without a callback it returns immediately.
		/// </summary>
		IEnumerator _ConnectSocket(System.Action<bool> onComplete)
		{
			if (UserLobby != null)
			{
				var wsHost = UserLobby.wsHost;
				Singleton<ValnetixWebSocket>.I.Connect(wsHost, UserLobby.lobbyId, GetMyToken(), GetMySlotInfoIndex());
			}

			if (onComplete != null)
			{
				// NOTE: open wait
				while (Singleton<ValnetixWebSocket>.I.CurrentConnectionStatus == ValnetixWebSocket.CONNECTION_STATUS.OPENING)
				{
					yield return null;
				}

				bool isResult = false;
				switch (Singleton<ValnetixWebSocket>.I.CurrentConnectionStatus)
				{
					case ValnetixWebSocket.CONNECTION_STATUS.ERROR:
						break;
					case ValnetixWebSocket.CONNECTION_STATUS.CONNECTED:
						isResult = true;
						break;
					default:
						break;
				}

				onComplete(isResult);
			}
		}
	}
}
