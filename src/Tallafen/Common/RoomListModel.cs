/*
 * Lobby search model. result.lobbies starts as an empty UserLobby list, and RequestSearch holds
 * the coop and pvp search paths plus the questId, lat, lon and hash request fields.
 */
using System.Collections.Generic;
using Tallafen.Quest;

namespace Tallafen.Common
{
    public class RoomListModel : BaseModel
    {
        public Param result = new Param();

        public class Param
        {
            public List<RoomModel.UserLobby> lobbies = new List<RoomModel.UserLobby>();
        }

        public class RequestSearch
        {
            public static string coopPath = "coop/search";

            public static string pvpPath = "pvp/search";

            public int questId;
            public int lat;
            public int lon;

            public int hash;
        }
    }
}
