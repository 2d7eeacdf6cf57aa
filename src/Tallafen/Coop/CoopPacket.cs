/*
 * Defines the co-op packet payloads and a factory for them. Except Coop_Model_Chara, every
 * Coop_Model_* class here derives from Coop_Model_Base. All of them but Coop_Model_ACK set their
 * own packet_type in the constructor, so a plain new instance is already tagged, and GetModelType
 * in PACKET_TYPE_Extention maps the tag back to the class. PacketUtils.CreatePacket builds any
 * payload with a chosen type, turn number 0 and destination object id. Its shorthand addresses the
 * CoopManager id 1000. Coop_Model_Chara is a flat character record built from a CoopUserChara.
 */
using System.Collections.Generic;

using Tallafen.Battle;
using Tallafen.Common;
using Tallafen.Quest;
using UnityEngine;

/// <summary>
/// 協力プレイシストレイヤー
/// </summary>
namespace Tallafen.Coop
{

    /*
     * パケット送信クラス
     */
    public static class PacketUtils
    {
        /* integerで指定したPacketTypeに合致するパケットモデルを作成（変数だけ埋めたモデルになるだけなので、パラメータの入力は送信時に必要） */
        public static T CreatePacket<T>(PACKET_TYPE packetType, int destinationId) where T : Coop_Model_Base, new()
        {
            // The argument overwrites the constructor's packet_type, so the argument wins if the
            // two differ. turn_no 0 replaces the base default of -1, and sequence_no is left at 0.
            T packet = new T();  //オブジェクト生成
            packet.packet_type = packetType;
            packet.turn_no = 0;
            packet.dest_object_id = destinationId;
            return packet;
        }

        /* Integerに基本的にCoopManagerIDが入るので、関数を分けて簡略化 */
        public static T CreatePacketAddressedToCoopManager<T>(PACKET_TYPE packetType) where T : Coop_Model_Base, new()
        {
            // Same as CreatePacket with destination COOP_MANAGER_ID, 1000.
            return CreatePacket<T>(packetType, (int)Coop_Model_Base.DEST_OBJECT_ID.COOP_MANAGER_ID);
        }
    }

    /*
     * 実際に送られる情報
     */

    //从服务器，向指定用户传送，『正解！/不正解！』的信号
	public class Coop_Model_ACK : Coop_Model_Base
	{
		/// <summary>
		/// No constructor sets packet_type, so c keeps its int default 0 until it is set, for
		/// example by CreatePacket&lt;Coop_Model_ACK&gt;(PACKET_TYPE.ACK, id).
		/// </summary>
		public int ack; //指定应答的packet的sequence_no
		public bool positive; //true ... 正解, false ... 不正解,
	}

    public class Coop_Model_Battle_Info_Sync  : Coop_Model_Base {
        public JudgeResult resultState;
        /// <summary>
        /// Starts empty, like the other List fields in these payloads. The array fields of
        /// Coop_Model_Enemy_Appearance start null instead.
        /// </summary>
        public List<int> deadUnitIds = new List<int>();

        public Coop_Model_Battle_Info_Sync()
        {
            packet_type = PACKET_TYPE.BATTLE_INFO_SYNC;
        }
    }

    public class Coop_Model_Battle_Prepare : Coop_Model_Base {
        public Coop_Model_Battle_Prepare()
        {
            packet_type = PACKET_TYPE.BATTLE_PREPARE;
        }
	}

    public class Coop_Model_Cancel_Battle_Prepare : Coop_Model_Base
    {
        public Coop_Model_Cancel_Battle_Prepare()
        {
            packet_type = PACKET_TYPE.CANCEL_BATTLE_PREPARE;
        }
    }

    public class Coop_Model_Battle_Sortie : Coop_Model_Base
    {
        public List<int> startNums = new List<int>();

        public Coop_Model_Battle_Sortie()
        {
            packet_type = PACKET_TYPE.BATTLE_SORTIE;
        }
    }

    public class Coop_Model_Battle_Sortie_Prepare :Coop_Model_Base
    {
        public List<int> startNums = new List<int>();

        public Coop_Model_Battle_Sortie_Prepare()
        {
            packet_type = PACKET_TYPE.BATTLE_SORTIE_PREPARE;
        }
    }

    public class Coop_Model_Battle_Start : Coop_Model_Base
    {
        public Coop_Model_Battle_Start()
        {
            packet_type = PACKET_TYPE.BATTLE_START;
        }
    }

    public class Coop_Model_Battle_Turn_Sync : Coop_Model_Base
    {
        public int turn;

        public Coop_Model_Battle_Turn_Sync()
        {
            packet_type = PACKET_TYPE.BATTLE_TURN_SYNC;
        }
    }

    /// <summary>
    /// Not a packet: it has no header fields and does not derive from Coop_Model_Base.
    /// </summary>
    public class Coop_Model_Chara
    {
        public int posNo;
        public int id;
        public int type;
        public int cIId;
        public int r;
        public int ucId;

