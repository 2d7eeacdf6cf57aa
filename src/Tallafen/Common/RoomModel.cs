/*
 * Models the lobby the server returns and the endpoint path of every lobby action.
 * result.userLobby describes one lobby: host user id, slot list, websocket host and ports, token,
 * status and expiry. Each SlotInfo pairs a slot number and status with a UserInfo, which nests
 * UserChara, Chara, CombineSkill and Skill data. Status values travel as plain ints and are read
 * through the nested Status enums. Each Request* class holds a co-op path and a pvp path for the
 * same action.
 */
using System.Collections.Generic;
using Tallafen.Quest;

namespace Tallafen.Common
{
    public class RoomModel
    {
        public Param result = new Param();
        /// <summary>
        /// Unlike the other models here, this class does not derive from BaseModel, so it declares
        /// its own error string, empty by default.
        /// </summary>
        public string error = string.Empty;

        public class Param
        {
            public UserLobby userLobby;
        }

        public class UserLobby
        {
            /// <summary>
            /// The status field below is a plain int, so compare it with (int)Status.X. Unlike
            /// SlotInfo, UserLobby has no getter that casts it.
            /// </summary>
            public enum Status
            {
                HOLDING = 0, // ロビーのスロットがアキがない状態
                WAITING = 10,
                APPLIED = 20,
                CANCELED = 30,
                PLAYING = 100, // 同時にstatusにAPPLIEDが入り、戦闘中ではないタイミングで区別が付く
                ENDED = 200,
            }

            /// <summary>
            /// SlotInfo.IsHost compares a slot user's id with this value.
            /// </summary>
            public int hostUserId;
            public List<SlotInfo> slotInfos;
            public string token; // ws_apply.phpで使用
            public int status; // polling_roomで取得。遅延する可能性がある。

            public int stageId; // NOTE:　lobby配下に存在するが、フレームワーク側がundefinedを返すため修正
            public int level; // NOTE:　lobby配下に存在するが、フレームワーク側がundefinedを返すため修正
            public string wsHost;
            public List<int> wsPorts;

            public int expiredAt; // 有効期限

            public string iKey;
            public string lobbyId;
            public bool iNear;
            public string ninaSpeak;

            public SlotInfo GetUserInfoFromUserId(int userId)
            {
                // Throws if slotInfos is null. Slots with a null userInfo, as SlotInfo.Empty has,
                // are skipped. Returns null when no slot has that user.
                return slotInfos.Find(x => x.userInfo != null && x.userInfo.id == userId);
            }
        }

        public class SlotInfo
        {
            public enum Status
            {
                HOLDING = 0, // なにも入っていない
                WAITING = 10, //　ただいるだけ
                WAITING_FRIEND = 11, // フレンドを募集中
                WAITING_NEAR = 12, // 近場を募集中
                APPLIED = 20,
                SELECTED_PARTY = 30,
                /// <summary>
                /// Alias with the same value, 30. A switch cannot list both as cases, and ToString
                /// on 30 may print either name.
                /// </summary>
                SELECTED = SELECTED_PARTY, // 対戦でデッキを選んだ
                PREPARE_BATTLE = 40,
                WAIT_START_BATTLE = 50,
                DISCONNECT = 999 // 接続エラー
            }

            public int status;
            public int slotNum;
            public UserInfo userInfo;

            /// <summary>
            /// Builds a new instance on every read, so callers can edit it freely. slotNum keeps
            /// its default 0, and HOLDING is 0 as well.
            /// </summary>
            public static SlotInfo Empty {
                get {
                    var info = new SlotInfo();
                    info.status = (int)Status.HOLDING;
                    info.userInfo = null;
                    return info;
                }
            }

            /// <summary>
            /// Compares against the lobby held by CoopManager through the singleton, not against
            /// the RoomModel this slot came from. An empty slot or no current lobby gives false.
            /// </summary>
            public bool IsHost {
                get {
                    UserLobby lobby = Singleton<Tallafen.Coop.CoopManager>.I.UserLobby;
                    if (lobby != null && userInfo != null) {
                        return lobby.hostUserId == userInfo.id;
                    }
                    return false;
                }
            }
             

