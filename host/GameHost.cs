// The engine's part for running the game here: the scene table, the frame loop and the typed commands.
using UnityEngine;

namespace Host
{
	public class GameHost : IDisposable
	{
		public const float Frame = 1f / 30f;

		// The root objects each scene holds at its start: each root is the list of component types on it,
		// in order. Entrance also holds the sound player (AppHelper needs its three AudioSources: music,
		// effects, voice), which lives through every scene.
		public static readonly Dictionary<string, string[][]> Scenes = new Dictionary<string, string[][]>
		{
			["Entrance"] = new[] { new[] { "Tallafen.Entrance" }, new[] { "AudioSource", "AudioSource", "AudioSource", "AudioListener", "AppHelper" } },
			["TallafenOpening"] = new[] { new[] { "Tallafen.Opening.OpeningController" } },
			["TallafenFarm"] = new[] { new[] { "Tallafen.Farm.FarmController" } },
			["TallafenQuest"] = new[] { new[] { "Tallafen.Quest.QuestController" } },
			["TallafenGacha"] = new[] { new[] { "Tallafen.Gacha.GachaController" } },
			["TutorialTallafenGacha"] = new[] { new[] { "Tallafen.Gacha.TutorialGachaController" } },
			["TallafenUnit"] = new[] { new[] { "Tallafen.Units.UnitController" } },
			["TallafenStatus"] = new[] { new[] { "Tallafen.Status.StatusController" } },
			["TallafenMenus"] = new[] { new[] { "Tallafen.Menus.MenusController" } },
			["TallafenBattle"] = new[] { new[] { "BattleController" } },
			["TutorialTallafenBattle"] = new[] { new[] { "Tallafen.Battle.TutorialController" } },
			["TallafenEpisode"] = new[] { new[] { "Tallafen.Episode.EpisodeLauncher" } },
		};

		public readonly GameServer.Server Server;
		public readonly TextWriter Out;

		public GameHost(TextWriter output, string dataDir = null)
		{
			Out = output;
			Server = new GameServer.Server();
			Server.Log = line => Out.WriteLine("[http] " + line);
			Server.Start();
			Out.WriteLine("game server stand-in on " + Server.BaseUrl);
			Environment.SetEnvironmentVariable("GAME_SERVER", Server.BaseUrl);
			Environment.SetEnvironmentVariable("GAME_DATA", dataDir ?? Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N")));
			Engine.Reset();
			Engine.SceneLoader = LoadRoots;
			Engine.SceneNames = Enum.GetNames(typeof(Tallafen.Common.NativeSceneManager.Scene));
		}

		private static void LoadRoots(string scene)
		{
			if (!Scenes.TryGetValue(scene, out string[][] roots)) return;
			foreach (string[] types in roots)
			{
				string last = types[types.Length - 1];
				var root = new GameObject(last.Substring(last.LastIndexOf('.') + 1));
				foreach (string type in types) root.AddComponent(type);
				if (scene == "Entrance" && last == "AppHelper") UnityEngine.Object.DontDestroyOnLoad(root);
			}
		}

		public void Start()
		{
			Engine.LoadScene("Entrance");
		}

		// Frames keep to real time, so that the server's replies arrive as they would on a device.
		public void Wait(float seconds)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (int frame = 1; frame * Frame <= seconds + 1e-4f; frame++)
			{
				Engine.Step(Frame);
				int ahead = (int)(frame * Frame * 1000 - clock.ElapsedMilliseconds);
				if (ahead > 0) Thread.Sleep(ahead);
			}
		}

		public bool Tap(string path)
		{
			GameObject target = GameObject.Find(path);
			if (target == null)
			{
				return false;
			}
			Engine.Press(target);
			Engine.Step(Frame);
			Engine.Release();
			Engine.Step(Frame);
			return true;
		}

		public IEnumerable<string> Screen()
		{
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				string text = t.GetComponent<TextMesh>()?.text ?? t.GetComponent<exSpriteFont>()?.text;
				yield return PathOf(t) + (string.IsNullOrEmpty(text) ? "" : "  \"" + text + "\"");
			}
		}

		private static string PathOf(Transform t)
		{
			return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
		}

		// Runs one typed command; false on quit.
		public bool Run(string line)
		{
			string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "tap":
					if (!Tap(arg)) Out.WriteLine("no active object " + arg);
					break;
				case "type":
					Engine.Type(arg);
					break;
				case "wait":
					Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "screen":
					foreach (string s in Screen()) Out.WriteLine(s);
					break;
				case "scene":
					Out.WriteLine(Application.loadedLevelName);
					break;
				case "quit":
					return false;
				default:
					Out.WriteLine("commands: tap PATH, type TEXT, wait SECONDS, screen, scene, quit");
					break;
			}
			return true;
		}

		public void Dispose()
		{
			Engine.Reset();
			Server.Dispose();
		}
	}
}
