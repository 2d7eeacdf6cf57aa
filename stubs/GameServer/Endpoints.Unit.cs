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
			// DetailView.OnTouchDecideButton: N (deck), uNo (slot), ucId (the player's chara) → the decks
			Handle("deck/edit-unit", r => {
				if (!Known(r)) return Unknown();
				var deck = Deck(r.GetInt("N"));
				var unit = deck?["units"].AsArray().FirstOrDefault(u => (int)u["uNo"] == r.GetInt("uNo"));
				if (unit == null) return Error("編成できません。");
				int ucId = r.GetInt("ucId");
				if (ucId != 0 && !Player.Record["userCharas"].AsArray().Any(c => (int)c["id"] == ucId)) return Error("キャラがいません。");
				unit["ucId"] = ucId;
				return new JsonObject { ["userDecks"] = Player.Model("userDecks") };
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
	}
}
