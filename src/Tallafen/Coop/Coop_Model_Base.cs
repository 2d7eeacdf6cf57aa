/*
 * Base of every co-op packet. It carries the header fields under short public names such as f, t,
 * c, s, id and tn, each with a readable property. It serializes itself through JSONSerializer and
 * formats a one-line summary in ToString. id and tn default to ERROR_ID (-1), so an unset
 * destination or turn reads as -1. The class is marked [Serializable] and holds no logic beyond
 * these accessors.
 */
using System;

using Tallafen.Battle;
using Tallafen.Common;
using Tallafen.Quest;
using UnityEngine;

/// <summary>
/// 協力プレイシストレイヤー
/// </summary>
namespace Tallafen.Coop
{
    /*!
        @brief       通信データの基底クラス
    */

	//____________________________________________________________________________________________
	//　サーバーで入れ替える情報は暗黙的にnullで入っているので、空の場合はサーバーが入れてくれることが期待される
	//____________________________________________________________________________________________
	[Serializable]
    public class Coop_Model_Base
    {
        //____________________________________________________________________________________________
        //
        //　型
        //____________________________________________________________________________________________
        /// <summary>
        /// The slot status (RoomModel.SlotInfo.status) a player gets in the co-op rooms.
        /// </summary>
        public static class PlayerStatus {
            // デッキ選択済み
            public const int DECK = (int)RoomModel.SlotInfo.Status.SELECTED_PARTY;
        }

        /// <summary>
        /// COOP_MANAGER_ID, 1000, is the destination that
        /// PacketUtils.CreatePacketAddressedToCoopManager uses.
        /// </summary>
        public enum DEST_OBJECT_ID {
            ERROR_ID = -1,

            COOP_MANAGER_ID = 1000,

            //以下は PacketUtils 参照
            GIMMICK_START_ID = 2000,
        }

#region クリアすべき情報
        public string	f;
        public string from_user_token {
            get { return f; }
            set { f = value; }
        }

        // 送信先userのトークン
        public string t;
        public string to_user_token
        {
            get { return t; }
            set { t = value; }
        }

        // 送信種別（enum PACKET_TYPEの値）
        public int c;
        public PACKET_TYPE packet_type
		{
			// Any int casts, so an unknown code becomes an unnamed PACKET_TYPE value, which
			// GetModelType maps to Coop_Model_Base.
			get { return (PACKET_TYPE)c; }
			set { c = (int)value; }
		}
		
        // パケット送信順序。重複、欠落を検出するために使用。送信毎にインクリメントし、Int.MAXに達したらゼロに戻る。
		public int	s;
        public int sequence_no
		{
			get { return s; }
			set { s = value; }
		}
		
        // 送信先ゲーム内オブジェクトの識別子
        public int id = (int)DEST_OBJECT_ID.ERROR_ID;
        public int dest_object_id
        {
            get { return id; }
            set { id = value; }
        }

        // プロトコル名
        public string rpc;

        // Ackを返信する時にPromiseが必要。パケットが受信できたら返す
        public bool p;
        /// <summary>
        /// Read-only: p can only be set by writing the field itself.
        /// </summary>
        public bool Promise
        {
            get{return p;}
        }

        // サーバーが返信する
        public bool r;
        public bool IsResent
        {
            get { return r; }
            set { r = value; }
        }

        //ターン情報。クライアント側からのパケット送信時点の自分のターン。クライアントを信じるなら、これを使えば揃うはず。NOTE：もしかしたら全パケットではなく、BATTLE_PREPARE/BATTLE_START/BATTLE_SORTIEだけ送ればクリアできるかもしれない
        public int tn = (int)DEST_OBJECT_ID.ERROR_ID;
        public int turn_no {
            get { return tn; }
            set { tn = value; }
        }
        
        //端末内での時間。何を基準に上下を決めようか。
        public float lt;
        public float lastTime {
            get { return lt; }
            set { lt = value;}
        }

        // クライアントntp時刻
        public int ct;
        
        // アプリのバージョン
        public string apv;

        // uniqueな値であればいいので、オリジナルの一意IDでよい
        public int u;
        public int uniqueId {
            get { return u; }
            set { u = value; }
        }

#endregion

        //protocol004でcast_tokenが廃止された。サーバがmulticast_tokenを特定してくれるので要らない

        public enum CLIENT_TYPE {
            NONE = 0,
            ANDROID = 1,
            IOS = 2,
        }

        #region JSONSerializer
        public string Serialize( Type type )
        {
            // Passes this together with the given type; nothing here checks the type against this
            // object's runtime type.
            return JSONSerializer.Serialize( this, type );
        }

        //ジェネリック⇒unityちゃんに無理くりやらせてたんだけど、JITだった。
		public string Serialize<T>( ) where T : Coop_Model_Base
		{
			// T only selects the type passed on, so a Coop_Model_Base subclass other than this
			// object's own is accepted.
			return this.Serialize(typeof(T));
		}
		#endregion


        public static int GetClientType()
        {
            // Always 1, ANDROID, whatever platform runs it.
            return (int)CLIENT_TYPE.ANDROID;
        }

        public override string ToString()
        {
            // For example, sequence 5, BATTLE_START, sender a, destination 1000 and receiver b
            // give: Packet#5(BATTLE_START) from user `a' to object `1000' of user `b'.
            return string.Format("Packet#{0}({1}) from user `{2}\' to object `{3}\' of user `{4}\'", sequence_no, packet_type, from_user_token, dest_object_id, to_user_token);
        }
    }
}
