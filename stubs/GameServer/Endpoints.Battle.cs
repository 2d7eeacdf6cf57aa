// Stand-in for the game's server: the battle endpoints. tutorial/battle answers the tutorial's fixed
// battle ({"userBattleCurrent": …}, the shape of LevelEditor.Level.SerializeImpl that BattleData reads,
// plus units[].ft_chara_id for TutorialController) from data/battle_tutorial.json, and each field's
// position data (bundle BattleFieldPosData/fpNNNNNNNNNN) and lightmap UV text (BattleLightmap/fNNNNNNNNNN_lightmap)
// from data/battle_fields.json; story/continue takes a continue's cookies from the player record; story/finish answers
// a story battle's result (data/quest-result.json); story/failed and story/result (a loss, a retire) are acknowledged.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		partial void RegisterBattle()
		{
			Handle("tutorial/battle", r => {
				if (!Known(r)) return Unknown();
				var battle = Data("battle_tutorial")[r.GetInt("id").ToString()];
				if (battle == null) return Error("バトルがありません。");
				return new JsonObject { ["userBattleCurrent"] = battle.DeepClone() };
			});

			// BattleUIContinue: a continue costs 5 cookies (myExt.gold); with fewer, "lackGold" sends the player to the cookie shop
			Handle("story/continue", r => {
				if (!Known(r)) return Unknown();
				var ext = Player.Record["myExt"];
				if ((int)ext["gold"] < 5) return new JsonObject { ["lackGold"] = true };
				ext["gold"] = (int)ext["gold"] - 5;
				return new JsonObject();
			});

			// BattleController.SendFailed: a lost story battle before the continue popup, which reads nothing of the reply
			Handle("story/failed", r => Known(r) ? new JsonObject() : Unknown());
			// BattleUIContinue.CloseBattle: the retired battle's stats, before the retire posts its result; the reply is not read
			Handle("story/result", r => Known(r) ? new JsonObject() : Unknown());

			// BattleController.SendData: a story battle's result, which BattleUIResultStory shows and QuestController routes by
			// (currentStage, clearType 0 lost / 1 cleared); a win adds data/quest-result.json's experience (baseExp a defeated
			// enemy, clearTimeExp) and mana (incentive.money) to the player, with the stage's first-clear bonus while the stage data has it uncleared
			Handle("story/finish", r => {
				if (!Known(r)) return Unknown();
				var stage = Data("quest")["stages"].AsArray().FirstOrDefault(s => "quest-" + s["id"] + "-" + s["level"] == r.Get("key"));
				if (stage == null) return Error("バトルがありません。");
				bool win = r.GetInt("result") == 1;
				var reward = Data("quest-result");
				int destroyed = win ? Data("quest-battle")["enemies"].AsArray().Count : 0;
				int destroyExp = destroyed * (int)reward["baseExp"], clearTimeExp = win ? (int)reward["clearTimeExp"] : 0;
				var my = Player.Record["my"];
				var result = new JsonObject {
					["currentStage"] = new JsonObject { ["chapterId"] = stage["chapterId"].DeepClone(), ["storyId"] = stage["storyId"].DeepClone(),
						["stageId"] = stage["id"].DeepClone(), ["level"] = stage["level"].DeepClone() },
					["clearType"] = win ? 1 : 0,
					["detail"] = new JsonObject { ["baseExp"] = reward["baseExp"].DeepClone(), ["destroyCount"] = destroyed, ["clearTime"] = r.GetInt("turn") / 5 },
					["destroyExp"] = destroyExp, ["clearTimeExp"] = clearTimeExp, ["mutualFollowExp"] = reward["mutualFollowExp"].DeepClone(),
					["etcExp"] = reward["etcExp"].DeepClone(), ["exp"] = destroyExp + clearTimeExp + (int)reward["etcExp"],
				};
				if (!win) return result;
				my["exp"] = (int)my["exp"] + (int)result["exp"];
				my["m"] = (int)my["m"] + (int)reward["incentive"]["money"];
				result["incentive"] = reward["incentive"].DeepClone();
				if (!(bool)stage["clearFlg"]) result["firstClear"] = reward["firstClear"].DeepClone();
				// a story's stage followed by an episode (QuestController plays it through story/play-episode)
				if ((bool?)stage["nextAutoPlay"] == true) result["nextAutoPlay"] = new JsonObject { ["chapterId"] = stage["chapterId"].DeepClone(),
					["storyId"] = stage["storyId"].DeepClone(), ["stageId"] = stage["id"].DeepClone(), ["level"] = stage["level"].DeepClone(), ["categoryId"] = 1 };
				return result;
			});

			// each field's bundles: its position data, and its lightmaps' UV text ("lightmap")
			foreach (var (id, field) in Data("battle_fields").AsObject())
			{
				string name = string.Format("fp{0:0000000000}", int.Parse(id));
				string pos = field["pos"].ToJsonString(), lightmap = (string)field["lightmap"];
				Handle("bundle/BattleFieldPosData/" + name, r => new JsonObject { [name] = pos });
				Handle(string.Format("bundle/BattleLightmap/f{0:0000000000}_lightmap", int.Parse(id)), r => new JsonObject { ["lightmap"] = lightmap });
			}
		}
	}
}
