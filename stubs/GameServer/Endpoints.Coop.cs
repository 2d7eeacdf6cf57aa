// Stand-in for the game's server: the co-op/PvP lobby endpoints (pvp/status, pvp/create, pvp/apply,
// pvp/search-or-create, pvp/server, pvp/cancel, pvp/retire) in the RoomModel shape that CoopManager reads, and the room's battle
// (pvp/prepare, pvp/start: data/pvp-battle.json in BattleData's shape; pvp/use-golem; pvp/finish: the result and each player's PvP record). A lobby's id is its room
// code (five digits, in order from 10001); its members meet on the WebSocket relay (Relay.cs) at wsHost.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		private readonly Dictionary<string, JsonObject> m_Lobbies = new Dictionary<string, JsonObject>();
		private int m_NextLobby = 10001;

		partial void RegisterCoop()
		{
			Handle("pvp/status", r => Known(r) ? new JsonObject { ["pvpUserStatus"] = PvPStatus(Player).DeepClone() } : Unknown());
			Handle("pvp/create", r => Known(r) ? Lobby(NewLobby(r, r.GetInt("playerNum", 2))) : Unknown());
			// a random match: the first waiting random lobby with a free slot, else a new one with this player as host
			Handle("pvp/search-or-create", r => {
				if (!Known(r)) return Unknown();
				var lobby = m_Lobbies.Values.FirstOrDefault(l => (bool?)l["random"] == true && l["slotInfos"].AsArray().Any(s => s["userInfo"] == null));
				if (lobby != null && Seat(lobby, Player.Id + "-" + lobby["lobbyId"])) return Lobby(lobby);
				lobby = NewLobby(r, 2);
				lobby["random"] = true;
				return Lobby(lobby);
			});
			Handle("pvp/apply", r => {
				if (!Known(r)) return Unknown();
				if (!m_Lobbies.TryGetValue(r.Get("lobbyId", ""), out var lobby)) return Error("その番号の部屋はありません。");
				if (!Seat(lobby, Player.Id + "-" + r.Get("lobbyId"))) return Error("部屋が満員です。");
				return Lobby(lobby);
			});
			Handle("pvp/server", r => Known(r) ? Lobby(m_Lobbies.Values.FirstOrDefault(l => (int)l["hostUserId"] == r.GetInt("hostUserId"))) : Unknown());
			// leaving the lobby, or the battle's ready screen (CoopManager.LeaveReady): the player's seat is freed
			Endpoint leave = r => {
				if (!Known(r)) return Unknown();
				if (m_Lobbies.TryGetValue(r.Get("lobbyId", ""), out var lobby))
				{
					foreach (var slot in lobby["slotInfos"].AsArray().Where(s => (int?)s["userInfo"]?["id"] == Player.Id).ToList())
					{
						slot["status"] = 0;
						slot.AsObject().Remove("userInfo");
					}
					if ((int)lobby["hostUserId"] == Player.Id) m_Lobbies.Remove(r.Get("lobbyId"));
				}
				return new JsonObject { ["result"] = new JsonObject() };
			};
			Handle("pvp/cancel", leave);
			Handle("pvp/retire", leave);
			// the battle of the room: the host (pvp/prepare) plays side 1, the guest (pvp/start) side 2
			Handle("pvp/prepare", r => PvPBattle(r, 1));
			Handle("pvp/start", r => PvPBattle(r, 2));
			// the start from the battle's ready screen (PvPUiReady.UseGolem): no error or message, so the sortie goes on
			Handle("pvp/use-golem", r => Known(r) ? new JsonObject() : Unknown());
			// the battle's end (result 1 win, 2 draw, 0 lose): the player's record counted, and what BattleUIResultPvp reads
			Handle("pvp/finish", r => {
				if (!Known(r)) return Unknown();
				var status = PvPStatus(Player);
				bool win = r.GetInt("result") == 1;
				status["totalBattleCount"] = (int)status["totalBattleCount"] + 1;
				status["totalWinCount"] = (int)status["totalWinCount"] + (win ? 1 : 0);
				status["consecutiveVictories"] = win ? (int)status["consecutiveVictories"] + 1 : 0;
				status["maxConsecutiveVictories"] = Math.Max((int)status["maxConsecutiveVictories"], (int)status["consecutiveVictories"]);
				Player target;
				lock (m_Players) m_Players.TryGetValue(Player.Record["pvpTargetId"]?.ToString() ?? "", out target);
				return new JsonObject { ["exp"] = 0, ["etcExpFlg"] = "0", ["pvpUserStatus"] = status.DeepClone(),
					["targetMy"] = target?.Model("my"), ["targetPvpUserStatus"] = target != null ? PvPStatus(target).DeepClone() : null };
			});
		}

		/// <summary>The player's PvP record (pvp/status), kept in its record from the first ask.</summary>
		private static JsonObject PvPStatus(Player player)
		{
			return (player.Record["pvpUserStatus"] ??= new JsonObject {
				["totalBattleCount"] = 0, ["maxConsecutiveVictories"] = 0, ["consecutiveVictories"] = 0,
				["totalWinCount"] = 0, ["dayConsecutiveVictories"] = 0, ["connectionLevel"] = 0 }).AsObject();
		}

		/// <summary>A new lobby (its id the next room code) with this player as its host in the first slot.</summary>
		private JsonObject NewLobby(Request r, int playerNum)
		{
			var lobby = new JsonObject {
				["hostUserId"] = Player.Id, ["lobbyId"] = (m_NextLobby++).ToString(), ["token"] = r.Get("token"),
				["status"] = 10, ["stageId"] = r.GetInt("stageId"), ["level"] = r.GetInt("level"),
				["wsHost"] = "ws://127.0.0.1:" + Port + "/relay", ["wsPorts"] = new JsonArray(Port), ["ninaSpeak"] = "",
				["slotInfos"] = new JsonArray(Enumerable.Range(0, playerNum).Select(i => (JsonNode)new JsonObject { ["status"] = 0, ["slotNum"] = i }).ToArray()),
			};
			Seat(lobby, r.Get("token"));
			m_Lobbies[(string)lobby["lobbyId"]] = lobby;
			return lobby;
		}

		/// <summary>data/pvp-battle.json as one player sees it: its own side, each side's units its player's.</summary>
		private JsonNode PvPBattle(Request r, int side)
		{
			if (!Known(r)) return Unknown();
			var lobby = m_Lobbies.Values.FirstOrDefault(l => (int)l["hostUserId"] == r.GetInt("hostUserId"));
			if (lobby == null) return Error("部屋がありません。");
			var players = lobby["slotInfos"].AsArray().Select(s => (int?)s["userInfo"]?["id"] ?? 0).ToArray();
			var battle = Data("pvp-battle").AsObject();
			battle["ownSide"] = side;
			Player.Record["pvpTargetId"] = players[2 - side];
			foreach (var unit in battle["units"].AsArray()) unit["uId"] = players[(int)unit["side"] - 1];
			battle["hostPvpUserStatus"]["userId"] = players[0];
			battle["clientPvpUserStatus"]["userId"] = players[1];
			return new JsonObject { ["userBattleCurrent"] = battle };
		}

		/// <summary>The player in the lobby's first free slot, under that relay token; false when it is full.</summary>
		private bool Seat(JsonObject lobby, string token)
		{
			var slot = lobby["slotInfos"].AsArray().FirstOrDefault(s => s["userInfo"] == null);
			if (slot == null) return false;
			var my = Player.Record["my"];
			slot["status"] = 20;
			slot["userInfo"] = new JsonObject { ["id"] = Player.Id, ["nm"] = Player.Name, ["lv"] = my["lv"]?.DeepClone(), ["token"] = token,
				["userChara"] = Player.Model("my")["lC"]?.DeepClone() };
			return true;
		}

		private static JsonObject Lobby(JsonObject lobby)
		{
			return new JsonObject { ["result"] = new JsonObject { ["userLobby"] = lobby?.DeepClone() } };
		}
	}
}
