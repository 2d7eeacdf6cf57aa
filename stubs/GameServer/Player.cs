// Stand-in for the game's server: the in-memory record of the player for this run. A new player is
// made from data/player.json; a logged-in account plays its own stored record (data/accounts.json
// over the same template). What the client changes is kept here and read back.
using System.Text.Json.Nodes;

namespace GameServer
{
	public class Player
	{
		private readonly Server m_Server;
		private static int s_NextId = 100001;

		public Player(Server server)
		{
			m_Server = server;
		}

		public bool Registered => Record != null;
		public int Id => (int)Record["my"]["id"];
		public string Name => (string)Record["my"]["nm"];

		/// <summary>Model key (my, myExt, userDecks, …) → data, plus "home", "achievements" and "tutorials" (completed ids).</summary>
		public JsonObject Record { get; private set; }

		public void Register(string name)
		{
			var record = m_Server.Data("player").AsObject();
			var my = record["my"];
			my["id"] = s_NextId++;
			my["nm"] = name;
			my["nmForUnity"] = name;
			record["myExt"]["inviteCode"] = "T" + my["id"];
			Record = record;
		}

		/// <summary>The account's stored player: its "player" fields over the template, built once and kept in the account.</summary>
		public void LogIn(JsonObject account)
		{
			if (account["record"] == null)
			{
				var record = m_Server.Data("player").AsObject();
				Merge(record, account["player"].AsObject());
				account["record"] = record;
			}
			Record = account["record"].AsObject();
		}

		private static void Merge(JsonObject target, JsonObject over)
		{
			foreach (var (key, value) in over)
			{
				if (value is JsonObject o && target[key] is JsonObject t) Merge(t, o);
				else target[key] = value?.DeepClone();
			}
		}

		/// <summary>A copy of one model; "my" carries the current tutorial id (0 when all are done) and the leader chara.</summary>
		public JsonNode Model(string key)
		{
			var model = Record[key]?.DeepClone();
			if (key == "my") model["tuId"] = CurrentTutorial();
			// "lC": the leader (my.lUCI) as a full user chara, as the status screen reads it
			if (key == "my") model["lC"] = Record["userCharas"].AsArray().FirstOrDefault(c => (int)c["id"] == (int)model["lUCI"])?.DeepClone();
			return model;
		}

		public bool TutorialCompleted(int id)
		{
			return Record["tutorials"].AsArray().Any(t => (int)t == id);
		}

		public void CompleteTutorial(int id)
		{
			if (!TutorialCompleted(id)) Record["tutorials"].AsArray().Add(id);
		}

		/// <summary>The first id of data/tutorials.json not completed yet. That list holds the tutorials the client starts
		/// from the current id (TutorialManager); the farm asks about 202 and 203 itself (tutorial/check), and nothing
		/// in the client plays or completes 103.</summary>
		private int CurrentTutorial()
		{
			foreach (var id in m_Server.Data("tutorials").AsArray())
			{
				if (!TutorialCompleted((int)id)) return (int)id;
			}
			return 0;
		}
	}
}
