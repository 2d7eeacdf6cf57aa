// Stand-in for the game's server: the ajax endpoints of the start, the opening, registration, the
// device-change login, the first tutorial and the farm start, each answering in the shape the
// client's parsing code reads, from data/*.json and the Player record. The player is known by the
// tallafenpt cookie set at registration or login.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		private const string COOKIE = "tallafenpt";
		private JsonArray m_Accounts;

		private void Register()
		{
			Handle("compatible-app-version/check", r => JsonNode.Parse("{\"compatible\":{\"app\":0,\"battle\":0,\"multi\":0}}"));
			Handle("user/register", r => {
				string name = r.Get("name", "").Trim();
				if (name.Length == 0) return Error("名前を入力してください。");
				Player.Register(name);
				LogIn(r);
				return new JsonObject();
			});
			Handle("advanced/auth-game", r => Auth(r, r.Get("email")));
			Handle("advanced/auth-google-for-ios", r => Auth(r, r.Get("account")));

			// model key ← path (ModelManager.ModelType); an unknown player gets a reply without the key
			foreach (var (path, key) in new[] { ("user/my", "my"), ("user/myext", "myExt"), ("deck/list", "userDecks"),
				("chara/usercharas", "userCharas"), ("unit/status", "userUnit"), ("rod/status", "userRod"), ("item/list", "userItems"),
				("user-golem/list", "golemList"), ("usersetting/my", "setting"), ("chat/status", "userChats") })
			{
				Handle(path, r => Known(r) ? new JsonObject { [key] = Player.Model(key) } : new JsonObject());
			}
			Handle("info/list", r => {
				var info = Data("info").AsObject();
				info["serverNow"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				return info;
			});
			Handle("tips/list", r => Data("tips"));

			// bundles.json: bundle name → {version, assets: {asset name → text}}
			Handle("bundle/list", r => new JsonObject {
				["bundles"] = new JsonArray(Data("bundles").AsObject().Select(b => (JsonNode)new JsonObject { ["name"] = b.Key, ["version"] = b.Value["version"].DeepClone() }).ToArray())
			});
			Handle("bundle/*", r => Data("bundles")[r.Path.Substring("bundle/".Length)]?["assets"]?.DeepClone() ?? new JsonObject());

			Handle("tutorial/check", r => Known(r) ? new JsonObject { ["completed"] = Player.TutorialCompleted(r.GetInt("id")) } : Unknown());
			Handle("tutorial/complete", r => {
				if (!Known(r)) return Unknown();
				var ids = r.Get("ids") != null ? JsonNode.Parse(r.Get("ids")).AsArray().Select(n => (int)n) : new[] { r.GetInt("id") };
				foreach (int id in ids) Player.CompleteTutorial(id);
				return new JsonObject();
			});
			Handle("episode/show", r => {
				var episode = Data("episodes")[r.GetInt("sectionId") + "/" + r.GetInt("episodeNo")];
				if (episode == null) return Error("エピソードがありません。");
				var reply = episode.DeepClone().AsObject();
				reply["username"] = Known(r) ? Player.Name : "";
				return reply;
			});

			// the farm start
			Handle("achievement/list", r => Known(r) ? new JsonObject { ["achievements"] = Player.Model("achievements") } : Unknown());
			// what the player has waiting (the record's "friendHelpIncentive", "loginBonus"), received once
			Handle("friendhelpincentive/receive", r => Known(r) && Player.Record["friendHelpIncentive"] is JsonObject help
				? new JsonObject { ["receiveFriendHelpIncentives"] = Take("friendHelpIncentive", help) } : new JsonObject());
			Handle("loginbonus/check-image", r => Known(r) && Player.Record["loginBonus"] is JsonObject bonus
				? new JsonObject { ["isCheck"] = true, ["imagePath"] = (string)bonus["imagePath"], ["url"] = Take("loginBonus", bonus)["url"]?.DeepClone() } : new JsonObject { ["isCheck"] = false });

			RegisterBattle();
			RegisterQuest();
			RegisterScreens();
			RegisterFarm();
			RegisterEpisode();
			RegisterCoop();
			RegisterStatus();
			RegisterGacha();
			RegisterUnit();
		}

		// The endpoints of each part of the game, in Endpoints.<part>.cs.
		partial void RegisterBattle();
		partial void RegisterQuest();
		partial void RegisterScreens();
		partial void RegisterFarm();
		partial void RegisterEpisode();
		partial void RegisterCoop();
		partial void RegisterStatus();

		private JsonObject Take(string key, JsonObject waiting)
		{
			Player.Record.Remove(key);
			return waiting;
		}
		partial void RegisterGacha();
		partial void RegisterUnit();

		private bool Known(Request r)
		{
			return Player.Registered && r.Cookies.TryGetValue(COOKIE, out var id) && id == Player.Id.ToString();
		}

		private static JsonObject Unknown()
		{
			return Error("ユーザーが登録されていません。");
		}

		private void LogIn(Request r)
		{
			r.SetCookie = COOKIE + "=" + Player.Id + "; path=/";
		}

		/// <summary>Device-change login: a known account with its password becomes the player; anything else registers nothing.</summary>
		private JsonNode Auth(Request r, string account)
		{
			m_Accounts ??= Data("accounts").AsArray();
			var found = m_Accounts.FirstOrDefault(a => (string)a["email"] == account && (string)a["password"] == r.Get("password"));
			if (found == null) return Error("メールアドレスまたはパスワードが正しくありません。");
			Player.LogIn(found.AsObject());
			LogIn(r);
			return new JsonObject { ["success"] = true };
		}
	}
}
