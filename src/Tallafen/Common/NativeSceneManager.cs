/*
 * Stays alive across level loads and drives every scene change. A server app-version check runs
 * first, then the player model is fetched and the ban status is checked. The scene's asset bundles
 * are resolved, a loading screen is shown (with or without a fade), bundles are downloaded when
 * needed, and finally the level is loaded. Scenes register receivers here, and UI touch events are
 * forwarded to whichever receiver is set. Leaving a scene clears the current, unit and Arugira
 * receivers. Showing the loading screen disables most EventDispatchers, and hiding it enables them
 * all again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Tallafen.Common
{
	public partial class NativeSceneManager : MonoBehaviour
	{
		/// <summary>
		/// Values are compared to scene names through ToString(). The explicit values 995–999 keep
		/// those entries apart from the sequential ones, which run 0–9.
		/// </summary>
		public enum Scene
		{
			Entrance,
			TallafenBattle,
			TallafenFarm,
			TallafenQuest,
			TallafenGacha,
			TallafenUnit,
			TallafenStatus,
			TallafenMenus,
			TallafenOpening,
			TallafenCoop,
			TallafenEpisode = 998,
			TutorialTallafenBattle = 997,
			
			ModifyField = 999,
			GolemCombine = 996,
			TutorialTallafenGacha = 995,
		}
		
		private GameData m_GameData = new GameData();
		/// <summary>
		/// Comes from the loading screen, so it can be used only after Awake has run
		/// m_LoadingScreen.Init().
		/// </summary>
		public EventDispatcher EventDispatcher
		{
			get { return m_LoadingScreen.EventDispatcher; }
		}
		
		public GameData GameData
		{
			get { return m_GameData; }
		}
		
		public TutorialManager TutorialManager
		{
			get { return m_TutorialManager; }
		}
		
		[SerializeField]
		private LoadingScreen m_LoadingScreen;
		[SerializeField]
		private TutorialManager m_TutorialManager;
		
		/// <summary>
		/// The current, unit and Arugira receivers are cleared in OnLeaveScene. The clear-time and
		/// PvP receivers stay until they are replaced.
		/// </summary>
		private ISceneEventReceiver m_CurrentReceiver;
		private ISceneUnitEventReceiver m_UnitCurrentReceiver;
		private Farm.IArugiraChallengeEventReceiver m_ArugiraChallengeReceiver;
		private Quest.IClearTimeEventReceiver m_ClearTimePopupReceiver;
		private Tallafen.Quest.PvP.IPVPHelpEventReceiver m_PVPHelpEventReceiver;
		// Don't call HideLoadingScreen method on the following scenes
		private static readonly string[] DontCallHideLodingScreenScenes = new string[]
		{
			"TallafenFarm",
			"TallafenEpisode",
			"TutorialTallafenBattle",
			"TallafenBattle"            
		};
		
		private static readonly Scene[] CheckAppVersionScenes = new Scene[]
		{
			Scene.TallafenOpening
		};
		
		// Don't disable EventDispathcer on ShowLoadingScreen method
		private static readonly string[] DontDisableLoadingScreenEventDispatchers = new string[]
		{
			"PopupCamera",
			"LoadingScreenCamera"
		};
		
		public string NextViewName = string.Empty;
		/// <summary>
		/// Both names are updated as soon as OpenSceneInternal starts, before the level actually
		/// loads. OpenPrevScene, OnComplete and IsSatusScene read them.
		/// </summary>
		private string openSceneName = "Entrance";
		private string prevSceneName = "Entrance";
		
		private bool isAlreadyLoadedMy = false;
		
		public void SetEventReceiver(ISceneEventReceiver receiver)
		{
			m_CurrentReceiver = receiver;
		}
		
		public void SetUnitEventReceiver(ISceneUnitEventReceiver receiver)
		{
			m_UnitCurrentReceiver = receiver;
		}
		
		public void SetArugiraChallengeReceiver(Farm.IArugiraChallengeEventReceiver receiver)
		{
			m_ArugiraChallengeReceiver = receiver;
		}
		
		public void SetClearTimePopupReceiver(Quest.IClearTimeEventReceiver receiver)
		{
			m_ClearTimePopupReceiver = receiver;
		}
		
		public void SetIPVPHelpEventReceiver(Tallafen.Quest.PvP.IPVPHelpEventReceiver receiver)
		{
			m_PVPHelpEventReceiver = receiver;
		}
		
		private void Awake()
		{
			// Persisting this object lets the stored scene names and callbacks survive
			// Application.LoadLevel.
			DontDestroyOnLoad(gameObject);
			m_LoadingScreen.Init();
			AssetBundleLoadingScreen.Acquire();
		}
		
		/// <summary>
		/// resetTimeout restores the system sleep setting. The transition starts only if the
		/// version check calls back, so an update popup or a server error stops it here.
		/// </summary>
		public void OpenScene(string sceneName, List<AstKv> asts = null, bool withLoadingScreen = true, bool isFade = true, bool resetTimeout = true)
		{
			if (resetTimeout)
			{
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
			
			NeedUpdate(sceneName, () => {
				OpenSceneInternal(sceneName, asts, withLoadingScreen, isFade);
			});
		}
		
		private void OpenSceneInternal(string sceneName, List<AstKv> asts, bool withLoadingScreen, bool isFade)
		{	
			prevSceneName = openSceneName;
			openSceneName = sceneName;
			
			// Reopening the loaded scene does no loading and only tells its receiver to restart.
			// At that point both scene names already equal sceneName.
			if (Application.loadedLevelName == sceneName) 
			{
				if(m_CurrentReceiver != null)
				{
					m_CurrentReceiver.OnRestartScene();
				}
				
				return;
			}

			// These steps run before the model fetch: stop the background download and unload the
			// bundles tied to the outgoing scene.
			UiController.GetInstance().OnChangeScene(sceneName);

			AssetBundleLoader.StopBackgroundDownload();
			var loader = Singleton<AssetBundleLoader>.I;
			if (loader != null)
			{
				loader.UnloadByScene();
			}
			if (asts == null)
			{
				asts = new List<AstKv>();
			}
			
			// The opening scene skips the ban check, bundle resolution and the loading screen.
			if (sceneName == "TallafenOpening") {
				OpenSceneForOpening(sceneName);
				return;
			}

			if (sceneName == "TallafenUnit") {
				UiController.GetInstance().RefreshTips();
			}

			// 牧場はプレイヤーのモデルをすべて読み直す（FarmController.OnGetMyModel）
			if (sceneName == "TallafenFarm") {
				Util.ResetModels();
			}
			// A status field "st" of 3 shows the ban popup, and OK loads the opening scene
			// directly. The failure callback also falls back to the opening scene unless it is
			// already loaded.
			ModelManager<MyModelManager, MyModel>.I.GetModel((my) => {
				if (my.GetField("st").i == 3) {
					PopupDialog.I.OpenOk(Util.Translate("COMMON_ERROR_BAN"), (btn) => {
						switch (btn) {
						case PopupDialog.ButtonType.Ok:
							Application.LoadLevel("TallafenOpening");
							break;
						}
					});
				}
				else {
					AssetBundleLoadingScreen.Acquire();

					List<BundleInfo> bundleInfoList = new List<BundleInfo>();
					// All three branches differ only in how the loading screen appears. Each one
					// calls ShowByBundleInfos when a download is needed and NotShowByBundleInfos
					// otherwise, and both finish in OnComplete. OnLeaveScene runs right after the
					// load starts, not after it finishes.
					BundleInfoUtil.CreateBundleInfos(asts, (bundlesInfos) =>
					{
						bundleInfoList = bundlesInfos;
						if (withLoadingScreen)
						{
							if (isFade)
							{
								ShowLoadingScreen(false, () => {
									if (Singleton<AssetBundleLoader>.I.NeedLoadingFromWWW(bundleInfoList)) {
										AssetBundleLoadingScreen.GetInstance().ShowByBundleInfos(bundleInfoList, OnComplete);
									}
									else {
										AssetBundleLoadingScreen.GetInstance().NotShowByBundleInfos(bundleInfoList, OnComplete);
									}
									OnLeaveScene(sceneName);
								});
							}
							else
							{
								ShowLoadingScreenWithoutFade(false, () => {
									if (Singleton<AssetBundleLoader>.I.NeedLoadingFromWWW(bundleInfoList)) {
										AssetBundleLoadingScreen.GetInstance().ShowByBundleInfos(bundleInfoList, OnComplete);
									}
									else {
										AssetBundleLoadingScreen.GetInstance().NotShowByBundleInfos(bundleInfoList, OnComplete);
									}
									OnLeaveScene(sceneName);
								});
							}
						}
						else
						{
							if (Singleton<AssetBundleLoader>.I.NeedLoadingFromWWW(bundleInfoList)) {
								AssetBundleLoadingScreen.GetInstance().ShowByBundleInfos(bundleInfoList, OnComplete);
							}
							else {
								AssetBundleLoadingScreen.GetInstance().NotShowByBundleInfos(bundleInfoList, OnComplete);
							}
							OnLeaveScene(sceneName);
						}
					});
				}
			}, () => {
				if (Application.loadedLevelName != "TallafenOpening") {
					Application.LoadLevel("TallafenOpening");
				}
			}, true);
		}

		/// <summary>
		/// Loads the scene as soon as the player model is fetched, with no bundle step.
		/// </summary>
		private void OpenSceneForOpening(string sceneName) {
			ModelManager<MyModelManager, MyModel>.I.GetModel((JSONObject my) =>
			{
				OnLeaveScene(sceneName);
				Application.LoadLevel(sceneName);
			}, () => {
				if (Application.loadedLevelName != "TallafenOpening") {
					Application.LoadLevel("TallafenOpening");
				}
			}, false);
		}

		private void OnLeaveScene(string sceneName) {
			if (!Util.IsNull(m_CurrentReceiver)) {
				m_CurrentReceiver.OnLeaveScene();
			}
			
			m_CurrentReceiver = null;
			m_UnitCurrentReceiver = null;
			m_ArugiraChallengeReceiver = null;
		}

		private Action m_AssetBundleLoadCallback;
		/// <summary>
		/// Sends the Wi-Fi state to the server as the string "true" or "false". The callback is
		/// stored and later run once, from Show or from OnCompleteLoadAssetBundle.
		/// </summary>
		public void LoadAssetBundle(Action callback)
		{
			AssetBundleLoadingScreen.Acquire();

			Hashtable param = new Hashtable();
			if (NetworkNative.isWifiConnected()) {
				param.Add("wifi", "true");
			}
			else {
				param.Add("wifi", "false");
			}

			HTTP.AjaxRequest("bundle/list", param, (json) => {
				StartCoroutine(Show(json));
			});

			m_AssetBundleLoadCallback = callback;
		}

		/// <summary>
		/// Waits one frame at a time until the bundle loading screen exists. StartCoroutine runs
		/// the nested routine up to its first yield, and its wait loop does not yield here, so
		/// BundleInfoUtil.ParseBundleInfo is reached before StartCoroutine returns.
		/// </summary>
		private IEnumerator Show(JSONObject json)
		{
			while (AssetBundleLoadingScreen.GetInstance() == null)
			{
				yield return 0;
			}

			List<BundleInfo> bundleInfoList = new List<BundleInfo>();
			StartCoroutine(ParseBundleInfo(json, (bundlesInfos) => {
				bundleInfoList = bundlesInfos;
			}));
			
			// When nothing must be downloaded, the loading screen is hidden and the stored
			// callback runs immediately. Clearing the callback stops it from firing twice.
			if (Singleton<AssetBundleLoader>.I.NeedLoadingFromWWW(bundleInfoList)) {
				AssetBundleLoadingScreen.GetInstance().ShowByBundleInfos(bundleInfoList, OnCompleteLoadAssetBundle);
			}
			else {
				OnCompleteLoadScene();

				if (m_AssetBundleLoadCallback != null)
				{
					m_AssetBundleLoadCallback();
					m_AssetBundleLoadCallback = null;
				}
			}
		}

		private IEnumerator ParseBundleInfo(JSONObject json, Action<List<BundleInfo>> callBack)
		{
			while (AssetBundleLoadingScreen.GetInstance() == null)
			{
				yield return 0;
			}

			BundleInfoUtil.ParseBundleInfo(json, callBack);
		}

		private void OnCompleteLoadAssetBundle(bool result, string error)
		{
			AssetBundleLoadingScreen.GetInstance().OnComplete(result, error, () => {
				OnCompleteLoadScene();

				if (m_AssetBundleLoadCallback != null)
				{
					m_AssetBundleLoadCallback();
					m_AssetBundleLoadCallback = null;
				}
			});
		}

		/// <summary>
		/// The continuation first hides the loading screen (except for the listed scenes). It then
		/// starts a background download, with argument 3.0f for the tutorial battle, 1.0f for farm,
		/// quest or unit, and none otherwise. Last, it loads openSceneName.
		/// </summary>
		private void OnComplete(bool result, string error) 
		{
			AssetBundleLoadingScreen.GetInstance().OnComplete(result, error, () => 
			{	
				OnCompleteLoadScene();

				if (openSceneName == "TutorialTallafenBattle") {
					AssetBundleLoader.StartBackgroundDownload(3.0f);
				}
				else if (openSceneName == "TallafenFarm" ||
				         openSceneName == "TallafenQuest" ||
				         openSceneName == "TallafenUnit")
				{
					AssetBundleLoader.StartBackgroundDownload(1.0f);
				}

				string sceneName = openSceneName;
				Application.LoadLevel(sceneName);
			});
		}
		
		/// <summary>
		/// Frees unused assets. It leaves the loading screen up for the scenes in
		/// DontCallHideLodingScreenScenes, matched against openSceneName.
		/// </summary>
		public void OnCompleteLoadScene()
		{
			Resources.UnloadUnusedAssets();
			if (System.Array.IndexOf(DontCallHideLodingScreenScenes, openSceneName) == -1)
			{
				HideLoadingScreen(null);
			}
		}
		
		public void ShowLoadingScreen(bool withHint, Action callback)
		{
			ShowLoadingScreen(callback, true, withHint);
		}
		
		public void ShowLoadingScreenWithoutFade(bool withHint, Action callback)
		{
			ShowLoadingScreen(callback, false, withHint);
		}
		
		public void HideLoadingScreen(Action callback)
		{
			HideLoadingScreen(callback, true);
		}
		
		public void HideLoadingScreenWithoutFade(Action callback)
		{
			HideLoadingScreen(callback, false);
		}
		
		/// <summary>
		/// Input is blocked by disabling every EventDispatcher except those on GameObjects named in
		/// DontDisableLoadingScreenEventDispatchers. With a fade, the header and footer are hidden
		/// and the loading screen appears after the fade-out. Without one, it appears at once. The
		/// callback runs only after the screen is shown.
		/// </summary>
		private void ShowLoadingScreen(Action callback, bool isFade, bool withHint)
		{
			EventDispatcher[] eventDispatcherAry = (EventDispatcher[])FindObjectsOfType(typeof(EventDispatcher));
			foreach (EventDispatcher dispatcher in eventDispatcherAry)
			{
				if (Array.IndexOf(DontDisableLoadingScreenEventDispatchers, dispatcher.gameObject.name) == -1)
				{
					dispatcher.SetEnable(false);
				}
			}
			
			Action processCallback = () => {
				m_LoadingScreen.SetLoading();

				if (withHint)
				{
					m_LoadingScreen.ShowWithHint();
				}
				else
				{
					m_LoadingScreen.Show();
				}

				if (callback != null)
				{
					callback();
				}
			};
			
			if (isFade)
			{
				UiController.GetInstance().UiHeader.Hide();
				UiController.GetInstance().UiFooter.Hide();
				UiController.GetInstance().FadeOut(processCallback);
			}
			else
			{
				processCallback();
			}
		}
		
		/// <summary>
		/// Re-enables every EventDispatcher found, then hides the loading screen before any
		/// fade-in. The callback waits for the fade-in to finish when isFade is true.
		/// </summary>
		private void HideLoadingScreen(Action callback, bool isFade)
		{
			EventDispatcher[] eventDispatcherAry = (EventDispatcher[])FindObjectsOfType(typeof(EventDispatcher));
			foreach (EventDispatcher dispatcher in eventDispatcherAry)
			{
				dispatcher.SetEnable(true);
			}
			
			m_LoadingScreen.Hide();

			Action processCallback = () => {
				if(callback != null)
				{
					callback();
				}
			};
			
			if (isFade)
			{
				UiController.GetInstance().FadeIn(processCallback);
			}
			else
			{
				processCallback();
			}
		}
		
		/// <summary>
		/// Incoming server data is dropped when no scene receiver is registered.
		/// </summary>
		public void ReceiveJsonDataFromServer(string jsonStr)
		{
			if (m_CurrentReceiver == null)
			{
				return;
			}

			JSONObject json = new JSONObject(jsonStr);
			m_CurrentReceiver.OnReceiveData(json);
		}
		
		public void OnTouchLoadingScreen()
		{
		}
		
		public void OnTouchBackButton()
		{
			if (m_CurrentReceiver == null)
			{
				return;
			}
			m_CurrentReceiver.OnTouchBackButton();
		}
		
		/// <summary>
		/// Returns false when no receiver is registered. Otherwise it returns the receiver's
		/// answer.
		/// </summary>
		public bool OnTouchAndroidBackKey()
		{
			if (m_CurrentReceiver == null)
			{
				return false;
			}
			return m_CurrentReceiver.OnTouchAndroidBackKey();
		}
		
		public void OnTouchSortButton()
		{
			if (m_UnitCurrentReceiver == null)
			{
				return;
			}
			m_UnitCurrentReceiver.OnTouchSortButton();
		}
		
		public void OnTouchLevelUpButton()
		{
			if (m_UnitCurrentReceiver == null)
			{
				return;
			}
			m_UnitCurrentReceiver.OnTouchLevelUpButton();
		}
		
		public void OnTouchCompoButton()
		{
			if (m_UnitCurrentReceiver == null)
			{
				return;
			}
			m_UnitCurrentReceiver.OnTouchCompoButton();
		}
		
		public void OnChangeAssetBundle(List<BundleInfo> downloadList)
		{
			m_GameData.OnChangeAssetBundle(downloadList);
		}
		
		public void OnTouchMenu(UiController.MenuType type)
		{
			if (m_CurrentReceiver == null)
			{
				return;
			}
			m_CurrentReceiver.OnTouchMenu(type);
		}
		
		public void OnTouchArugiraChallengeButton()
		{
			if (m_ArugiraChallengeReceiver == null)
			{
				return;
			}
			
			m_ArugiraChallengeReceiver.OnTouchChangeButton();
		}
		
		public void OnTouchClearTimePopupButton()
		{
			if (m_ClearTimePopupReceiver == null)
			{
				return;
			}
			
			m_ClearTimePopupReceiver.OnTouchClearTimePopupButton();
		}
		
		public void OnTouchPVPHelpButton()
		{
			if (m_PVPHelpEventReceiver == null)
			{
				return;
			}
			
			m_PVPHelpEventReceiver.OnTouchPVPHelpButton();
		}
		
		/// <summary>
		/// Google Play unlock results go to the Arugira challenge receiver.
		/// </summary>
		public void OnCompleteGooglePlayUnlock(string key)
		{
			if (m_ArugiraChallengeReceiver == null)
			{
				return;
			}
			
			m_ArugiraChallengeReceiver.OnCompleteGooglePlayUnlock(key);
		}

		/// <summary>
		/// Unlike ShowLoadingScreen, these set only the screen's mode and show it. They leave
		/// EventDispatchers alone and use no fade.
		/// </summary>
		public void ShowLoading()
		{
			m_LoadingScreen.SetLoading();
			m_LoadingScreen.Show();
		}

		public void ShowCommunicating()
		{
			m_LoadingScreen.SetCommunicating();
			m_LoadingScreen.Show();
		}

		public void ShowMatching()
		{
			m_LoadingScreen.SetMatching();
			m_LoadingScreen.Show();
		}

		public void ShowWaiting()
		{
			m_LoadingScreen.SetWaiting();
			m_LoadingScreen.Show();
		}
		
		public void HideLoading()
		{
			m_LoadingScreen.Hide();
		}

		/// <summary>
		/// True when the owned character count has reached the "maxUc" limit. With maxUc 100, 100
		/// owned characters gives true and 99 gives false.
		/// </summary>
		public bool IsMaxChara()
		{
			if(ModelManager<MyModelManager, MyModel>.I.Json.GetField("maxUc").i <= ModelManager<UserCharaModelManager, UserCharaModel>.I.Json.list.Count) {
				return true;
			}
			return false;
		}
		
		public void MaxCharaPopUp()
		{
			PopupDialog.I.OpenOk("キャラの所持上限に達しています", (button) => {
				switch (button)
				{
				case PopupDialog.ButtonType.Ok:
					break;
				}
			});
		}

		/// <summary>
		/// An "error" or "message" field shows that text, and OK returns to the opening scene
		/// without running the callback. "ModeSelected" checks the "battle" flag and
		/// "MultiSelected" checks the "multi" flag. A value of 1 shows the update popup, hides the
		/// loading screen and skips the callback. Any other pattern runs the callback directly.
		/// </summary>
		public void CheckNeedUpdate(string patternName, Action callback) {
			bool isNeed = false;
			HTTP.AjaxRequest("compatible-app-version/check", null, (data) => {
				if (data.GetField("error") != null) {
					PopupDialog.I.OpenOk(data.GetField("error").str, (bType) => {
						switch (bType) {
						case PopupDialog.ButtonType.Ok:
							OpenScene(Scene.TallafenOpening.ToString());
							break;
						}
					});
				}
				else if (data.GetField("message") != null) {
					PopupDialog.I.OpenOk(data.GetField("message").str, (bType) => {
						switch (bType) {
						case PopupDialog.ButtonType.Ok:
							OpenScene(Scene.TallafenOpening.ToString());
							break;
						}
					});
				}
				else {
					JSONObject compatible = data.GetField("compatible");
					switch (patternName) {
					case "ModeSelected":
						{
							int battle = compatible.GetField("battle").i;
							if (battle == 1) {
								ShowVersionupPopup();
								HideLoading();
								isNeed = true;
							}
						}
						break;
					case "MultiSelected":
						{
							int multi = compatible.GetField("multi").i;
							if (multi == 1) {
								ShowVersionupPopupMulti();
								HideLoading();
								return ;
							}
						}
						break;
					}
					if (!isNeed && callback != null) {
						callback();
					}
				}
			});
		}

		/// <summary>
		/// Same flow as CheckNeedUpdate, keyed by scene name. TallafenBattle checks the "battle"
		/// flag and every other scene checks the "app" flag.
		/// </summary>
		private void NeedUpdate(string sceneName, Action callback = null, bool isMultiBattle = false) {
			HTTP.AjaxRequest("compatible-app-version/check", null, (data) => {
				if (data.GetField("error") != null) {
					PopupDialog.I.OpenOk(data.GetField("error").str, (bType) => {
						switch (bType) {
						case PopupDialog.ButtonType.Ok:
							OpenScene(Scene.TallafenOpening.ToString());
							break;
						}
					});
				}
				else if (data.GetField("message") != null) {
					PopupDialog.I.OpenOk(data.GetField("message").str, (bType) => {
						switch (bType) {
						case PopupDialog.ButtonType.Ok:
							OpenScene(Scene.TallafenOpening.ToString());
							break;
						}
					});
				}
				else {
					JSONObject compatible = data.GetField("compatible");
					switch (sceneName) {
					case "TallafenBattle":
						{
							int battle = compatible.GetField("battle").i;
							if (battle == 1) {
								ShowVersionupPopup();
								HideLoading();
								return ;
							}
						}
						break;
					default:
						{
							int app = compatible.GetField("app").i;
							if (app == 1) {
								ShowVersionupPopup();
								HideLoading();
								return ;
							}
						}
						break;
					}
					if (callback != null) {
						callback();
					}
				}
			});
		}

		/// <summary>
		/// Every button press opens the store page, and there is no way to close the popup.
		/// </summary>
		public void ShowVersionupPopup() {
			PopupDialog.I.OpenCustomButton(Util.Translate("NEED_UPDATE"), (bType) => {
				NetworkNative.goGooglePlayMyself();
			}, Util.Translate("NEED_UPDATE_DOWNLOAD_BUTTON"));
		}
		
		public void ShowVersionupPopupMulti() {
			// This one has a close button, and only Yes opens the store page.
			PopupDialog.I.OpenCustomButtonWithClose(Util.Translate("NEED_UPDATE_MULTI"), (bType) => {
				switch (bType) {
				case PopupDialog.ButtonType.Yes:
					NetworkNative.goGooglePlayMyself();
					break;
				}
			}, Util.Translate("NEED_UPDATE_DOWNLOAD_BUTTON"));
		}

		/// <summary>
		/// Compares openSceneName, which changes when a transition starts, not when the level
		/// finishes loading.
		/// </summary>
		public bool IsSatusScene() {
			bool isStatusScene = false;
			if (openSceneName == Scene.TallafenStatus.ToString()) {
				isStatusScene = true;
			}

			return isStatusScene;
		}

		/// <summary>
		/// For the five menu scenes, it switches through UiController.OnChangeMenu instead of
		/// loading a level. Any other previous scene is reopened by name through OpenScene, which
		/// includes the version check.
		/// </summary>
		public void OpenPrevScene() {
			UiController.MenuType menuType = UiController.MenuType.Farm;
			switch (prevSceneName) {
			case "TallafenFarm":
				menuType = UiController.MenuType.Farm;
				break;
			case "TallafenQuest":
				menuType = UiController.MenuType.Quest;
				break;
			case "TallafenUnit":
				menuType = UiController.MenuType.Unit;
				break;
			case "TallafenGacha":
				menuType = UiController.MenuType.Gacha;
				break;
			case "TallafenStatus":
				menuType = UiController.MenuType.Status;
				break;
			default:
				OpenScene(prevSceneName);
				return ;
			}
			UiController.GetInstance().OnChangeMenu(menuType, true);
		}
	}
}
