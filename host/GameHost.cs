// The engine's part for running the game here: the scene table, the frame loop and the typed commands.
using UnityEngine;

namespace Host
{
	public class GameHost : IDisposable
	{
		public const float Frame = 1f / 30f;

		// The root objects each scene holds at its start, as "Name: Component, Component" (the components in
		// order; without a name, the root is named after its last component): the scene's controller and
		// the objects its scripts look up by name or type. Entrance also holds the sound player (AppHelper
		// needs its three AudioSources: music, effects, voice), which lives through every scene.
		public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
		{
			["Entrance"] = new[] { "Tallafen.Entrance", "AudioSource, AudioSource, AudioSource, AudioListener, AppHelper" },
			["TallafenOpening"] = new[] { "Tallafen.Opening.OpeningController" },
			["TallafenFarm"] = new[] { "Tallafen.Farm.FarmController" },
			["TallafenQuest"] = new[] { "Tallafen.Quest.QuestController", "View:" },
			["TallafenGacha"] = new[] { "Tallafen.Gacha.GachaController" },
			["TutorialTallafenGacha"] = new[] { "Tallafen.Gacha.TutorialGachaController" },
			["TallafenUnit"] = new[] { "Tallafen.Units.UnitController", "UnitController/m_TopView/m_PartyButton: Tallafen.Common.EventHandler",
				"UnitController/m_PartyView/m_infoC/m_partyName: Tallafen.Common.EventHandler", "UnitController/m_DetailView/m_DecideButton: Tallafen.Common.EventHandler",
				"UnitController/m_TopView/m_CharaCountButton: Tallafen.Common.EventHandler", "UnitController/m_TopView/m_maxCharaPopup/Frame/SubmitButton: Tallafen.Common.EventHandler",
				"UnitController/m_TopView/m_CompoButton: Tallafen.Common.EventHandler", "UnitController/m_TopView/m_CollectionButton: Tallafen.Common.EventHandler",
				"UnitController/m_EnhancementView/m_AddMaterial: Tallafen.Common.EventHandler", "UnitController/m_EnhancementView/m_CompoStartButton: Tallafen.Common.EventHandler" },
			["TallafenStatus"] = new[] { "Tallafen.Status.StatusController", "DetailCamera: Camera" },
			["TallafenMenus"] = new[] { "Tallafen.Menus.MenusController" },
			["TallafenBattle"] = new[] { "BattleController", "CameraMain: Camera, BattleCameraMain", "CameraUI: Camera, BattleCameraUI",
				"CameraUIOverlay: Camera", "ReadyChara3DCamera: Camera", "ReadyUIOverlayView:", "UICutInView: Tallafen.Battle.CutInManager",
				"CombineEffectField:", "View3D:", "UnitTypeHelper", "Tallafen.Battle.UnitModelGenerator", "BattlePackTextureManager", "BattleVoice",
				"Tallafen.Battle.SlimeControllerCommon", "Tallafen.Battle.UnitCombiner", "Tallafen.Battle.CombineSkillSprite" },
			["TutorialTallafenBattle"] = new[] { "Tallafen.Battle.TutorialController" },
			["TallafenEpisode"] = new[] { "Tallafen.Episode.EpisodeLauncher" },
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

		// a path below a root, step by step (a placeholder on the way gives the named child)
		private static GameObject Child(string path)
		{
			string[] parts = path.Split('/');
			Transform t = GameObject.Find(parts[0]).transform;
			foreach (string part in parts.Skip(1)) t = t.Find(part);
			return t.gameObject;
		}

		private static void LoadRoots(string scene)
		{
			if (!Scenes.TryGetValue(scene, out string[] roots)) return;
			foreach (string root in roots)
			{
				int colon = root.IndexOf(':');
				string[] types = root.Substring(colon + 1).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				string name = colon >= 0 ? root.Substring(0, colon) : types[types.Length - 1].Substring(types[types.Length - 1].LastIndexOf('.') + 1);
				// "Root/Child: Component": the scripts the scene gives an object that a root listed before it holds
				var go = name.Contains('/') ? Child(name) : new GameObject(name);
				foreach (string type in types) go.AddComponent(type);
				if (name == "AppHelper") UnityEngine.Object.DontDestroyOnLoad(go);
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
				// GetComponents, since GetComponent on a placeholder would add the component.
				string text = t.GetComponents<TextMesh>().FirstOrDefault()?.text ?? t.GetComponents<exSpriteFont>().FirstOrDefault()?.text;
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
