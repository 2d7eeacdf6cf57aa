// Stand-in for the game's server: the endpoints of the unit, gacha and status screens, each
// answering in the shape the client's parsing code reads, from data/screens*.json and the Player
// record.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		partial void RegisterScreens()
		{
			// gacha/list: the cookie and scenario lotteries; "abc" is the token the next draw sends back
			Handle("gacha/list", r => {
				if (!Known(r)) return Unknown();
				var list = Data("screens_gacha").AsObject();
				list["abc"] = Guid.NewGuid().ToString("N");
				return list;
			});

			// the status screen: achievement counts and the chat lines to choose from
			Handle("user/status", r => Known(r) ? new JsonObject {
				["userAchievementCount"] = Player.Record["achievements"]["clear"].AsArray().Count,
				["achievementCount"] = Data("screens_status")["achievementCount"].DeepClone()
			} : Unknown());
			Handle("chat/list", r => new JsonObject { ["lines"] = Data("screens_status")["lines"].DeepClone() });
		}
	}
}
