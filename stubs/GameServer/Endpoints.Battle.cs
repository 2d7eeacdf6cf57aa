// Stand-in for the game's server: the battle endpoints. tutorial/battle answers the tutorial's fixed
// battle ({"userBattleCurrent": …}, the shape of LevelEditor.Level.SerializeImpl that BattleData reads,
// plus units[].ft_chara_id for TutorialController) from data/battle_tutorial.json, and each field's
// position data (bundle BattleFieldPosData/fpNNNNNNNNNN) and lightmap UV text (BattleLightmap/fNNNNNNNNNN_lightmap)
// from data/battle_fields.json; story/continue takes a continue's cookies from the player record.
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
