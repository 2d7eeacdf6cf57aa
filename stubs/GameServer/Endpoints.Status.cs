// Stand-in for the game's server: the endpoints of what the status screen opens (my status, friends,
// messages, presents, the cookie shop, settings, serial codes, account transfer), each answering in
// the shape the client's parsing code reads, from data/screens_status.json and the Player record.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		partial void RegisterStatus()
		{
			// my status: the appeal text, kept in my.apl
			Handle("user/updateappeal", r => {
				if (!Known(r)) return Unknown();
				Player.Record["my"]["apl"] = r.Get("ac", "");
				return new JsonObject { ["my"] = Player.Model("my") };
			});
			// the leader: one of the player's charas becomes my.lUCI
			Handle("user/leader-select", r => {
				if (!Known(r)) return Unknown();
				var chara = Player.Record["userCharas"].AsArray().FirstOrDefault(c => (int)c["id"] == r.GetInt("ucId"));
				if (chara == null) return Error("キャラクターがいません。");
				Player.Record["my"]["lUCI"] = r.GetInt("ucId");
				Player.Record["my"]["lCIID"] = chara["chara"]["cIId"].DeepClone();
				return new JsonObject();
			});
		}
	}
}
