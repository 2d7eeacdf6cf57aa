// Stand-in for the game's server: the endpoints of the quest screens (chapter/story list, stage list,
// helpers, quest music, clear times, the event top and the guerrilla list) and charm/get-user-charm and quest/start-battle, each answering in the shape the client's parsing code
// reads, from data/quest.json, data/quest-battle.json and the Player record.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		partial void RegisterQuest()
		{
			Handle("quest/get-quest-bgm", r => Known(r) ? new JsonObject { ["bgmId"] = Data("quest")["bgmId"].DeepClone() } : Unknown());

			// QuestListView.RequestChapterStoryList: every chapter and story, the quest's level bounds
			Handle("quest/chapter-story-list", r => {
				if (!Known(r)) return Unknown();
				var quest = Data("quest");
				return new JsonObject {
					["chapters"] = quest["chapters"].DeepClone(),
					["stories"] = quest["stories"].DeepClone(),
					["questMaxLevel"] = quest["questMaxLevel"].DeepClone(),
					["lastChapterId"] = quest["lastChapterId"].DeepClone(),
				};
			});

			Handle("quest/get-story-title", r => {
				if (!Known(r)) return Unknown();
				var story = Story(r.GetInt("storyId"));
				return story == null ? Error("ストーリーがありません。") : new JsonObject { ["title"] = story["title"].DeepClone() };
			});

			// QuestContext.SetStages: the stages of one story, every level
			Handle("quest/stage-list", r => {
				if (!Known(r)) return Unknown();
				if (Story(r.GetInt("storyId")) == null) return Error("ストーリーがありません。");
				return new JsonObject { ["stages"] = new JsonArray(Stages(r.GetInt("storyId")).Select(s => s.DeepClone()).ToArray()) };
			});

			// HelpUserListPopup: the helpers offered for a stage
			Handle("quest/stage-helpuser-list", r => Known(r) ? new JsonObject { ["helpUsers"] = Data("quest")["helpUsers"].DeepClone() } : Unknown());

			// ClearTimePopup: the clear-time records of a stage
			Handle("quest/clear-time", r => {
				if (!Known(r)) return Unknown();
				var stage = Data("quest")["stages"].AsArray().FirstOrDefault(s => (int)s["id"] == r.GetInt("stageId") && (int)s["level"] == r.GetInt("level"));
				return stage?["clearTime"] == null ? Error("記録がありません。") : new JsonObject { ["recordJson"] = stage["clearTime"].DeepClone() };
			});

			// EventListView.RequestEventData: the open event's top (its text and the player's result) and its stages
			Handle("event/top", r => {
				if (!Known(r)) return Unknown();
				var ev = Data("quest")["event"];
				return new JsonObject {
					["eventDescription"] = ev["eventDescription"].DeepClone(),
					["userResult"] = ev["userResult"].DeepClone(),
					["stages"] = new JsonArray(Stages((int)ev["storyId"]).Select(s => s.DeepClone()).ToArray()),
				};
			});

			// GuerrillaListView.RequestGuerrillaList: the open guerrillas, each as its guerrillaInfo
			Handle("guerrilla/guerrillas-list", r => Known(r) ? new JsonObject { ["guerrillaList"] = Data("quest")["guerrillas"].DeepClone() } : Unknown());

			// CharmShowButton (party screen): the charm the player wears; charms are never given here, so none
			Handle("charm/get-user-charm", r => Known(r) ? new JsonObject { ["isActive"] = false } : Unknown());

			// QuestManager.StartBattle: the stage's battle with the chosen deck (and helper) as own units
			Handle("quest/start-battle", r => {
				if (!Known(r)) return Unknown();
				var stage = Data("quest")["stages"].AsArray().FirstOrDefault(s => (int)s["id"] == r.GetInt("stageId") && (int)s["level"] == r.GetInt("level"));
				if (stage == null || (bool)stage["lockFlg"]) return Error("このステージはまだ遊べません。");
				// a stage's stamina: the player's mana (my.m) must cover it
				if ((int?)stage["mana"] > (int)Player.Record["my"]["m"]) return Error("マナが足りません。");
				var deck = Player.Record["userDecks"].AsArray().FirstOrDefault(d => (int)d["id"] == r.GetInt("deckNum"));
				if (deck == null) return Error("デッキがありません。");
				var battle = Data("quest-battle").AsObject();
				var positions = battle["ownPositions"].AsArray();
				var units = new JsonArray();
				foreach (var slot in deck["units"].AsArray())
				{
					var uc = Player.Record["userCharas"].AsArray().FirstOrDefault(c => (int)c["id"] == (int)slot["ucId"]);
					if (uc != null) units.Add(OwnUnit(uc, positions[units.Count], 0, units.Count + 1));
				}
				var helper = Data("quest")["helpUsers"].AsArray().FirstOrDefault(h => (int)h["id"] == r.GetInt("friendUserId"));
				if (helper != null) units.Add(OwnUnit(helper["userChara"], positions[units.Count], (int)helper["id"], units.Count + 1));
				foreach (var enemy in battle["enemies"].AsArray()) units.Add(enemy.DeepClone());
				// the chosen item goes into the battle (BattleData's "item") and one of it is used
				var item = Player.Record["userItems"].AsArray().FirstOrDefault(i => (int)i["id"] == r.GetInt("userItemId") && (int)i["num"] > 0);
				if (item != null)
				{
					item["num"] = (int)item["num"] - 1;
					battle["item"] = new JsonObject { ["side"] = 1, ["id"] = item["iId"].DeepClone(), ["type"] = item["item"]["type"].DeepClone(),
						["value"] = item["item"]["value"].DeepClone(), ["time"] = item["item"]["time"].DeepClone(), ["nm"] = item["item"]["nm"].DeepClone(), ["desc"] = item["item"]["desc"].DeepClone() };
				}
				// an account's own battle values over the shared ones (the short clock of the accounts that lose by time)
				foreach (var (name, value) in Player.Record["battle"]?.AsObject() ?? new JsonObject()) battle[name] = value.DeepClone();
				battle.Remove("ownPositions");
				battle.Remove("enemies");
				battle["units"] = units;
				// the battle's key names its stage, which story/finish answers for
				battle["key"] = "quest-" + stage["id"] + "-" + stage["level"];
				battle["stageId"] = (int)stage["id"];
				battle["level"] = (int)stage["level"];
				battle["title"] = (string)(Story((int)stage["storyId"])?["title"] ?? stage["title"]);
				battle["subTitle"] = (string)stage["title"];
				return new JsonObject { ["userBattleCurrent"] = battle };
			});
		}

		private JsonNode Story(int storyId)
		{
			return Data("quest")["stories"].AsArray().FirstOrDefault(s => (int)s["id"] == storyId);
		}

		private IEnumerable<JsonNode> Stages(int storyId)
		{
			return Data("quest")["stages"].AsArray().Where(s => (int)s["storyId"] == storyId);
		}

		/// <summary>A user chara as a battle unit of the own side (LevelEditor unit keys); a helper's carries its user id; startNum is its sortie slot.</summary>
		private JsonObject OwnUnit(JsonNode userChara, JsonNode pos, int helperUserId, int startNum)
		{
			var chara = userChara["chara"];
			int type = (int)chara["type"];
			var unit = Player.Record["userUnit"].AsArray().FirstOrDefault(u => (int)u["type"] == type);
			return new JsonObject {
				["side"] = 1, ["x"] = pos["x"].DeepClone(), ["y"] = pos["y"].DeepClone(),
				["hp"] = userChara["hp"].DeepClone(), ["atk"] = userChara["atk"].DeepClone(),
				["spd"] = unit?["ut"]?["spd"]?.DeepClone() ?? 1, ["t"] = type, ["tLv"] = unit != null ? (int)unit["level"] : 1,
				["isFriend"] = helperUserId != 0 ? 1 : 0, ["uId"] = helperUserId,
				["cId"] = chara["id"].DeepClone(), ["cLv"] = userChara["lv"].DeepClone(), ["CI"] = chara["cIId"].DeepClone(),
				["CR"] = chara["r"].DeepClone(), ["CT"] = type, ["cNm"] = chara["nm"].DeepClone(), ["cV"] = chara["id"].DeepClone(),
				["ucId"] = helperUserId != 0 ? 0 : (int)userChara["id"], ["eId"] = 0, ["boss"] = 0, ["combineId"] = "", ["startNum"] = startNum,
			};
		}
	}
}
