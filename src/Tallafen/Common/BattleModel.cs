/*
 * Holds the co-op battle endpoint paths as static strings, one nested class per request: prepare,
 * start and result. The prepare and start paths match RoomModel's coopPath values.
 */
using Tallafen.Quest;
using Tallafen.Battle;
using UnityEngine;

namespace Tallafen.Common
{
    public class BattleModel : BaseModel
    {
        #region RequestRoom

        /*
         * バトル準備開始
         */
        public class RequestPrepareBattle
        {
            public static string path = "coop/prepare";
        }

        /*
         * バトル開始リクエスト
         */
        public class RequestStartBattle
        {
            public static string path = "coop/start";
        }

        /*
         * バトル終了リクエスト
         */
        public class RequestResultBattle
        {
            public static string path = "coop/result";
        }

        #endregion
    }
}
