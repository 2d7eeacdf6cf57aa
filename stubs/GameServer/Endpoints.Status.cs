// Stand-in for the game's server: the endpoints of what the status screen opens (my status, friends,
// messages, presents, the cookie shop, settings, serial codes, account transfer and its registration), each answering in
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
			// a chara's lock: each {ucId, lock} of userLocks kept in that chara's locked; the charas changed are sent back
			Handle("chara/lock", r => {
				if (!Known(r)) return Unknown();
				var changed = new JsonArray();
				foreach (var userLock in JsonNode.Parse(r.Get("userLocks", "[]")).AsArray())
				{
					var chara = Player.Record["userCharas"].AsArray().FirstOrDefault(c => (int)c["id"] == (int)userLock["ucId"]);
					if (chara == null) continue;
					chara["locked"] = (bool)userLock["lock"];
					changed.Add(chara.DeepClone());
				}
				return new JsonObject { ["userCharas"] = changed };
			});
			// a chat stamp: its balloon and line, kept in the record's userChats (chat/status)
			Handle("chat/update", r => {
				if (!Known(r)) return Unknown();
				var chat = Player.Record["userChats"].AsArray().FirstOrDefault(c => (int)c["no"] == r.GetInt("no"));
				var line = Data("screens_status")["lines"].AsArray().FirstOrDefault(l => (int)l["id"] == r.GetInt("lineId"));
				if (chat == null || line == null) return Error("チャットを変更できませんでした。");
				chat["balloonId"] = r.GetInt("balloonId");
				chat["lineId"] = r.GetInt("lineId");
				chat["text"] = (string)line["text"];
				return new JsonObject { ["userChat"] = chat.DeepClone() };
			});

			// friends: data's users; the player's follows kept in the record, its followers from the data
			Handle("friend/followlist", r => {
				if (!Known(r)) return Unknown();
				var follows = Users(Follows());
				return new JsonObject { ["friends"] = follows, ["followCount"] = follows.Count };
			});
			// ten a page (or from the offset that the client sends once rows were removed; -1 for 0)
			Handle("friend/followerlist", r => {
				if (!Known(r)) return Unknown();
				var followers = Data("screens_status")["followers"].AsArray().Select(n => (int)n).ToList();
				int from = r.Get("offset") != null ? Math.Max(r.GetInt("offset"), 0) : (Math.Max(r.GetInt("page", 1), 1) - 1) * 10;
				return new JsonObject { ["friends"] = Users(followers.Skip(from).Take(10)), ["followerCount"] = followers.Count };
			});
			// the message partners: who the player follows and who follows back
			Handle("friend/mutuallist", r => {
				if (!Known(r)) return Unknown();
				var mutual = Users(Follows().Intersect(Data("screens_status")["followers"].AsArray().Select(n => (int)n)));
				return new JsonObject { ["friends"] = mutual, ["mutualCount"] = mutual.Count };
			});
			Handle("friend/search", r => {
				if (!Known(r)) return Unknown();
				var user = Data("screens_status")["users"].AsArray().FirstOrDefault(u => string.Equals((string)u["inviteCode"], r.Get("invite"), StringComparison.OrdinalIgnoreCase));
				if (user == null) return Error("該当するユーザーが見つかりませんでした。");
				return new JsonObject { ["friend"] = Users(new[] { (int)user["id"] })[0].DeepClone(), ["alreadyFriendFlg"] = Follows().Contains((int)user["id"]) };
			});
			Handle("friend/follow", r => {
				if (!Known(r)) return Unknown();
				int id = r.GetInt("id");
				if (Users(new[] { id }).Count == 0) return Error("該当するユーザーが見つかりませんでした。");
				if (!Follows().Contains(id)) Player.Record["follows"].AsArray().Add(id);
				return new JsonObject { ["success"] = "フォローしました。", ["followCount"] = Follows().Count };
			});
			Handle("friend/messagelist", r => {
				if (!Known(r)) return Unknown();
				return new JsonObject { ["messages"] = Messages(r.GetInt("userId")).DeepClone() };
			});
			// a message to a friend, kept (newest first) with the data's in the record's messages
			Handle("friend/sendmessage", r => {
				if (!Known(r)) return Unknown();
				if (r.Get("body", "").Length == 0) return Error("メッセージを入力してください。");
				Messages(r.GetInt("userId")).Insert(0, new JsonObject { ["fromUserName"] = Player.Name, ["body"] = r.Get("body"),
					["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm"), ["fromUserLCI"] = Player.Record["my"]["lCIID"]?.DeepClone() ?? 0 });
				return new JsonObject();
			});

			// presents: the data's, kept in the record until accepted; a page holds 10, an empty one is [null]
			Handle("present/list", r => {
				if (!Known(r)) return Unknown();
				var page = Presents().Skip((Math.Max(r.GetInt("page", 1), 1) - 1) * 10).Take(10).Select(p => p.DeepClone()).ToArray();
				return new JsonObject { ["list"] = page.Length > 0 ? new JsonArray(page) : new JsonArray((JsonNode)null), ["pages"] = Math.Max(1, (Presents().Count + 9) / 10) };
			});
			Handle("present/accept", r => Known(r) ? Accept(JsonNode.Parse(r.Get("ids", "[]")).AsArray().Select(n => (int)n)) : Unknown());
			Handle("present/all-accept", r => Known(r) ? Accept(Presents().Select(p => (int)p["id"]).ToList()) : Unknown());

			// the cookie shop: the products, and the player's age and month's spending that the client checks
			// before it asks the device to buy (which never completes here)
			Handle("billingproduct/list", r => Known(r) ? new JsonObject { ["priceList"] = Data("screens_status")["products"].DeepClone() } : Unknown());
			// the birthday is the player's own (the stored accounts' from the data), null where none was given
			Handle("userage/my", r => {
				if (!Known(r)) return Unknown();
				var age = Data("screens_status")["userAge"].DeepClone();
				age["userAge"]["birthday"] = (Player.Record["birthday"] ?? Data("screens_status")["birthdays"][Player.Id.ToString()])?.DeepClone();
				return age;
			});
			// AgeDialog: "yyyy-mm-01"
			Handle("userage/updatebirthday", r => {
				if (!Known(r)) return Unknown();
				string[] birthday = r.Get("birthday", "").Split('-');
				if (birthday.Length != 3) return Error("生年月日が正しくありません。");
				Player.Record["birthday"] = new JsonObject { ["year"] = birthday[0], ["month"] = int.Parse(birthday[1]).ToString() };
				return new JsonObject();
			});

			// settings: each field sent is kept in the record's setting, which usersetting/my gives back
			Handle("usersetting/replace", r => {
				if (!Known(r)) return Unknown();
				foreach (var (key, value) in r.Params) Player.Record["setting"][key] = value;
				return new JsonObject { ["setting"] = Player.Model("setting") };
			});
			// the purchase password: whether one is registered (its value is not sent back), and its registration
			Handle("usersetting/password", r => !Known(r) ? Unknown() : Player.Record["goldPassword"] == null ? new JsonObject() : new JsonObject { ["password"] = true });
			Handle("usersetting/createpassword", r => {
				if (!Known(r)) return Unknown();
				Player.Record["goldPassword"] = r.Get("password");
				return new JsonObject();
			});
			// the password checked (a new one, where sent, kept in its place)
			Handle("usersetting/updatepassword", r => {
				if (!Known(r)) return Unknown();
				if ((string)Player.Record["goldPassword"] != r.Get("password")) return Error("パスワードが正しくありません。");
				if (r.Get("newPassword") != null) Player.Record["goldPassword"] = r.Get("newPassword");
				return new JsonObject { ["type"] = "reset", ["success"] = "パスワードを確認しました。" };
			});

			// serial codes: a campaign's code gives its cookies once
			Handle("campaign/list", r => Known(r) ? new JsonObject { ["campaigns"] = Data("screens_status")["campaigns"].DeepClone() } : Unknown());
			Handle("campaign/input", r => {
				if (!Known(r)) return Unknown();
				var campaign = Data("screens_status")["campaigns"].AsArray().FirstOrDefault(c => (int)c["id"] == r.GetInt("campaignId"));
				if (campaign == null || (string)campaign["code"] != r.Get("serialCode")) return Error("シリアルコードが正しくありません。");
				Player.Record["campaigns"] ??= new JsonArray();
				if (Player.Record["campaigns"].AsArray().Any(n => (int)n == (int)campaign["id"])) return Error("このシリアルコードは入力済みです。");
				Player.Record["campaigns"].AsArray().Add((int)campaign["id"]);
				Player.Record["myExt"]["gold"] = (int)Player.Record["myExt"]["gold"] + (int)campaign["gold"];
				return new JsonObject { ["success"] = true };
			});

			// account transfer: the game account (email) that the player logged in with or registered, if any
			Handle("advanced/already", r => {
				if (!Known(r)) return Unknown();
				var account = Account();
				return account == null ? new JsonObject() : new JsonObject { ["accountType"] = "Advanced", ["account"] = new JsonObject { ["email"] = (string)account["email"] } };
			});
			// its registration: a new account over the player's record, which advanced/auth-game then logs in with
			Handle("advanced/create-game-account", r => {
				if (!Known(r)) return Unknown();
				m_Accounts ??= Data("accounts").AsArray();
				if (m_Accounts.Any(a => (string)a["email"] == r.Get("email"))) return new JsonObject { ["errorMessage"] = "このメールアドレスは既に登録されています。" };
				if (r.Get("password") != r.Get("confirmPassword")) return new JsonObject { ["errorMessage"] = "パスワードが一致しません。" };
				m_Accounts.Add(new JsonObject { ["email"] = r.Get("email"), ["password"] = r.Get("password"), ["secretQuestionType"] = r.GetInt("secretQuestionType"),
					["secretQuestionAnswer"] = r.Get("secretQuestionAnswer"), ["record"] = Player.Record });
				return new JsonObject { ["success"] = true };
			});
			// its changes, each with the current password
			Handle("advanced/change-password", r => ChangeAccount(r, account => {
				if (r.Get("newPassword") != r.Get("newPasswordConf")) return "パスワードが一致しません。";
				account["password"] = r.Get("newPassword");
				return null;
			}));
			Handle("advanced/change-secret-question", r => ChangeAccount(r, account => {
				account["secretQuestionType"] = r.GetInt("secretQuestionType");
				account["secretQuestionAnswer"] = r.Get("secretQuestionAnswer");
				return null;
			}));
		}

		private JsonNode Account()
		{
			return m_Accounts?.FirstOrDefault(a => a["record"] == Player.Record);
		}

		// The player's account changed where the current password is right (change gives an error message, or null).
		private JsonNode ChangeAccount(Request r, Func<JsonNode, string> change)
		{
			if (!Known(r)) return Unknown();
			var account = Account();
			string error = account == null ? "アカウントが登録されていません。"
				: (string)account["password"] != r.Get("currentPassword") ? "パスワードが正しくありません。" : change(account);
			return error == null ? new JsonObject { ["success"] = true } : new JsonObject { ["errorMessage"] = error };
		}

		private JsonArray Presents()
		{
			Player.Record["presents"] ??= Data("screens_status")["presents"].DeepClone();
			return Player.Record["presents"].AsArray();
		}

		// Each present goes into the record: cookies to myExt.gold, a chara to userCharas (sent back for the unit box).
		private JsonObject Accept(IEnumerable<int> ids)
		{
			var accepted = new JsonArray();
			var charas = new JsonArray();
			foreach (var present in Presents().Where(p => ids.Contains((int)p["id"])).ToList())
			{
				if ((string)present["type"] == "gold") Player.Record["myExt"]["gold"] = (int)Player.Record["myExt"]["gold"] + int.Parse((string)present["gold"]);
				if ((string)present["type"] == "chara")
				{
					var chara = present["userChara"].DeepClone().AsObject();
					chara["id"] = Player.Record["userCharas"].AsArray().Max(c => (int)c["id"]) + 1;
					Player.Record["userCharas"].AsArray().Add(chara);
					charas.Add(chara.DeepClone());
				}
				Presents().Remove(present);
				accepted.Add((int)present["id"]);
			}
			return new JsonObject { ["result"] = new JsonObject { ["delIds"] = accepted, ["receiveUserCharas"] = charas, ["acceptPopupMessage"] = "プレゼントを受け取りました。" } };
		}

		// The messages with one friend: the data's, then those sent, kept in the record
		private JsonArray Messages(int userId)
		{
			Player.Record["messages"] ??= new JsonObject();
			return (Player.Record["messages"][userId.ToString()] ??= Data("screens_status")["messages"][userId.ToString()]?.DeepClone() ?? new JsonArray()).AsArray();
		}

		private List<int> Follows()
		{
			Player.Record["follows"] ??= new JsonArray();
			return Player.Record["follows"].AsArray().Select(n => (int)n).ToList();
		}

		// The data's users of those ids, each with its followStatus (1 followed or following, 2 both ways).
		private JsonArray Users(IEnumerable<int> ids)
		{
			var followers = Data("screens_status")["followers"].AsArray().Select(n => (int)n).ToList();
			var follows = Follows().ToList();
			var users = Data("screens_status")["users"].AsArray();
			return new JsonArray(ids.Select(id => users.FirstOrDefault(u => (int)u["id"] == id)).Where(u => u != null).Select(u => {
				var user = u.DeepClone().AsObject();
				int id = (int)user["id"];
				user["followStatus"] = follows.Contains(id) && followers.Contains(id) ? 2 : 1;
				return (JsonNode)user;
			}).ToArray());
		}
	}
}
