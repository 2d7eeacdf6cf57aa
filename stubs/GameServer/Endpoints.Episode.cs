// Stand-in for the game's server: the debug endpoints of the debug simulator (SimuController): a stage's enemies
// and charas' parameters at a level, from data/debug.json. (episode/show is in Endpoints.cs, from data/episodes.json.)
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		partial void RegisterEpisode()
		{
			// SimuController "update stage data": the stage's enemies {t, mHp, atk, hp}; a stage with none gives none
			Handle("debug/stageparam", r => new JsonObject {
				["enemies"] = Data("debug")["stages"][r.Get("stageId") + "/" + r.Get("level")]?.DeepClone() ?? new JsonArray(),
			});

			// SimuController "update member status": each asked chara (charaId1..5, level1..5) that exists, at its level
			Handle("debug/charaparam", r => {
				var charas = new JsonArray();
				var seen = new HashSet<string>();
				for (int i = 1; i <= 5; i++)
				{
					string id = r.Get("charaId" + i, "");
					var chara = Data("debug")["charas"][id];
					if (chara == null || !seen.Add(id)) continue;
					int level = Math.Max(1, r.GetInt("level" + i, 1));
					charas.Add(new JsonObject {
						["charaId"] = int.Parse(id), ["type"] = (int)chara["type"],
						["maxHp"] = (int)chara["maxHp"] + (int)chara["maxHpPerLevel"] * (level - 1),
						["attack"] = (int)chara["attack"] + (int)chara["attackPerLevel"] * (level - 1),
					});
				}
				return new JsonObject { ["charas"] = charas };
			});
		}
	}
}
