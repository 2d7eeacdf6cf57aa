// Stand-in for the game's server: the endpoints of the unit screens (decks, the box, growth), each
// answering in the shape the client's parsing code reads, from the Player record: the decks the
// client edits are the "userDecks" it reads back.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		partial void RegisterUnit()
		{
			// DetailView.OnTouchDecideButton: N (deck), uNo (slot), ucId (the player's chara) → the decks; a chara from
			// another slot of the deck changes places with the one it replaces
			Handle("deck/edit-unit", r => {
				if (!Known(r)) return Unknown();
				var deck = Deck(r.GetInt("N"));
				var unit = deck?["units"].AsArray().FirstOrDefault(u => (int)u["uNo"] == r.GetInt("uNo"));
				if (unit == null) return Error("編成できません。");
				int ucId = r.GetInt("ucId");
				if (ucId != 0 && !Player.Record["userCharas"].AsArray().Any(c => (int)c["id"] == ucId)) return Error("キャラがいません。");
				var other = ucId == 0 ? null : deck["units"].AsArray().FirstOrDefault(u => (int)u["ucId"] == ucId);
				if (other != null) other["ucId"] = (int)unit["ucId"];
				unit["ucId"] = ucId;
				return new JsonObject { ["userDecks"] = Player.Model("userDecks") };
			});

			// PartyView.OnTouchChangeMainDeck: N (deck) becomes the main deck, the player's "dN"
			Handle("deck/change-deck", r => {
				if (!Known(r)) return Unknown();
				if (Deck(r.GetInt("N")) == null) return Error("デッキがありません。");
				Player.Record["my"]["dN"] = r.GetInt("N");
				return new JsonObject { ["success"] = true };
			});

			// TopView.OnTouchSubmitMaxCharaButton: the box grows by 5 for 5 cookies, up to 200
			Handle("chara/add-max-user-chara-count", r => {
				if (!Known(r)) return Unknown();
				var my = Player.Record["my"];
				var myExt = Player.Record["myExt"];
				if ((int)my["maxUc"] + 5 > 200) return Error("これ以上増やせません。");
				if ((int)myExt["gold"] < 5) return Error("クッキーが足りません。");
				myExt["gold"] = (int)myExt["gold"] - 5;
				my["maxUc"] = (int)my["maxUc"] + 5;
				return new JsonObject { ["success"] = true };
			});

			// EnhancementView.OnTouchCompoStartButton: ucId (the base) takes materialUcId's experience
			// (data/screens_unit.json: per level of the material) and levels up each nExp, and a material of the same
			// skill raises the base's skill a level (sLv, up to the skill's maxLv); the material leaves the box and the
			// decks; the changed charas go back
			Handle("chara/compo", r => {
				if (!Known(r)) return Unknown();
				var userCharas = Player.Record["userCharas"].AsArray();
				var baseChara = userCharas.FirstOrDefault(c => (int)c["id"] == r.GetInt("ucId"));
				var material = userCharas.FirstOrDefault(c => (int)c["id"] == r.GetInt("materialUcId"));
				if (baseChara == null || material == null || baseChara == material) return Error("合成できません。");
				Grow(baseChara, (int)material["lv"] * (int)Data("screens_unit")["compoExpPerLevel"]);
				var skill = baseChara["skill"];
				if (skill != null && (int?)material["skill"]?["id"] == (int)skill["id"] && (int)baseChara["sLv"] < (int)skill["maxLv"])
				{
					baseChara["sLv"] = (int)baseChara["sLv"] + 1;
					skill["lv"] = (int)baseChara["sLv"];
				}
				userCharas.Remove(material);
				foreach (var unit in Player.Record["userDecks"].AsArray().SelectMany(d => d["units"].AsArray()))
					if ((int)unit["ucId"] == r.GetInt("materialUcId")) unit["ucId"] = 0;
				return new JsonObject { ["userCharas"] = new JsonArray(baseChara.DeepClone()) };
			});

			// CharaInject.InjectEnd: ucId takes iExp of the player's stored chara exp ("ce") and levels up each
			// nExp, as compose does; the changed chara goes back
			Handle("chara/inject", r => {
				if (!Known(r)) return Unknown();
				var my = Player.Record["my"];
				var chara = Player.Record["userCharas"].AsArray().FirstOrDefault(c => (int)c["id"] == r.GetInt("ucId"));
				int iExp = r.GetInt("iExp");
				if (chara == null || iExp <= 0 || iExp > (int)my["ce"]) return Error("経験値が足りません。");
				my["ce"] = (int)my["ce"] - iExp;
				Grow(chara, iExp);
				return new JsonObject { ["userCharas"] = new JsonArray(chara.DeepClone()) };
			});

			// CharaInject.Init: the experience needed in each level, at 20/40/60/80/100 % (data/screens_unit.json, the same
			// for every level, as compose counts nExp)
			Handle("chara/get-chara-exp-map", r => {
				if (!Known(r)) return Unknown();
				var map = new JsonObject();
				for (int lv = 1; lv < 100; lv++) map[lv.ToString()] = Data("screens_unit")["charaExpMap"].DeepClone();
				return new JsonObject { ["charaExpMap"] = map };
			});

			// CorrectionListView: every chara of the catalog (data/screens_unit.json) with its type and rarity (the list's
			// filters), and "id" where the player has one
			Handle("chara/collection", r => {
				if (!Known(r)) return Unknown();
				var userCharas = Player.Record["userCharas"].AsArray();
				var collections = new JsonArray();
				foreach (var chara in Data("screens_unit")["collection"].AsArray())
				{
					var owned = userCharas.FirstOrDefault(c => (int)c["chara"]["id"] == (int)chara["id"]);
					var entry = new JsonObject { ["cId"] = (int)chara["id"], ["chara"] = chara.DeepClone() };
					if (owned != null) entry["id"] = (int)owned["id"];
					collections.Add(entry);
				}
				return new JsonObject { ["collections"] = collections };
			});

			// PartyView.UpdateDeckName: deckName, deckNum → success, newDeckName and the decks
			Handle("deck/editdeckname", r => {
				if (!Known(r)) return Unknown();
				var deck = Deck(r.GetInt("deckNum"));
				string name = r.Get("deckName", "");
				if (deck == null || name.Length == 0 || name.Length > 12) return Error("パーティ名を変更できません。");
				deck["nm"] = name;
				return new JsonObject { ["success"] = true, ["newDeckName"] = name, ["userDecks"] = Player.Model("userDecks") };
			});
		}

		private JsonNode Deck(int number)
		{
			return Player.Record["userDecks"].AsArray().FirstOrDefault(d => (int)d["id"] == number);
		}

		// The chara takes exp and levels up each nExp, up to its maxLv
		private static void Grow(JsonNode chara, int exp)
		{
			exp += (int)chara["exp"];
			int lv = (int)chara["lv"];
			while (exp >= (int)chara["nExp"] && lv < (int)chara["maxLv"]) { exp -= (int)chara["nExp"]; lv++; }
			chara["lv"] = lv;
			chara["exp"] = lv < (int)chara["maxLv"] ? exp : 0;
		}
	}
}
