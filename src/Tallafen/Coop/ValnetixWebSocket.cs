/*
 * A singleton WebSocket client that talks to a relay server. It registers a room/user token pair,
 * sends serialized packets with optional delivery tracking, and hands received packets to
 * subscribed callbacks. Connect builds a REGISTER packet and opens the socket; only the OnOpen
 * callback sends that packet, attaches the internal ACK and resend handlers, and starts the
 * resend, heartbeat and monitor coroutines. Socket callbacks only enqueue messages, and Update
 * drains the queues while connected. Promised sends stay in m_ResendPacket and are resent until a
 * matching ACK removes them. Lost connections go through Reconnect, which gives up after
 * m_MaxConnectFailed attempts and fires ConnectErrorAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using BestHTTP.WebSocket;
using MsgPack;
using UnityEngine;

namespace Tallafen.Coop {
    public class ValnetixWebSocket : Singleton<ValnetixWebSocket> {
        /// <summary>
        /// NativeConnect sets OPENING before opening the socket. The socket callbacks then set
        /// CONNECTED on open, CLOSED on close, and ERROR on error. NONE is only the default value.
        /// </summary>
        public enum CONNECTION_STATUS {
            NONE,
            CONNECTED,
            OPENING,
            CLOSED,
            ERROR,
        }

        #region Inner class
        /// <summary>
        /// There is one entry for each promised packet still waiting for an ACK. SendTime is moved
        /// forward on every resend, so the resend interval counts from the last transmission.
        /// OnReceiveAck, when set, decides whether an incoming ACK clears the entry.
        /// </summary>
        private class ResendPacketStruct {
            private float m_SendTime;
            private int m_Sequence;
            private int m_resendCount;
            private string m_stream;
            private Func<Coop_Model_ACK, bool> m_onReceiveAck;

            public ResendPacketStruct() {
            }

            public float SendTime {
                get {
                    return this.m_SendTime;
                }
                set {
                    this.m_SendTime = value;
                }
            }

            public int Sequence {
                get {
                    return this.m_Sequence;
                }
                set {
                    this.m_Sequence = value;
                }
            }

            public int ResendCount {
                get {
                    return this.m_resendCount;
                }
                set {
                    this.m_resendCount = value;
                }
            }

            public String Stream {
                get {
                    return this.m_stream;
                }
                set {
                    this.m_stream = value;
                }
            }

            public Func<Coop_Model_ACK, bool> OnReceiveAck {
                get {
                    return this.m_onReceiveAck;
                }
                set {
                    this.m_onReceiveAck = value;
                }
            }
        }
        #endregion

        private const int DEFAULT_SYSTEM_TIMEOUT_COUNTER = 5;
        private int system_timeout_counter = DEFAULT_SYSTEM_TIMEOUT_COUNTER;
        public float HeartbeatTimeout = 15;

        /// <summary>
        /// Update invokes this for each text packet with the packet type, dest_object_id and the
        /// packet text. In that text, every run of digits followed by ':' has been removed. Close
        /// sets it to null, so outside subscribers must subscribe again after Close. OnOpen re-adds
        /// only the internal handlers.
        /// </summary>
        public System.Action<PACKET_TYPE, int, string> ReceivePacketAction;
        /// <summary>
        /// This is the binary counterpart. It receives the original MessagePack bytes without any
        /// changes.
        /// </summary>
        public System.Action<PACKET_TYPE, int, byte[]> ReceivePacketMsgPackAction;

        /// <summary>
        /// Reconnect calls this once the failure count reaches m_MaxConnectFailed, and then it
        /// stops retrying.
        /// </summary>
        public System.Action ConnectErrorAction;

        [SerializeField]
        float m_ConnectTimeOut;     // connect の timeout　接続待ちのtimeout
        [SerializeField]
        int m_MaxConnectFailed;

        [SerializeField]
        float m_TimeOut;
        [SerializeField]
        int m_TimeOutCount;

        [SerializeField]
        float m_ResendInterval = 1.0f;
        /// <summary>
        /// The key is the model's sequence_no. Dictionary.Add throws if an entry with that key is
        /// still pending.
        /// </summary>
        Dictionary<int, ResendPacketStruct> m_ResendPacket = new Dictionary<int, ResendPacketStruct>();

        WebSocket m_Sock;

        /// <summary>
        /// Socket callbacks fill these queues, and Update drains them only while connected.
        /// Messages that arrive while disconnected wait here until a later connection, or until
        /// Close clears them.
        /// </summary>
        Queue<String> m_TemporaryQueue = new Queue<String>();
        Queue<Byte[]> m_TemporaryBinaryQueue = new Queue<Byte[]>();

        int m_ConnectFailed;

        ObjectPacker m_ObjectPacker = new ObjectPacker();

        /// <summary>
        /// Connect stores the last room, user and ack prefix here so that the parameterless
        /// Connect, used by Reconnect, can register again with the same values.
        /// </summary>
        [SerializeField]
        String m_fromId;
        [SerializeField]
        String m_roomId;
        [SerializeField]
        int m_ackPrefix;

        /// <summary>
        /// Every Send increments this, whether or not the packet is promised, and that includes
        /// heartbeats and ACKs. Close does not reset it.
        /// </summary>
        [SerializeField]
        int packet_unique_id;

        /// <summary>
        /// OnOpen sets this and OnClosed clears it. IsConnected reads it, and the Update draining
        /// and every coroutine loop stop once it is false.
        /// </summary>
        bool m_IsConnect;    // 接続済みかのフラグ
        /// <summary>
        /// After wrapping to 0, the next promised packet gets 1, because the increment runs before
        /// use.
        /// </summary>
        int m_sequence;
        int m_ReceivedSequence;

        String m_RelayServer;

        private Queue<KeyValuePair<float, string>> m_DelayedQueue = new Queue<KeyValuePair<float, string>>();

        #region forDebugShow
        CONNECTION_STATUS debugStatus;

        [SerializeField]
        private CONNECTION_STATUS m_CurrentConnectionStatus {
            get { return debugStatus; }
            set { debugStatus = value; }
        }

        public CONNECTION_STATUS CurrentConnectionStatus {
            get {
                return m_CurrentConnectionStatus;
            }
        }
        #endregion

        #region エラーロギング
        /// <summary>
        /// This always returns false, so PostErrorDataToServer is never started and OnErrorOccurred
        /// never stores exceptions.
        /// </summary>
        bool m_ErrorCheck {
            get {
                return false;
            }
        }
        List<Exception> _errorList = new List<Exception>();
        #endregion

        #region パケット検査
        /// <summary>
        /// Both maps are keyed by the model's c value. The first counts sent packets; the second
        /// counts ACKs sent in reply, keyed by the c of the packet being acknowledged. Updates
        /// happen only while sentPacketInspection is true.
        /// </summary>
        [SerializeField]
        Dictionary<int, int> sentPacketNumMap = new Dictionary<int, int>();
        [SerializeField]
        Dictionary<int, int> sentAckNumMap = new Dictionary<int, int>();

        private void AddSentPacketMap(int packetType) {
            if (sentPacketNumMap.ContainsKey(packetType))
                sentPacketNumMap[packetType]++;
            else
                sentPacketNumMap[packetType] = 1;
        }

        private void AddResentPacketMap(int packetType) {
            if (sentAckNumMap.ContainsKey(packetType))
                sentAckNumMap[packetType]++;
            else
                sentAckNumMap[packetType] = 1;
        }

        bool sentPacketInspection {
            get {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string while inspection is off. Otherwise each key is printed through
        /// PACKET_TYPE's ToString as "name:count". Pairs are joined by commas, and the sent counts
        /// come before a '|' with the ACK counts after it.
        /// </summary>
        public string GeneratePacketInspection() {
            if (!sentPacketInspection)
                return string.Empty;

            List<string> packetCounts = new List<string>();
            foreach (var type in sentPacketNumMap.Keys) {
                packetCounts.Add(((PACKET_TYPE)type) + ":" + sentPacketNumMap[type]);
            }
            List<string> ackCounts = new List<string>();
            foreach (var type in sentAckNumMap.Keys) {
                ackCounts.Add(((PACKET_TYPE)type) + ":" + sentAckNumMap[type]);
            }

            return String.Join(",", packetCounts.ToArray()) + "|" + String.Join(",", ackCounts.ToArray());
        }
        #endregion

        /// <summary>
        /// The dotted name makes "root" this logger's parent in Logging.GetParentLoggers. Awake
        /// attaches the console handler.
        /// </summary>
        private static Logger _logger = Logging.GetLogger("root.valnetix-web-socket");
        public event EventHandler HeartbeatDisconnected;
        public event EventHandler ErrorOccurred;
        private bool _heartbeatDisconnected = false;
        public bool IsHeartbeatDisconnected {
            get { return _heartbeatDisconnected; }
        }
        public float ConnectionTimeOut {
            get {
                return m_ConnectTimeOut;
            }
        }
        public int ReceivedSequence {
            get {
                return m_ReceivedSequence;
            }
            set {
                m_ReceivedSequence = value;
            }
        }

        #region パケット確認用
        /// <summary>
        /// 接続する
        /// </summary>
        public void Connect() {
            // This re-registers with the values stored by the last full Connect call. Reconnect
            // uses this path.
            Connect(m_RelayServer, m_roomId, m_fromId, m_ackPrefix);
        }

        /// <summary>
        /// Nothing happens while _heartbeatDisconnected is true, until Close clears it. With roomId
        /// "r1" and fromId "u7", the from token is "r1:u7" and the to token is "r1:". The REGISTER
        /// packet is serialized now but sent only from OnOpen.
        /// </summary>
        public void Connect(String path, String roomId, String fromId, int ackPrefix) {
            if (_heartbeatDisconnected)
                return;

            m_RelayServer = path;
            m_roomId = roomId;
            m_fromId = fromId;
            m_ackPrefix = ackPrefix;

            String fromToken = roomId+":"+ fromId;

            Coop_Model_Base m = new Coop_Model_Base();
            m.from_user_token = fromToken;
            m.to_user_token = generateToToken(string.Empty);
            m.packet_type = PACKET_TYPE.REGISTER;
            // 接続
            NativeConnect(m_RelayServer, m.Serialize<Coop_Model_Base>());
        }

        /// <summary>
        /// クローズ
        /// </summary>
        /// <param name="code"></param>
        /// <param name="msg"></param>
        public void Close(UInt16 code = 1000, String msg = "Bye!") {
            // Coroutines stop before the socket closes. Otherwise MonitorConnection would see the
            // disconnect caused by Close and call Reconnect. Clearing the callbacks also removes
            // the internal ACK handlers, and OnOpen attaches them again on the next connection.
            CoopManager.I.IsCoop = false;
            StopAllCoroutines();
            ReceivePacketAction = null;
            ReceivePacketMsgPackAction = null;
            m_TemporaryQueue.Clear();
            m_TemporaryBinaryQueue.Clear();
            m_ResendPacket.Clear();
            _heartbeatDisconnected = false;
            this.system_timeout_counter = DEFAULT_SYSTEM_TIMEOUT_COUNTER;
            this.sentPacketNumMap.Clear();
            this.sentAckNumMap.Clear();
            if (m_Sock != null)
                m_Sock.Close();
        }

        /// <summary>
        /// This reflects m_IsConnect, read through NativeIsConnect's "1"/"0" string.
        /// </summary>
        public bool IsConnected() {
            return this.NativeIsConnect() == "1";
        }

        /// <summary>
        /// 送信
        /// PACKET_TYPE は T として指定する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public int Send<T>(T model, String toId) where T : Coop_Model_Base {
            return Send<T>(model, toId, true);
        }

        /// <summary>
        /// 送信
        /// PACKET_TYPE は T として指定する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public int Send<T>(T model, String toId, bool promise) where T : Coop_Model_Base {
            return Send(model, typeof(T), toId, promise);
        }

        public int Send(Coop_Model_Base model, Type type, String toId) {
            return Send(model, type, toId, true);
        }

        public int Send(Coop_Model_Base model, Type type, String toId, bool promise) {
            return Send(model, type, toId, promise, null);
        }

        /// <summary>
        /// Every packet is stamped with tokens, version, client type and a unique id before it is
        /// sent. A promised packet's s is prefix * 10000000 + m_sequence; for example, prefix 3
        /// with m_sequence going from 41 to 42 gives 30000042, and a non-promised packet gets -1.
        /// The method returns the value written into s.
        /// </summary>
        public int Send(Coop_Model_Base model, Type type, String toId, bool promise, Func<Coop_Model_ACK, bool> onReceiveAck) {
            model.from_user_token = generateFromToken();
            model.to_user_token = generateToToken(toId);
            model.apv = "1.0.0";
            model.ct = Coop_Model_Base.GetClientType();

            model.uniqueId = packet_unique_id++;

            if (promise) {
                m_sequence++;
                if (m_sequence >= 10000000) {        // 一部のサーバが32bitしか対応せず、10000000が最大数
                    m_sequence = 0;
                }
                int prefix = m_ackPrefix;
                model.s = prefix * 10000000 + m_sequence;
            }
            else
                model.s = -1;

            model.p = promise;

            String stream = model.Serialize(type);

            NativeSend(stream);
            if (promise) {
                ResendPacketStruct resend = new ResendPacketStruct();
                // IsResent is set only after the first send, so only the stored copy used for
                // resends carries it.
                model.IsResent = true;
                resend.Stream = model.Serialize(type);
                resend.SendTime = Time.time;
                resend.Sequence = model.sequence_no;
                resend.OnReceiveAck = onReceiveAck;

                // The entry stays until RemoveResendQueue accepts an ACK for this sequence_no, or
                // until Close clears the map.
                m_ResendPacket.Add(model.sequence_no, resend);
            }
            // The check skips models whose c is 2, the value SendAck stamps on ACKs, because ACKs
            // are counted in sentAckNumMap instead.
            if (sentPacketInspection && model.c != 2)
                AddSentPacketMap(model.c);

            return model.s;
        }

        /// <summary>
        /// RPCすぅ
        /// </summary>
        /// <param name="dest_id"></param>
        /// <param name="func_name"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public int SendRPC(int dest_id, String func_name, String toId) {
            return SendRPC(dest_id, func_name, toId, true);
        }

        /// <summary>
        /// RPCすぅ
        /// </summary>
        /// <param name="dest_id"></param>
        /// <param name="func_name"></param>
        /// <param name="stream"></param>
        /// <param name="promise"></param>
        /// <returns></returns>
        public int SendRPC(int dest_id, String func_name, String toId, bool promise) {
            // This builds a plain Coop_Model_Base carrying the target object id and RPC name, so
            // the generic Send serializes it as Coop_Model_Base.
            Coop_Model_Base m = new Coop_Model_Base();
            m.dest_object_id = dest_id;
            m.rpc = func_name;

            return Send(m, toId, promise);
        }

        /// <summary>
        /// This is true once an ACK has removed the entry. It is also true for keys that were never
        /// tracked and for every key after Close.
        /// </summary>
        public bool IsCompleteSend(int sequence) {
            return !m_ResendPacket.ContainsKey(sequence); 
        }
        #endregion

        protected override void Awake() {
            base.Awake();
            UnityConsoleHandler unityConsoleHandler = new UnityConsoleHandler();
            // Produces e.g. "time:root.valnetix-web-socket:INFO:message".
            unityConsoleHandler.formatter = record => String.Join(":", new object[] {
                record.time,
                record.loggerName,
                Logging.GetLevelName(record.level),
                record.formattedMessage
            }.Select(obj => obj.ToString()).ToArray());
            _logger.AddHandler(unityConsoleHandler);

            if (m_ErrorCheck) {
                StartCoroutine(PostErrorDataToServer());
            }
        }

        /// <summary>
        /// ErrorOccurred gets only EventArgs. The exception itself is kept only when m_ErrorCheck
        /// is true, which it never is.
        /// </summary>
        protected virtual void OnHeartbeatDisconnected(EventArgs e) {
            if (HeartbeatDisconnected != null) HeartbeatDisconnected(this, e);
        }

        protected virtual void OnErrorOccurred(EventArgs e, Exception ex) {
            if (ErrorOccurred != null) ErrorOccurred(this, e);
            if (m_ErrorCheck) _errorList.Add(ex);
        }

        /// <summary>
        /// Draining happens here, on Unity's main loop, rather than in the socket callbacks. Each
        /// frame handles all queued text packets before the binary ones.
        /// </summary>
        private void Update() {
            while (IsConnected() && 0 < m_TemporaryQueue.Count) {
                ReceivePacket(m_TemporaryQueue.Dequeue());       // パケットの解析を行い、各処理に送信
            }
            while (IsConnected() && 0 < m_TemporaryBinaryQueue.Count) {
                ReceivePacketMsgPack(m_TemporaryBinaryQueue.Dequeue());       // パケットの解析を行い、各処理に送信
            }
        }

        /// <summary>
        /// A single text message can carry several packets separated by '|', and each one is
        /// deserialized on its own. Packets that deserialize to null are skipped. When there are no
        /// subscribers, the already-dequeued message is dropped. The text passed on is the
        /// digit-stripped log string, so "r1:u7" would reach handlers as "ru7".
        /// </summary>
        void ReceivePacket(String receivePackets) {
            if (ReceivePacketAction == null)
                return;
            if (!String.IsNullOrEmpty(receivePackets)) {
                foreach (var str in receivePackets.Split('|')) {
                    var model = JSONSerializer.Deserialize<Coop_Model_Base>(str);
                    var log = Regex.Replace(str, "[0-9]+:", String.Empty);
                    if (model != null) {
                        ReceivePacketAction(model.packet_type, model.dest_object_id, log);
                    }
                }
            }
        }

        /// <summary>
        /// Each binary message is treated as exactly one packet.
        /// </summary>
        void ReceivePacketMsgPack(Byte[] receivePackets) {
            if (ReceivePacketMsgPackAction == null)
                return;

            if (receivePackets != null && receivePackets.Length > 0) {
                var model = m_ObjectPacker.Unpack<Coop_Model_Base>(receivePackets);
                if (model != null) {
                    ReceivePacketMsgPackAction(model.packet_type, model.dest_object_id, receivePackets);
                }
            }
        }

        /// <summary>
        /// パケットに対するAckを送信
        /// </summary>
        /// <param name="packet_type"></param>
        /// <param name="packet"></param>
        void CheckAndSendAck(PACKET_TYPE packetType, int id, String stream) {
            if (packetType == PACKET_TYPE.ACK)
                return;

            var m = JSONSerializer.Deserialize<Coop_Model_Base>(stream);
            if (m != null) {
                if (m.p)
                    SendAck(m);
            }
        }

        void CheckAndSendAckMsgPack(PACKET_TYPE packetType, int id, Byte[] binary) {
            if (packetType == PACKET_TYPE.ACK)
                return;

            var m = m_ObjectPacker.Unpack<Coop_Model_Base>(binary);
            if (m != null) {
                if (m.p)
                    SendAck(m);
            }
        }

        /// <summary>
        /// The ACK carries the received sequence_no and is sent with promise false, so it is never
        /// tracked or resent itself.
        /// </summary>
        void SendAck(Coop_Model_Base m) {
            if (sentPacketInspection)
                AddResentPacketMap(m.c);

            Coop_Model_ACK ackModel = new Coop_Model_ACK();
            ackModel.c = 2;     // for easy debug
            ackModel.ack = m.sequence_no;
            ackModel.positive = true;
            Send(ackModel, String.Empty, false);
        }

        /// <summary>
        /// A new WebSocket is created on every call. The internal handlers are removed before they
        /// are added, so repeated reconnects do not subscribe them twice. Subscription order fixes
        /// the call order: resend removal, then ACK sending, then emote. m_ConnectFailed resets
        /// only after a successful open. An error schedules a reconnect after 2 s.
        /// </summary>
        void NativeConnect(String relayServer, String stream) {
            m_Sock = new WebSocket(new Uri(relayServer));
            m_Sock.OnOpen += (ws) => {
                m_CurrentConnectionStatus = CONNECTION_STATUS.CONNECTED;
                NativeSend(stream);
                m_IsConnect = true;
                ReceivePacketAction -= RemoveResendQueue;
                ReceivePacketAction -= CheckAndSendAck;
                ReceivePacketAction -= RecieveEmote;
                ReceivePacketAction += RemoveResendQueue;
                ReceivePacketAction += CheckAndSendAck;
                ReceivePacketAction += RecieveEmote;
                StartCoroutine("ResendPacket");
                StartCoroutine("SendHeartbeats");
                StartCoroutine("MonitorConnection");
                m_ConnectFailed = 0;
            };
            m_Sock.OnMessage += (ws, message) => {
                m_TemporaryQueue.Enqueue(message);
            };
            m_Sock.OnBinary += (ws, binary) => {
                m_TemporaryBinaryQueue.Enqueue(binary);
            };
            m_Sock.OnClosed += (ws, code, message) => {
                m_CurrentConnectionStatus = CONNECTION_STATUS.CLOSED;
                m_IsConnect = false;
            };
            m_Sock.OnError += (ws, ex) => {
                m_CurrentConnectionStatus = CONNECTION_STATUS.ERROR;
                OnErrorOccurred(EventArgs.Empty, ex);
                StartCoroutine("ReConnectingAfterSleeping");
            };
            m_CurrentConnectionStatus = CONNECTION_STATUS.OPENING;
            m_Sock.Open();
        }

        /// <summary>
        /// This is the binary counterpart of NativeConnect. It sends the registration as bytes and
        /// wires the MessagePack handlers.
        /// </summary>
        void NativeConnectMsgPack(String relayServer, Byte[] buff) {
            m_Sock = new WebSocket(new Uri(relayServer));
            m_Sock.OnOpen += (ws) => {
                m_CurrentConnectionStatus = CONNECTION_STATUS.CONNECTED;
                NativeSendMsgPack(buff);
                m_IsConnect = true;
                ReceivePacketMsgPackAction += RemoveResendQueueMsgPack;
                ReceivePacketMsgPackAction += CheckAndSendAckMsgPack;
                StartCoroutine("ResendPacket");
                StartCoroutine("SendHeartbeats");
                StartCoroutine("MonitorConnection");
                m_ConnectFailed = 0;
            };
            m_Sock.OnMessage += (ws, message) => {
                m_TemporaryQueue.Enqueue(message);
            };
            m_Sock.OnBinary += (ws, binary) => {
                m_TemporaryBinaryQueue.Enqueue(binary);
            };
            m_Sock.OnClosed += (ws, code, message) => {
                m_CurrentConnectionStatus = CONNECTION_STATUS.CLOSED;
                m_IsConnect = false;
            };
            m_Sock.OnError += (ws, ex) => {
                m_CurrentConnectionStatus = CONNECTION_STATUS.ERROR;
                OnErrorOccurred(EventArgs.Empty, ex);
                StartCoroutine("ReConnectingAfterSleeping");
            };
            m_CurrentConnectionStatus = CONNECTION_STATUS.OPENING;
            m_Sock.Open();
        }

        void NativeSend(String stream) {
            m_Sock.Send(stream);
        }

        void NativeSendMsgPack(Byte[] binary) {
            m_Sock.Send(binary);
        }

        /// <summary>
        /// Entries go out in FIFO order while their due time (the key) has passed. The first entry
        /// that is not yet due stops the loop, even if later entries are due.
        /// </summary>
        void ProcessNativeSend() {
            while (m_DelayedQueue.Count() > 0 && m_DelayedQueue.Peek().Key < Time.time) {
                var kv = m_DelayedQueue.Dequeue();
                m_Sock.Send(kv.Value);
            }
        }

        IEnumerator _NativeSend(String stream) {
            yield return new WaitForSeconds(0.8f);
            m_Sock.Send(stream);
        }

        String NativeIsConnect() {
            return m_IsConnect ? "1" : "0";
        }

        /// <summary>
        /// Every 5 s this sends a non-promised HEARTBEAT addressed to "room:", so heartbeats are
        /// never resent. The loop ends when the connection drops.
        /// </summary>
        IEnumerator SendHeartbeats() {
            while (IsConnected()) {
                yield return new WaitForSeconds(5);
                Send(new Coop_Model_Base() { packet_type = PACKET_TYPE.HEARTBEAT }, String.Empty, false);
            }
        }

        private void RecieveEmote(PACKET_TYPE packetType, int id, String stream) {
        }

        /// <summary>
        /// パケットが送られたか確認、送られていないのなら、正しく送られるまで送り続ける
        /// </summary>
        /// <returns></returns>
        IEnumerator ResendPacket() {
            try {
                while (IsConnected()) {
                    float now = Time.time;
                    if (m_ResendPacket == null) {
                        yield break;
                    }
                    foreach (int key in m_ResendPacket.Keys) {
                        ResendPacketStruct resend = m_ResendPacket[key];
                        if (now - resend.SendTime > m_ResendInterval) {
                            NativeSend(resend.Stream);
                            resend.SendTime = now;
                            resend.ResendCount++;
                        }
                    }
                    yield return new WaitForSeconds(m_ResendInterval);
                }
            }
            finally { }
        }

        /// <summary>
        /// 受け取ったAckパケットに対応するパケットを、サーバーから対応が取れたため、再送しないように削除処理をする
        /// </summary>
        /// <param name="type"></param>
        /// <param name="packet"></param>
        void RemoveResendQueue(PACKET_TYPE type, int id, String packet) {
            if (type == PACKET_TYPE.ACK) {
                var ack = JSONSerializer.Deserialize<Coop_Model_ACK>(packet);
                bool result = ack.positive;
                if (m_ResendPacket.ContainsKey(ack.ack) && m_ResendPacket[ack.ack].OnReceiveAck != null) {
                    result = m_ResendPacket[ack.ack].OnReceiveAck(ack);
                }
                if (result) {
                    m_ResendPacket.Remove(ack.ack);
                }
            }
        }

        void RemoveResendQueueMsgPack(PACKET_TYPE type, int id, Byte[] packet) {
            if (type == PACKET_TYPE.ACK) {
                var ack = m_ObjectPacker.Unpack<Coop_Model_ACK>(packet);
                bool result = ack.positive;
                if (m_ResendPacket.ContainsKey(ack.ack) && m_ResendPacket[ack.ack].OnReceiveAck != null) {
                    result = m_ResendPacket[ack.ack].OnReceiveAck(ack);
                }
                if (result) {
                    m_ResendPacket.Remove(ack.ack);
                }
            }
        }

        /// <summary>
        /// This polls once per frame. When OnClosed clears m_IsConnect, it attempts a reconnect.
        /// </summary>
        IEnumerator MonitorConnection() {
            while (IsConnected()) {
                yield return null;
            }

            // IsConnecton() が false のため、強制的に再接続
            Reconnect();
        }

        IEnumerator ReConnectingAfterSleeping() {
            yield return new WaitForSeconds(2);
            Reconnect();
        }

        #region 再接続
        /// <summary>
        /// The post-increment compares the count from before this call. With m_MaxConnectFailed set
        /// to 3, the calls seeing 0, 1 and 2 reconnect, and the fourth call fires
        /// ConnectErrorAction. With a maximum of 0, the first call gives up.
        /// </summary>
        void Reconnect() {
            if (m_ConnectFailed++ >= m_MaxConnectFailed) {
                if (ConnectErrorAction != null)
                    ConnectErrorAction();
                return;
            }

            Connect();
        }
        #endregion

        IEnumerator PostErrorDataToServer() {
            yield return null;
        }

        string generateFromToken() {
            return m_roomId + ":" + m_fromId;
        }

        /// <summary>
        /// An empty toId gives "room:", the form used by registration, heartbeats and ACKs.
        /// </summary>
        string generateToToken(string toId) {
            return m_roomId + ":" + toId;
        }
    }
}
