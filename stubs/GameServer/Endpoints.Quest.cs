// Stand-in for the game's server: the endpoints of the quest screens (chapter/story list, stage list,
// helpers, quest music, clear times, the event top and the guerrilla list), the charms, quest/start-battle and a stage's next episode (story/play-episode), each answering in the shape the client's parsing code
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

			// QuestController.PlayNextAutoPlay: the episode after a stage (its "nextEpisode"); on the story's last stage the story
			// is cleared (clearType 2) and its cookies given, which the story-clear window shows
			Handle("story/play-episode", r => {
				if (!Known(r)) return Unknown();
				var stage = Data("quest")["stages"].AsArray().FirstOrDefault(s => (int)s["id"] == r.GetInt("stageId") && (int)s["level"] == r.GetInt("level"));
				var episode = stage?["nextEpisode"];
				if (episode == null) return new JsonObject { ["playable"] = false };
				bool last = (bool?)stage["lastStageInStory"] == true;
				int cookies = last ? (int)episode["givenCookieNum"] : 0;
				Player.Record["myExt"]["gold"] = (int)Player.Record["myExt"]["gold"] + cookies;
				var story = Story((int)stage["storyId"]);
				return new JsonObject {
					["playable"] = true, ["givenCookieNum"] = cookies, ["sectionId"] = episode["sectionId"].DeepClone(), ["episodeNo"] = episode["episodeNo"].DeepClone(),
					["storyTitle"] = story["title"].DeepClone(), ["storyNo"] = story["no"].DeepClone(), ["clearType"] = last ? 2 : 1, ["isLastStageInStory"] = last,
					["result"] = new JsonObject { ["currentStage"] = new JsonObject { ["chapterId"] = stage["chapterId"].DeepClone(), ["storyId"] = stage["storyId"].DeepClone(),
						["stageId"] = stage["id"].DeepClone(), ["level"] = stage["level"].DeepClone() }, ["clearType"] = last ? 2 : 1 },
				};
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

			// GuerrillaListView.RequestGuerrillaList: the open guerrillas, each as its guerrillaInfo (open for its "hours" from now) and its stages (the level list's)
			Handle("guerrilla/guerrillas-list", r => {
				if (!Known(r)) return Unknown();
				return new JsonObject { ["guerrillaList"] = new JsonArray(Data("quest")["guerrillas"].AsArray().Select(g => {
					var info = g["guerrillaInfo"].DeepClone().AsObject();
					info["expiredAt"] = DateTime.Now.AddHours((int)g["hours"]).ToString("yyyy-MM-dd HH:mm:ss");
					return (JsonNode)new JsonObject { ["guerrillaInfo"] = info, ["stages"] = new JsonArray(Stages((int)info["id"]).Select(s => s.DeepClone()).ToArray()) };
				}).ToArray()) };
			});

			// CharmShowButton (party screen): the charm the player wears (the player record's "userCharm"), until its end time
			Handle("charm/get-user-charm", r => {
				if (!Known(r)) return Unknown();
				var worn = Player.Record["userCharm"];
				return worn == null ? new JsonObject { ["isActive"] = false } : new JsonObject { ["isActive"] = true, ["endTime"] = worn["endTime"].DeepClone() };
			});

			// CharmList: the charms (data/quest.json), each with the player's state
			Handle("charm/get-charm-list", r => Known(r) ? new JsonObject { ["charms"] = CharmStates(true), ["useMessage"] = Data("quest")["charmUseMessage"].DeepClone() } : Unknown());

			// CharmSelect.UseItem: a charm costs its price in cookies (myExt.gold) and is worn for its hours; the list's new states
			Handle("charm/use-charm", r => {
				if (!Known(r)) return Unknown();
				var charm = Data("quest")["charms"].AsArray().FirstOrDefault(c => (int)c["id"] == r.GetInt("itemId"));
				if (charm == null) return Error("お札がありません。");
				if (!Pay("gold", (int)charm["price"])) return Error("クッキーが足りません。");
				Player.Record["userCharm"] = new JsonObject { ["id"] = (int)charm["id"], ["endTime"] = DateTime.Now.AddHours((int)charm["hours"]).ToString("yyyy-MM-dd HH:mm:ss") };
				return new JsonObject { ["userCharm"] = CharmStates(false) };
			});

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
					if (uc != null) units.Add(OwnUnit(uc, positions[units.Count], 0, units.Count + 1, battle));
				}
				var helper = Data("quest")["helpUsers"].AsArray().FirstOrDefault(h => (int)h["id"] == r.GetInt("friendUserId"));
				if (helper != null) units.Add(OwnUnit(helper["userChara"], positions[units.Count], (int)helper["id"], units.Count + 1, battle));
				foreach (var enemy in battle["enemies"].AsArray()) units.Add(enemy.DeepClone());
				// the chosen item goes into the battle (BattleData's "item") and one of it is used
				var item = Player.Record["userItems"].AsArray().FirstOrDefault(i => (int)i["id"] == r.GetInt("userItemId") && (int)i["num"] > 0);
				if (item != null)
				{
					item["num"] = (int)item["num"] - 1;
					battle["item"] = new JsonObject { ["side"] = 1, ["id"] = item["iId"].DeepClone(), ["type"] = item["item"]["type"].DeepClone(),
						["value"] = item["item"]["value"].DeepClone(), ["time"] = item["item"]["time"].DeepClone(), ["nm"] = item["item"]["nm"].DeepClone(), ["desc"] = item["item"]["desc"].DeepClone() };
				}
				// a stage's own battle values (the guerrilla's 中級: a shorter clock), then an account's (the short clock of the accounts that lose by time)
				foreach (var (name, value) in stage["battle"]?.AsObject() ?? new JsonObject()) battle[name] = value.DeepClone();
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
				// the quest tutorial (401) guides the player to this sortie, its last step; no client call reports it, so it is recorded here
				if ((int)Player.Model("my")["tuId"] == 401) Player.CompleteTutorial(401);
				return new JsonObject { ["userBattleCurrent"] = battle };
			});
		}

		/// <summary>Each charm's state for CharmSelect (isActive, userTime), with its catalog entry where whole.</summary>
		private JsonArray CharmStates(bool whole)
		{
			var worn = Player.Record["userCharm"];
			return new JsonArray(Data("quest")["charms"].AsArray().Select(c => {
				var state = whole ? c.DeepClone().AsObject() : new JsonObject();
				bool active = worn != null && (int)worn["id"] == (int)c["id"];
				state["isActive"] = active;
				if (active) state["userTime"] = worn["endTime"].DeepClone();
				return (JsonNode)state;
			}).ToArray());
		}

		private JsonNode Story(int storyId)
		{
			return Data("quest")["stories"].AsArray().FirstOrDefault(s => (int)s["id"] == storyId);
		}

		private IEnumerable<JsonNode> Stages(int storyId)
		{
			return Data("quest")["stages"].AsArray().Where(s => (int)s["storyId"] == storyId);
		}

		/// <summary>A user chara as a battle unit of the own side (LevelEditor unit keys); a helper's carries its user id; startNum is its sortie slot;
		/// its skill ("sk") is the battle's skill of the chara's skill id and level; its voice type ("cV", BattleVoice.VoiceType) is a chara's (2).</summary>
		private JsonObject OwnUnit(JsonNode userChara, JsonNode pos, int helperUserId, int startNum, JsonNode battle)
		{
			var skill = userChara["skill"];
			var sk = skill?["id"] == null ? null : battle["skills"]?.AsArray().FirstOrDefault(s => (int)s["id"] == (int)skill["id"] && (int)s["lv"] == ((int?)skill["lv"] ?? 1));
			var chara = userChara["chara"];
			int type = (int)chara["type"];
			var unit = Player.Record["userUnit"].AsArray().FirstOrDefault(u => (int)u["type"] == type);
			var own = new JsonObject {
				["side"] = 1, ["x"] = pos["x"].DeepClone(), ["y"] = pos["y"].DeepClone(),
				["hp"] = userChara["hp"].DeepClone(), ["atk"] = userChara["atk"].DeepClone(),
				["spd"] = unit?["ut"]?["spd"]?.DeepClone() ?? 1, ["t"] = type, ["tLv"] = unit != null ? (int)unit["level"] : 1,
				["isFriend"] = helperUserId != 0 ? 1 : 0, ["uId"] = helperUserId,
				["cId"] = chara["id"].DeepClone(), ["cLv"] = userChara["lv"].DeepClone(), ["CI"] = chara["cIId"].DeepClone(),
				["CR"] = chara["r"].DeepClone(), ["CT"] = type, ["cNm"] = chara["nm"].DeepClone(), ["cV"] = 2,
				["ucId"] = helperUserId != 0 ? 0 : (int)userChara["id"], ["eId"] = 0, ["boss"] = 0, ["combineId"] = "", ["startNum"] = startNum,
			};
			if (sk != null) own["sk"] = sk.DeepClone();
			// the chara's combine skill (BattleData reads it as "csk")
			if (chara["csk"] != null) own["csk"] = chara["csk"].DeepClone();
			return own;
		}
	}
}