            /// <summary>
            /// A plain cast with no range check: an int with no named member, such as 5, comes back
            /// as an unnamed Status value.
            /// </summary>
            public Status GetStatus()
            {
                return (Status)status;
            }
        }

        #region RequestRoom

        /*
         * ロビーを作成し、ロビーを探した上で入るリクエスト
         */
        public class RequestSearchOrCreate
        {
            /// <summary>
            /// In each request class below, the two paths differ only in the coop/ or pvp/ prefix.
            /// </summary>
            public static string coopPath = "coop/search-or-create";

            public static string pvpPath = "pvp/search-or-create";
        }

        /*
         * ロビーの作成
         */
        public class RequestCreate
        {
            public static string coopPath = "coop/create";

            public static string pvpPath = "pvp/create";
        }

        /*
         * ロビーの更新
         */
        public class RequestUpdate
        {
            public static string coopPath = "coop/update";

            public static string pvpPath = "pvp/update";
        }

        /*
         * ロビーに入る
         */
        public class RequestJoin
        {
            public static string coopPath = "coop/apply";

            public static string pvpPath = "pvp/apply";
        }

        /*
         * ロビー情報再取得
         */
        public class RequestRoomInfo
        {
            public static string coopPath = "coop/server";

            public static string pvpPath = "pvp/server";
        }

        /*
         * ロビーを離脱するリクエスト
         */
        public class RequestLeave
        {
            public static string coopPath = "coop/cancel";

            public static string pvpPath = "pvp/cancel";
        }

        /*
         * ロビー内のクエストを選択する
         */
        public class RequestStageSelected
        {
            public static string coopPath = "coop/stage-selected";

            public static string pvpPath = "pvp/stage-selected";
        }

        /*
         * バトル準備開始
         */
        public class RequestPrepareBattle
        {
            /// <summary>
            /// coopPath equals BattleModel.RequestPrepareBattle.path, so a change to one needs the
            /// same change to the other.
            /// </summary>
            public static string coopPath = "coop/prepare";

            public static string pvpPath = "pvp/prepare";
        }

        /*
         * バトル開始リクエスト
         */
        public class RequestStartBattle
        {
            /// <summary>
            /// coopPath equals BattleModel.RequestStartBattle.path.
            /// </summary>
            public static string coopPath = "coop/start";
            public static string pvpPath = "pvp/start";
        }

        /*
         * ロビー選択状態に戻す
         */
        public class RequestLeaveReady
        {
            public static string coopPath = "coop/retire";
            public static string pvpPath = "pvp/retire";
        }


        /*
         * ユーザ情報
         */
        public class UserInfo
        {
            public int id;
            public string nm;
            public int lv;
            public string apl;
            public string lCN;
            public int lCI;
            public UserChara userChara;
            public string token;
            /// <summary>
            /// Starts as an empty list, so a freshly constructed UserInfo can be iterated without a
            /// null check.
            /// </summary>
            public List<UnitFolder> unitFolders = new List<UnitFolder>(); // 出撃ユニット
        }


        /*
         * ユーザキャラ情報
         */
        public class UserChara
        {
            public int id;
            public int cId;
            public int st;

            public int lv;
            public int evo;
            public int maxLv;
            public int exp;
            public int nExp;
            public int hp;
            public int atk;

            public Chara chara;

            public int ts;
            public bool locked;


            public Skill skill;
            public int sLv;
            public int sExp;
            public int nsExpc;
            public int esExp;
        }

        /*
         * キャラ情報
         */
        public class Chara
        {
            public int id;

            public string nm;
            public string desc;

            public int r;
            public int type;

            public int ml;
            public int me;
            public int ma;
            public int maxa;
            public int mh;
            public int maxh;

            public float spd;

            public int cIId;

            public string greets;
            public int mel;
            public CombineSkill csk;

            public int smaxLv;
        }

        public class CombineSkill
        {
            public int id;
            public string nm;
            public string desc;
            public int condition;
        }


        /*
         * スキル情報
         */
        public class Skill
        {
            public int id;
            public int lv;
            public int elv;
            public string nm;
            public string desc;
            public int effectType;
            public string range;
            public int duration;
            public int effectId;
            public int number;
            public int v1;
            public int v2;
            public int v3;
        }

        #endregion
    }
}