        public static Coop_Model_Chara Convert(CoopUserChara coopUserChara, int posNo)
        {
            // Reads coopUserChara.chara, so a null argument or a null chara throws
            // NullReferenceException. Only ucId comes from the CoopUserChara itself, and posNo is
            // the caller's.
            Coop_Model_Chara coopModelChara = new Coop_Model_Chara()
            {
                posNo = posNo,
                id = coopUserChara.chara.id,
                type = coopUserChara.chara.type,
                cIId = coopUserChara.chara.cIId,
                r = coopUserChara.chara.r,
                ucId = coopUserChara.ucId
            };

            return coopModelChara;
        }
    }

    public class Coop_Model_Crystal_Domination : Coop_Model_Base
    {
        public BattleSide dominationSide;

        public Coop_Model_Crystal_Domination()
        {
            packet_type = PACKET_TYPE.CRYSTAL_DOMINATION;
        }
    }

    public class Coop_Model_Disconnect		: Coop_Model_Base {
		public string	token;

        public Coop_Model_Disconnect()
        {
            packet_type = PACKET_TYPE.DISCONNECT;
        }
    }




    public class Coop_Model_Enemy_Appearance : Coop_Model_Base
    {
        public Vector2 pos;
        public EnemyAppearanceData e;
        public int[] ids;
        public int[] types;

        public Coop_Model_Enemy_Appearance()
        {
            packet_type = PACKET_TYPE.ENEMY_APPEARANCE;
        }
    }

    public class Coop_Model_Move_Prepare_Battle : Coop_Model_Base
    {
        public string battleJson;

        public Coop_Model_Move_Prepare_Battle()
        {
            packet_type = PACKET_TYPE.MOVE_PREPARE_BATTLE;
        }
    }

    public class Coop_Model_Room_Deck : Coop_Model_Base
    {
        /// <summary>
        /// Starts as a new CoopDeck, so a freshly built packet has a non-null deck.
        /// </summary>
        public CoopDeck deck = new CoopDeck();

        public Coop_Model_Room_Deck()
        {
            packet_type = PACKET_TYPE.ROOM_DECK;
        }
    }

    public class Coop_Model_Room_Join : Coop_Model_Base
    {
        /// <summary>
        /// slotInfo starts null. SlotInfo.Empty gives a slot with status HOLDING and no user.
        /// </summary>
        public RoomModel.SlotInfo slotInfo;
        public int deckNum;

        public Coop_Model_Room_Join()
        {
            packet_type = PACKET_TYPE.ROOM_JOIN;
        }
    }


    public class Coop_Model_Room_Leave : Coop_Model_Base
    {
        public Coop_Model_Room_Leave()
        {
            packet_type = PACKET_TYPE.ROOM_LEAVE;
        }
    }
    public class Coop_Model_Send_Remain_Time : Coop_Model_Base
    {
        public float remainTime;

        public Coop_Model_Send_Remain_Time()
        {
            packet_type = PACKET_TYPE.SEND_REMAIN_TIME;
        }
    }

    public class Coop_Model_Start_Stage_Select : Coop_Model_Base
    {
        //ロビー作成時に、IDを送る
        public Coop_Model_Start_Stage_Select()
        {
            packet_type = PACKET_TYPE.START_STAGE_SELECT;
        }
    }


    public class Coop_Model_Stage_Selected : Coop_Model_Base
    {
        public CoopStageModel.CoopStage coopStage;

        public Coop_Model_Stage_Selected()
        {
            packet_type = PACKET_TYPE.STAGE_SELECTED;
        }
    }


    public class Coop_Model_Unit_Appear : Coop_Model_Base
    {
        public Vector2 position;

        public Coop_Model_Unit_Appear()
        {
            packet_type = PACKET_TYPE.UNIT_APPEAR;
        }
    }

    public class Coop_Model_Unit_Combine : Coop_Model_Base
    {
        public List<int> uIds = new List<int>();

        public Coop_Model_Unit_Combine()
        {
            // UNIT_COMBAINE is the enum member's own spelling; GetModelType maps it back to this
            // class.
            packet_type = PACKET_TYPE.UNIT_COMBAINE;
        }
    }

    public class Coop_Model_Unit_Dead : Coop_Model_Base
    {
        public Coop_Model_Unit_Dead()
        {
            packet_type = PACKET_TYPE.UNIT_DEAD;
        }
    }

    public class Coop_Model_Unit_Skill : Coop_Model_Base
    {
        public Vector2 pos;
        public Vector2 direction;
        public Vector2 next_direction;
        public List<int> targetUnitIds = new List<int>();
        public List<int> param = new List<int>();

        public Coop_Model_Unit_Skill()
        {
            packet_type = PACKET_TYPE.UNIT_SKILL;
        }
    }

    public class Coop_Model_Unit_Skill_Motion : Coop_Model_Base
    {
        public bool motionPlay;

        public Coop_Model_Unit_Skill_Motion()
        {
            packet_type = PACKET_TYPE.UNIT_SKILL_MOTION;
        }
    }

    public class Coop_Model_Units_MoveTo : Coop_Model_Base
    {
        public List<int> uIds = new List<int>();
        public List<Vector2> to = new List<Vector2>();

        public Coop_Model_Units_MoveTo()
        {
            packet_type = PACKET_TYPE.UNITS_MOVE_TO;
        }
    }


    public class Coop_Model_Update_Position : Coop_Model_Base
    {
        public int destNum;
        public int sourceNum;

        public Coop_Model_Update_Position()
        {
            packet_type = PACKET_TYPE.UPDATE_POSITION;
        }
    }
}
