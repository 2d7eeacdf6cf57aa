/*
 * Base MonoBehaviour for objects taking part in co-op play. It holds the object's role, which is
 * STANDALONE until set, and on first access it lazily attaches a PacketReceiver and a
 * CoopEventDispatcher to the same GameObject. Every Update walks PacketReceiver.packets, offers
 * each packet to the virtual HandleCoopEvent and passes the handled ones to AddDeleteQueue. The
 * base handler returns false, so only subclasses that override it consume packets.
 */
using Tallafen.Common;
using Tallafen.Quest;
using UnityEngine;

/// <summary>
/// 協力プレイシストレイヤー
/// </summary>
namespace Tallafen.Coop
{
    public class CoopObjectAbstract : MonoBehaviour
    {
        public string OwnerAccessId = string.Empty;
        private bool isDestroy;

        // 協力プレイでの役割を、
        public enum CoopModeType
        {
            ORIGINAL, // オリジナル…正となり情報を送り続ける
            MIRROR, // ミラー…こちらからも送信するが、届く情報のみサーバーから受信する
            PUPPET, // 操り人形。完全にサーバー側からの受信のみ
            STANDALONE, // ソロプレイ
        }

        private CoopModeType coopMode = CoopModeType.STANDALONE;
        public CoopModeType CoopMode {
            get { return coopMode; }
            set { coopMode = value; }
        }

        public bool IsOriginal {
            get { return coopMode == CoopModeType.ORIGINAL; }
        }

        public bool IsMirror {
            get { return coopMode == CoopModeType.MIRROR; }
        }

        public bool IsPuppet {
            get { return coopMode == CoopModeType.PUPPET; }
        }

        public bool IsStandalone {
            get { return coopMode == CoopModeType.STANDALONE; }
        }

        private PacketReceiver packetReceiver;
        public PacketReceiver PacketReceiver {
            get {
                // After OnDestroy this returns null, so Update skips packet handling instead of
                // attaching a new component.
                if (isDestroy) return null;

                if (packetReceiver == null) {
                    // Only the cached field is checked, so a PacketReceiver already on the
                    // GameObject is not reused; another one is added on first access.
                    packetReceiver = gameObject.AddComponent<PacketReceiver>();
                }

                return packetReceiver;
            }
        }

        void OnDestroy()
        {
            isDestroy = true;
        }

        // Event
        CoopEventDispatcher m_CoopEventDispatcher;
        public CoopEventDispatcher CoopEventDispatcher {
            get {
                if (m_CoopEventDispatcher == null) {
                    // Unlike PacketReceiver, this getter has no isDestroy check.
                    m_CoopEventDispatcher = gameObject.AddComponent<CoopEventDispatcher>();
                }
                return m_CoopEventDispatcher;
            }
        }

        public virtual bool HandleCoopEvent(Coop_Model_Base model)
        {
            return false;
        }

        private int cnt = 0;
        public void Update()
        {
            if (PacketReceiver != null)
            {
                foreach (var p in PacketReceiver.packets)
                {
                    if (HandleCoopEvent(p))
                    {
                        // 成功したら削除処理へ
                        PacketReceiver.AddDeleteQueue(p);
                    }
                }
            }
        }
    }
}
