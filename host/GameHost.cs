// The engine's part for running the game here: the scene table, the frame loop and the typed commands.
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Owns the process-wide setup for one run: the GAME_SERVER and GAME_DATA environment
	/// variables, the Engine's scene loader and scene names, and the server if this host started
	/// one. Input reaches the Engine through Tap, Drag, Hold and Wait, each advancing time in steps
	/// of Frame, and Run turns one typed line into one of these calls.
	/// </summary>
	public class GameHost : IDisposable
	{
		/// <summary>
		/// Length of one stepped frame in seconds, 1/30 or about 0.0333. Every Engine.Step here
		/// advances by this amount, and Wait turns a duration into a count of these frames, so one
		/// second is 30 steps.
		/// </summary>
		public const float Frame = 1f / 30f;

		// The root objects each scene holds at its start, as "Name: Component, Component" (the components in
		// order; without a name, the root is named after its last component): the scene's controller and
		// the objects its scripts look up by name or type. Entrance also holds the sound player (AppHelper
		// needs its three AudioSources: music, effects, voice), which lives through every scene. A name that
		// is a path ("Root/Child: Component") is an object that a root before it already holds (or a new child
		// there), given the scripts that the scene puts on it (a button's EventHandler).
		public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
		{
			["Entrance"] = new[] { "Tallafen.Entrance", "AudioSource, AudioSource, AudioSource, AudioListener, AppHelper" },
			["TallafenOpening"] = new[] { "Tallafen.Opening.OpeningController" },
			["TallafenFarm"] = new[] { "Tallafen.Farm.FarmController",
				"FarmController/m_FarmView/m_FarmBanner/m_Banner: Tallafen.Common.EventHandler",
				"FarmController/m_ShopView/ShopController/ChangeItemView/ItemInfo/BuyFrame/BuyButton: Tallafen.Common.EventHandler",
				"FarmController/m_ShopView/ShopController/ChangeMoleItemView/ItemInfo/BuyFrame/BuyButton: Tallafen.Common.EventHandler",
				"FarmController/m_ShopView/ShopController/ShopMainView/ArugiraChallenge: Tallafen.Common.EventHandler",
				"FarmController/LabView/UpgradeUnitView/GolemInfo/UpgradeFrame/UpgradeButton: Tallafen.Common.EventHandler",
				"FarmController/LabView/UpgradeUnitView/GolemTouchArea: Tallafen.Common.EventHandler, Tallafen.Common.EventHandler",
				"FarmController/m_StorageView/SlideFrame/SlideOrigin/ItemGrow: Tallafen.Common.EventHandler, Tallafen.Common.EventHandler",
				"FarmController/m_StorageView/SlideFrame/SlideOrigin/ItemGallery: Tallafen.Common.EventHandler, Tallafen.Common.EventHandler",
				"FarmController/m_GalleryView/DetailView/Arrow/Left: Tallafen.Common.EventHandler",
				"FarmController/m_GalleryView/DetailView/Arrow/Right: Tallafen.Common.EventHandler" },
			["TallafenQuest"] = new[] { "Tallafen.Quest.QuestController", "View:" },
			["TallafenGacha"] = new[] { "Tallafen.Gacha.GachaController" },
			["TutorialTallafenGacha"] = new[] { "Tallafen.Gacha.TutorialGachaController", "TutorialGachaController/ResultView/Background:",
				"TutorialGachaController/ResultView/TopOrigin:", "TutorialGachaController/ResultView/ResultCamera: Camera, Tallafen.Common.EventDispatcher",
				"TutorialGachaController/ResultView/BottomOrigin/OkButton: BoxCollider, Tallafen.Common.EventHandler" },
			["TallafenUnit"] = new[] { "Tallafen.Units.UnitController", "UnitController/m_TopView/m_PartyButton: Tallafen.Common.EventHandler",
				"UnitController/m_PartyView/m_infoC/m_partyName: Tallafen.Common.EventHandler", "UnitController/m_DetailView/m_DecideButton: Tallafen.Common.EventHandler",
				"UnitController/m_TopView/m_CharaCountButton: Tallafen.Common.EventHandler", "UnitController/m_TopView/m_maxCharaPopup/Frame/SubmitButton: Tallafen.Common.EventHandler",
				"UnitController/m_TopView/m_CompoButton: Tallafen.Common.EventHandler", "UnitController/m_TopView/m_CollectionButton: Tallafen.Common.EventHandler",
				"UnitController/m_EnhancementView/m_AddMaterial: Tallafen.Common.EventHandler", "UnitController/m_EnhancementView/m_CompoStartButton: Tallafen.Common.EventHandler",
				"UnitController/m_TopView/m_LevelUpButton: Tallafen.Common.EventHandler",
				"UnitController/m_EnhancementView/m_ExpInjectButton: Tallafen.Common.EventHandler, Tallafen.Common.EventHandler",
				"UnitController/m_EnhancementView/m_CompoResultLevelPopup/OkButton: Tallafen.Common.EventHandler",
				"UnitController/m_EnhancementView/m_CompoResultSkillPopup/OkButton: Tallafen.Common.EventHandler",
				"UnitController/m_EnhancementView/m_LevelupResultPopup/OkButton: Tallafen.Common.EventHandler",
				"UnitController/m_TopView/m_ExpChangeButton: Tallafen.Common.EventHandler",
				"UnitController/m_PartyView/MainDeckButton: Tallafen.Common.EventHandler", "UnitController/m_PartyView/BodyArea: Tallafen.Common.EventHandler",
				"UnitController/m_ListView/m_SortFilter/m_unitTypeBox/ButtonWhereUnitType: Tallafen.Common.EventHandler",
				"UnitController/m_ListView/m_SortFilter/m_rarityBox/ButtonWhereRarity: Tallafen.Common.EventHandler",
				"UnitController/m_ListView/m_SortFilter/m_sortBox/ButtonSort: Tallafen.Common.EventHandler",
				"UnitController/m_CorrectionListView/m_SortFilter/m_unitTypeBox/ButtonWhereUnitType: Tallafen.Common.EventHandler",
				"UnitController/m_CorrectionListView/m_SortFilter/m_rarityBox/ButtonWhereRarity: Tallafen.Common.EventHandler",
				"UnitController/m_CorrectionListView/PrevPageButton: Tallafen.Common.EventHandler", "UnitController/m_CorrectionListView/NextPageButton: Tallafen.Common.EventHandler" },
			["TallafenStatus"] = new[] { "Tallafen.Status.StatusController", "DetailCamera: Camera",
				"StatusController/m_TopView/m_myStatus: Tallafen.Common.EventHandler", "StatusController/m_TopView/m_present: Tallafen.Common.EventHandler",
				"StatusController/m_TopView/m_friend: Tallafen.Common.EventHandler", "StatusController/m_TopView/m_setting: Tallafen.Common.EventHandler",
				"StatusController/m_TopView/m_cookie: Tallafen.Common.EventHandler", "StatusController/m_TopView/m_serial: Tallafen.Common.EventHandler",
				"StatusController/m_TopView/m_news: Tallafen.Common.EventHandler", "StatusController/m_TopView/m_help: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_appealStatus: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_myStatus/m_LeaderChara: Tallafen.Common.EventHandler",
				"StatusController/m_LeaderSetView/m_setButton: Tallafen.Common.EventHandler",
				"StatusController/m_LeaderSetView/m_lock: Tallafen.Common.EventHandler", "StatusController/m_LeaderSetView/m_gattaiInfoButton: Tallafen.Common.EventHandler",
				"StatusController/m_LeaderListView/WhereUnitTypeButton: Tallafen.Common.EventHandler", "StatusController/m_LeaderListView/WhereRarityButton: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_topView/Frame/QuestionButton: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_topView/Frame/ChatSettingButton: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_chatSelectView/m_chats0: Tallafen.Common.EventHandler", "StatusController/m_MyStatusView/m_myStatusController/m_chatSelectView/m_chats1: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_chatSelectView/m_chats2: Tallafen.Common.EventHandler", "StatusController/m_MyStatusView/m_myStatusController/m_chatSelectView/m_chats3: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_chatChangeView/m_submitButton: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_chatChangeView/m_prevButton: Tallafen.Common.EventHandler",
				"StatusController/m_MyStatusView/m_myStatusController/m_chatChangeView/m_nextButton: Tallafen.Common.EventHandler",
				"StatusController/m_FriendTopView/SearchButton: Tallafen.Common.EventHandler",
				"StatusController/m_FriendTopView/FollowListButton: Tallafen.Common.EventHandler",
				"StatusController/m_FriendTopView/FollowerListButton: Tallafen.Common.EventHandler",
				"StatusController/m_FriendTopView/MessageListButton: Tallafen.Common.EventHandler",
				"StatusController/m_friendListView/m_OrderFilter/FollowOrderButton: Tallafen.Common.EventHandler",
				"StatusController/m_MessageView/MessageInputBox: Tallafen.Common.EventHandler",
				"StatusController/m_CookieView/m_cookieController/KiyakuButton: Tallafen.Common.EventHandler",
				"StatusController/m_CookieView/m_cookieController/ShikinKessaiButton: Tallafen.Common.EventHandler",
				"StatusController/m_CookieView/m_cookieController/TokushouButton: Tallafen.Common.EventHandler",
				"StatusController/m_FriendTopView/m_friendSearchView/m_friendBox: Tallafen.Common.EventHandler",
				"StatusController/m_FriendTopView/m_friendSearchView/OKButton: Tallafen.Common.EventHandler",
				"StatusController/m_FriendTopView/m_friendSearchView/m_followButton: Tallafen.Common.EventHandler",
				"StatusController/m_FriendTopView/m_friendSearchView/m_cancelButton: Tallafen.Common.EventHandler",
				"StatusController/m_PresentView/m_presentController/AllAcceptButton: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/CacheClearButton: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_stopperBox/m_button: Tallafen.Common.EventHandler, Tallafen.Common.EventHandler, Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_goldPassBox/m_button: Tallafen.Common.EventHandler, Tallafen.Common.EventHandler, Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_farmNoticeBox/m_button: Tallafen.Common.EventHandler, Tallafen.Common.EventHandler, Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_farmNightNoticeBox/m_button: Tallafen.Common.EventHandler, Tallafen.Common.EventHandler, Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_goldPassEditView/m_password: Tallafen.Common.EventHandler", "StatusController/m_SettingView/m_goldPassEditView/m_passwordConf: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_goldPassEditView/m_submitButton: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_goldPassBox/m_resetButton: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_goldPassChangeView/m_password: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_goldPassChangeView/m_newPassword: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_goldPassChangeView/m_passwordConf: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/m_goldPassChangeView/m_submitButton: Tallafen.Common.EventHandler",
				"StatusController/m_SettingView/AdvancedButton: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedNoneView/RegistButton: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedEditView/m_mailAddress: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedEditView/m_password: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedEditView/m_passwordConf: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedEditView/m_nextButton: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedQuestionView/m_question: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedQuestionView/m_answer: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedQuestionView/m_nextButton: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedQuestionView/m_secretQuestionView/Question0: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedQuestionView/m_secretQuestionView/Question1: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedQuestionView/m_secretQuestionView/Question2: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedQuestionView/m_advancedConfView/RegistButton: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedQuestionView/m_advancedConfView/CloseButton: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedAlreadyView/ChangePasswordButton: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedAlreadyView/ChangeQuestionButton: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedChangeView/m_password: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedChangeView/m_newPassword: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedChangeView/m_passwordConf: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedChangeView/m_submitButton: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedChangeQuestionView/m_password: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedChangeQuestionView/m_question: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedChangeQuestionView/m_answer: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedChangeQuestionView/m_submitButton: Tallafen.Common.EventHandler",
				"StatusController/m_AdvancedView/m_advancedChangeQuestionView/m_secretQuestionView/Question0: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedChangeQuestionView/m_secretQuestionView/Question1: Tallafen.Common.EventHandler", "StatusController/m_AdvancedView/m_advancedChangeQuestionView/m_secretQuestionView/Question2: Tallafen.Common.EventHandler" },
			["TallafenMenus"] = new[] { "Tallafen.Menus.MenusController" },
			["TallafenBattle"] = new[] { "BattleCameraMain/CameraMain: Camera, Tallafen.Battle.FadeCamera", "BattleCameraMain/CameraMain/m_subCamera: Camera, BattleCameraSub", "BattleCameraMain", "BattleController/View3D:", "BattleController", "CameraUI: Camera, BattleCameraUI",
				"CameraUIOverlay: Camera", "ReadyChara3DCamera: Camera", "ReadyUIOverlayView:", "UICutInView: Tallafen.Battle.CutInManager",
				"CombineEffectField:", "UnitTypeHelper", "Tallafen.Battle.UnitModelGenerator", "BattlePackTextureManager", "BattleVoice",
				"Tallafen.Battle.SlimeControllerCommon", "Tallafen.Battle.UnitCombiner", "Tallafen.Battle.CombineSkillSprite" },
			["TutorialTallafenBattle"] = new[] { "Tallafen.Battle.TutorialController" },
			["TallafenEpisode"] = new[] { "Tallafen.Episode.EpisodeLauncher" },
			// The debug simulator, a scene that Unity's editor opens directly (`scene SimuController`).
			["SimuController"] = new[] { "SimuController" },
		};

		/// <summary>
		/// Null when GAME_SERVER was already set at construction, because no server is started
		/// then. Dispose uses a null-conditional call for that case.
		/// </summary>
		public readonly GameServer.Server Server;
		/// <summary>
		/// Receives command replies, the help text, the screen listing and the server's log lines.
		/// </summary>
		public readonly TextWriter Out;

		/// <summary>
		/// dataDir sets the folder that GAME_DATA names. Without it, each host gets a new folder
		/// under the temp path named by a fresh Guid, so runs do not share one data folder.
		/// </summary>
		public GameHost(TextWriter output, string dataDir = null)
		{
			Out = output;
			// A GAME_SERVER already set is a server of its own run (two hosts, two players); else one starts here.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER")))
			{
				Server = new GameServer.Server();
				// Assigned before Start, so any line the server logs once it runs reaches Out with
				// the [http] prefix.
				Server.Log = line => Out.WriteLine("[http] " + line);
				Server.Start();
				Out.WriteLine("game server stand-in on " + Server.BaseUrl);
				// Environment variables are process-wide. Any later GameHost in the same process
				// finds this one set and starts no server of its own.
				Environment.SetEnvironmentVariable("GAME_SERVER", Server.BaseUrl);
			}
			Environment.SetEnvironmentVariable("GAME_DATA", dataDir ?? Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N")));
			Engine.Reset();
			// From here on, every scene the Engine loads gets its starting objects from LoadRoots
			// and the Scenes table.
			Engine.SceneLoader = LoadRoots;
			// The names come from the game's Scene enum, not from the Scenes table. A scene named
			// there without a table entry loads with nothing added, because LoadRoots returns at
			// once.
			Engine.SceneNames = Enum.GetNames(typeof(Tallafen.Common.NativeSceneManager.Scene));
		}

		/// <summary>
		/// Builds a scene's starting objects by walking its entries in table order. made remembers
		/// the top-level objects this call created, so later entries reuse them instead of creating
		/// a second object of the same name.
		/// </summary>
		private static void LoadRoots(string scene)
		{
			if (!Scenes.TryGetValue(scene, out string[] roots)) return;
			// (an entry "Root/Child:" ahead of its root's own makes that child an ordinary object of the scene, which
			// the root's script then finds in its field: a container, not a placeholder)
			var made = new Dictionary<string, GameObject>();
			foreach (string root in roots)
			{
				// Without a colon, IndexOf gives -1 and Substring(0) takes the whole entry as the
				// type list. For example, "Tallafen.Quest.QuestController" gives one type and no
				// explicit name.
				int colon = root.IndexOf(':');
				// Empty pieces are dropped, so "View:" yields no types at all and only names an
				// object to create.
				string[] types = root.Substring(colon + 1).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				// With no colon, the name is the last type's text after its final dot, so
				// "Tallafen.Farm.FarmController" is named "FarmController". "BattleController" has
				// no dot, so LastIndexOf gives -1 and the whole string is kept. An entry with a
				// colon takes the first branch, so an empty type list is never indexed here.
				string name = colon >= 0 ? root.Substring(0, colon) : types[types.Length - 1].Substring(types[types.Length - 1].LastIndexOf('.') + 1);
				// (Transform.Find reaches inactive children too, and on a placeholder adds the child it names)
				string[] path = name.Split('/');
				// A one-part name reuses an object made earlier in this call or creates a new
				// root. For a path, the first part comes from GameObject.Find, which can return a
				// root kept from an earlier scene, or is created and recorded in made. Each
				// further part is found under the previous one or made by NewChild. For example,
				// "FarmController/m_FarmView/m_FarmBanner/m_Banner" starts at FarmController and
				// steps through the three names after it.
				GameObject go = path.Length == 1 ? (made.TryGetValue(name, out GameObject first) ? first : new GameObject(name))
					: path.Skip(1).Aggregate((GameObject.Find(path[0]) ?? (made[path[0]] = new GameObject(path[0]))).transform,
						(at, child) => at.Find(child) ?? NewChild(at, child)).gameObject;
				// (an object kept from an earlier scene keeps what it was given there)
				var had = go.GetComponents<Component>().Select(c => c.GetType().FullName).ToList();
				foreach (string type in types.Where(t => !had.Contains(t))) go.AddComponent(type);
				// The root is matched by its name, not by its components. It is named AppHelper
				// because that is the last type in the Entrance entry, and only it is marked to
				// survive later loads.
				if (name == "AppHelper") UnityEngine.Object.DontDestroyOnLoad(go);
			}
		}

		/// <summary>
		/// SetParent with false keeps the new object's local position, rotation and scale as
		/// created instead of keeping its world placement under the parent.
		/// </summary>
		private static Transform NewChild(Transform parent, string name)
		{
			Transform child = new GameObject(name).transform;
			child.SetParent(parent, false);
			return child;
		}

		/// <summary>
		/// Only requests the first scene. The caller must then Wait so its frames run, as Program
		/// does with one second.
		/// </summary>
		public void Start()
		{
			Engine.LoadScene("Entrance");
		}

		// Frames keep to real time, so that the server's replies arrive as they would on a device; with until, they stop
		// early once it holds, and the answer is whether it held.
		public bool Wait(float seconds, Func<bool> until = null)
		{
			// Real time since the wait began; each frame is paced against it.
			var clock = System.Diagnostics.Stopwatch.StartNew();
			// The frame count is seconds divided by Frame, with 1e-4 of slack so float rounding
			// does not lose the last frame. Wait(1) runs 30 frames. Wait(0.05) runs one, since a
			// second frame would need 0.0667. Wait(0) runs none.
			for (int frame = 1; frame * Frame <= seconds + 1e-4f; frame++)
			{
				// until is checked before each step, so a condition that already holds returns
				// true without advancing a frame.
				if (until != null && until()) return true;
				Engine.Step(Frame);
				// ahead is how many milliseconds this frame's simulated time is ahead of the real
				// clock. Sleeping it keeps frame n from finishing before n/30 seconds have passed.
				// When stepping runs slower than that, ahead is zero or negative and frames follow
				// each other with no sleep; none are skipped.
				int ahead = (int)(frame * Frame * 1000 - clock.ElapsedMilliseconds);
				if (ahead > 0) Thread.Sleep(ahead);
			}
			// One last check after the final step, so a condition that became true on that step
			// still counts. With no until, the answer is always true.
			return until == null || until();
		}

		/// <summary>
		/// The path is tried as an object first, and only when none is found as the shown text of a
		/// GUI control. An object gets its press and its release on separate stepped frames, while
		/// the GUI case steps once. The result is false only when neither matches.
		/// </summary>
		public bool Tap(string path)
		{
			GameObject target = Find(path);
			if (target == null)
			{
				// a GUI button or text field, by the text it shows
				if (!Engine.PressGUI(path)) return false;
				Engine.Step(Frame);
				return true;
			}
			Engine.Press(target);
			Engine.Step(Frame);
			Engine.Release();
			Engine.Step(Frame);
			return true;
		}

		// Presses over from, moves over to across a few frames (a tenth of the screen from where it was pressed), releases there.
		public bool Drag(string from, string to)
		{
			// Both ends are looked up before anything is pressed, so a missing end returns false
			// with no input sent.
			GameObject start = Find(from), end = Find(to);
			if (start == null || end == null)
			{
				return false;
			}
			Engine.Press(start);
			Engine.Step(Frame);
			// Four moves, each a frame apart. Engine.Move gets end and an offset that grows by
			// 2.5% of the screen's width and height per step, ending at 10%. On a 1280x720 screen
			// the offsets are (32,18), (64,36), (96,54) and (128,72).
			for (int i = 1; i <= 4; i++)
			{
				Engine.Move(end, new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 0f) * (0.025f * i));
				Engine.Step(Frame);
			}
			Engine.Release();
			Engine.Step(Frame);
			return true;
		}

		// Presses over path and keeps the finger there, still, for seconds (the unit level-up's exp flows while it is held), then releases.
		public bool Hold(string path, float seconds)
		{
			// Nothing is pressed when the path finds no object. Otherwise Wait steps frames in
			// real time while the press stays down, with no early stop.
			GameObject target = Find(path);
			if (target == null) return false;
			Engine.Press(target);
			Wait(seconds);
			Engine.Release();
			Engine.Step(Frame);
			return true;
		}

		/// <summary>
		/// Yields each Transform that FindObjectsOfType returns, as its full path plus the text of
		/// its first TextMesh or, failing that, its first exSpriteFont. It then yields the Engine's
		/// GUI controls. The method is an iterator, so nothing is read until the caller enumerates
		/// it.
		/// </summary>
		public IEnumerable<string> Screen()
		{
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				// GetComponents, since GetComponent on a placeholder would add the component.
				string text = t.GetComponents<TextMesh>().FirstOrDefault()?.text ?? t.GetComponents<exSpriteFont>().FirstOrDefault()?.text;
				// An object with no text, or an empty one, shows its path alone. A TextMesh
				// showing OK under Frame/Button prints as Frame/Button  "OK".
				yield return PathOf(t) + (string.IsNullOrEmpty(text) ? "" : "  \"" + text + "\"");
			}
			foreach (string control in Engine.GUIControls()) yield return control;
		}

		// An object by its path; PATH[N] is the N-th (from 0) of the active objects that share that path (a list's rows).
		private static GameObject Find(string path)
		{
			// Only a path ending in ] is checked for an index, taken from its last [. Brackets
			// earlier in the path stay part of the name.
			int open = path.EndsWith("]") ? path.LastIndexOf('[') : -1;
			// If the text between the brackets is not an integer, as in "Row[a]", the whole text
			// falls back to a plain GameObject.Find.
			if (open < 0 || !int.TryParse(path.Substring(open + 1, path.Length - open - 2), out int n)) return GameObject.Find(path);
			string shared = path.Substring(0, open);
			// Full paths are built by PathOf and compared in the order FindObjectsOfType returns
			// them. "List/Row[2]" is the third object whose path is List/Row, and null when there
			// are fewer than three.
			return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => PathOf(t) == shared).Skip(n).FirstOrDefault()?.gameObject;
		}

		private static string PathOf(Transform t)
		{
			// Recurses up to the root, joining names with /, the same form that Find's index
			// lookup compares against.
			return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
		}

		// Runs one typed command; false on quit.
		public bool Run(string line)
		{
			// Only the first word is split off, so the argument keeps its inner spaces: "type
			// hello world" gives command type and argument "hello world".
			string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with # do nothing and return true, so reading
			// continues.
			if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "tap":
					if (!Tap(arg)) Out.WriteLine("no active object " + arg);
					break;
				case "drag":
					// The two paths are split at the first space, so FROM cannot contain a space
					// while TO takes the rest.
					string[] ends = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
					if (ends.Length < 2 || !Drag(ends[0], ends[1])) Out.WriteLine("no active objects " + arg);
					break;
				case "hold":
					// The split is at the last space, so the path may contain spaces and the
					// seconds are the final word. Parsing uses the invariant culture, so 1.5 means
					// one and a half; text that does not parse makes float.Parse throw a
					// FormatException out of Run.
					int cut = arg.LastIndexOf(' ');
					if (cut < 0 || !Hold(arg.Substring(0, cut), float.Parse(arg.Substring(cut + 1), System.Globalization.CultureInfo.InvariantCulture))) Out.WriteLine("no active object " + arg);
					break;
				case "type":
					Engine.Type(arg);
					break;
				case "wait":
					// A plain timed wait with no condition; its result is ignored.
					Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "waitfor":
					int last = arg.LastIndexOf(' ');
					// Also split at the last space. The lambda looks the path up again at every
					// check, and the message is printed only when Wait runs out of frames before
					// the object appears.
					if (last < 0 || !Wait(float.Parse(arg.Substring(last + 1), System.Globalization.CultureInfo.InvariantCulture), () => Find(arg.Substring(0, last)) != null)) Out.WriteLine("no active object " + arg);
					break;
				case "screen":
					foreach (string s in Screen()) Out.WriteLine(s);
					break;
				case "scene":
					// with a name: opens that scene of the table, as Unity's editor opens a scene directly
					if (arg.Length > 0 && Scenes.ContainsKey(arg)) Engine.LoadScene(arg);
					else Out.WriteLine(Application.loadedLevelName);
					// An empty argument, or a name not in Scenes, prints the loaded level's name
					// instead of loading anything.
					break;
				case "quit":
					// The only command that returns false. Program stops reading input when it
					// sees false.
					return false;
				default:
					// Any unknown command word prints this list and returns true.
					Out.WriteLine("commands: tap PATH, drag FROM TO, hold PATH SECONDS, type TEXT, wait SECONDS, waitfor PATH SECONDS, screen, scene, quit");
					break;
			}
			return true;
		}

		/// <summary>
		/// Resets the Engine after this host. The server is disposed only when this host started
		/// it, since Server is null otherwise.
		/// </summary>
		public void Dispose()
		{
			Engine.Reset();
			Server?.Dispose();
		}
	}
}
