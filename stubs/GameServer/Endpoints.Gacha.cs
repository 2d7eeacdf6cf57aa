// Stand-in for the game's server: the gacha draws (GachaController.DrawSingleAction / DrawPackAction).
// A draw costs the lottery's singleCost or packCost in cookies (myExt.gold), picks its charas from
// that lottery in data/screens_gacha.json, adds them (as data/gacha_draw.json's new user chara) to
// the player's userCharas and answers them in the shape DrawSingleData / DrawPackData read, with
// the next "abc" token. The tutorial's free draw (tutorial/gacha) picks from data/gacha_draw.json.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		partial void RegisterGacha()
		{
			Handle("gacha/draw-cookie", r => Draw(r, "cookies", 1));
			Handle("gacha/draw-scenario", r => Draw(r, "scenarios", 1));
			Handle("gacha/draw-cookie-pack", r => Draw(r, "cookies", 11));
			Handle("gacha/draw-cookie-pack-scenario", r => Draw(r, "scenarios", 11));
			// TutorialGachaController.DrawTutorialGacha: the tutorial's draw, free, one of data/gacha_draw.json's "tutorial" charas
			Handle("tutorial/gacha", r => {
				if (!Known(r)) return Unknown();
				var charas = Data("gacha_draw")["tutorial"].AsArray();
				return new JsonObject { ["chara"] = AddUserChara(charas[Random.Shared.Next(charas.Count)]).DeepClone() };
			});
		}

		private JsonNode Draw(Request r, string list, int count)
		{
			if (!Known(r)) return Unknown();
			var data = Data("screens_gacha");
			var gacha = data[list].AsArray().FirstOrDefault(g => (int)g["id"] == r.GetInt("id"));
			if (gacha == null) return Error("この召喚は終了しました。");
			int cost = (int)gacha[count == 1 ? "singleCost" : "packCost"];
			var myExt = Player.Record["myExt"];
			if ((int)myExt["gold"] < cost) return Error("クッキーが足りません。");
			myExt["gold"] = (int)myExt["gold"] - cost;

			var charas = gacha["charas"].AsArray();
			var drawn = new JsonArray();
			for (int i = 0; i < count; i++)
			{
				drawn.Add(AddUserChara(charas[Random.Shared.Next(charas.Count)]).DeepClone());
			}
			var reply = new JsonObject { ["id"] = (int)gacha["id"], ["type"] = (int)gacha["type"], ["abc"] = Guid.NewGuid().ToString("N") };
			if (count == 1) reply["chara"] = drawn[0].DeepClone();
			else reply["charas"] = drawn;
			return reply;
		}

		// a new user chara of that chara (data/gacha_draw.json's), added to the player's
		private JsonNode AddUserChara(JsonNode chara)
		{
			var userCharas = Player.Record["userCharas"].AsArray();
			var userChara = Data("gacha_draw")["userChara"].DeepClone().AsObject();
			userChara["id"] = userCharas.Max(c => (int)c["id"]) + 1;
			userChara["chara"] = chara.DeepClone();
			userCharas.Add(userChara);
			return userChara;
		}
	}
}
