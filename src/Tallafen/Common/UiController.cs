/*
 * Keeps one persistent UI root that owns the header, footer, popup layer, slide view, web view,
 * fade screen and cookie screen, and routes input and scene changes through them. GetInstance
 * reuses or creates the root. Only a newly instantiated root runs Init, which wires the children
 * by fixed child paths and starts the info and tips requests. Touch events go to the listed event
 * dispatchers in descending camera depth until one handles them, and then fall back to the scene
 * manager's dispatcher. The class also tracks server time, picks random tips by type, maps menu
 * choices to scene loads and handles the Escape key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Tallafen.Status;

namespace Tallafen.Common
{

	public partial class UiController : MonoBehaviour
	{
		/// <summary>
		/// Handed as-is to GameInfoRequest callbacks.
		/// </summary>
		public List<InfoData> InfosData = new List<InfoData>();
		private List<Tips> allTips = new List<Tips>();
		/// <summary>
		/// Set far in the past so that the first RefreshTips call always finds the interval elapsed
		/// and reloads the tips.
		/// </summary>
		[SerializeField]
		private DateTime lastTipsCheckListTime = DateTime.Parse("2009/10/01 00:00");
		/// <summary>
		/// Minimum number of seconds between tip reloads in RefreshTips; 3600 is one hour.
		/// </summary>
		[SerializeField]
		private double tipsListCheckInterval = 3600;
		/// <summary>
		/// Dispatchers tried by DispatchEvent. Init adds the popup and main dispatchers, and the
		/// cookie screen and AddEventDispatcher add more. Insertion order does not matter, because
		/// DispatchEvent sorts by camera depth.
		/// </summary>
		private List<EventDispatcher> m_EventDispatcherList = new List<EventDispatcher>();

		public Camera UiCamera
		{
			// Reads the main dispatcher found in Init, so it is usable only after Init has run.
			get { return m_EventDispatcher.GetComponent<Camera>(); }
		}

		public EventDispatcher PopupEventDispatcher
		{
			get { return m_PopupEventDispatcher; }
			set { m_PopupEventDispatcher = value; }
		}

		public UiHeader UiHeader
		{
			get { return m_UiHeader; }
		}

		public UiFooter UiFooter
		{
			get { return m_UiFooter; }
		}

		public SlideEventView SlideEventView
		{
			get { return m_SlideEventView; }
		}

		public NativeSceneManager NativeSceneManager
		{
			get { return m_NativeSceneManager; }
		}

		public PopupDialog PopupDialog
		{
			get { return m_PopupDialog; }
		}

		public WebViewManager WebViewManager
		{
			get { return m_WebViewManager; }
		}

		public Transform PopupViewTrans
		{
			get { return m_PopupViewTrans; }
		}

		public JSONObject PopupWebView
		{
			get { return m_PopupWebView; }
			set { m_PopupWebView = value; }
		}

		public bool IsOpenPopupWebViewAfter
		{
			get { return m_IsOpenPopupWebViewAfter; }
			set { m_IsOpenPopupWebViewAfter = value; }
		}

		public int ForceChapterID
		{
			get { return m_ForceChapterID; }
			set { m_ForceChapterID = value; }
		}

		public int ForceStoryID
		{
			get { return m_ForceStoryID; }
			set { m_ForceStoryID = value; }
		}

		public int PrevBattleType
		{
			get { return m_PrevBattleType; }
			set { m_PrevBattleType = value; }
		}

		public int PrevQuestType
		{
			get { return m_PrevQuestType; }
			set { m_PrevQuestType = value; }
		}

		private EventDispatcher m_EventDispatcher;
		private EventDispatcher m_PopupEventDispatcher;
		private UiHeader m_UiHeader;
		private UiFooter m_UiFooter;
		private SlideEventView m_SlideEventView;
		[SerializeField]
		private GameObject m_NativeSceneManagerPrefab;
		private NativeSceneManager m_NativeSceneManager;
		[SerializeField]
		private GameObject m_AppHelperPrefab;
		public bool m_AiMode = false;
		[SerializeField]
		private PopupDialog m_PopupDialogPrefab;
		private PopupDialog m_PopupDialog;
		private static UiController m_Instance;
		[SerializeField]
		private WebViewManager m_WebViewManagerPrefab;
		private WebViewManager m_WebViewManager;
		public UiControllerDebug m_Debug;
		private Transform m_PopupViewTrans;
		private JSONObject m_PopupWebView;
		private bool m_IsOpenPopupWebViewAfter;
		[SerializeField]
		private CookieController m_cookiePrefab;
		private CookieController m_cookieController;
		[SerializeField]
		private UiFadeScreen m_FadeScreen;
		private GameObject m_RedBg;
		private IUiCookieEventReceiver m_CookieEventReceiver;
		private int m_ForceChapterID;
		private int m_ForceStoryID;
		private int m_PrevBattleType;
		private int m_PrevQuestType = 1;
		/// <summary>
		/// Stays false until getTips(string) first returns a tip; while it is false, tutorial tips
		/// come only from type 3.
		/// </summary>
		private bool showFirstTip;

		/// <summary>
		/// Set by SetDefaultTimeout and cleared by SetNeverSleep, so a NeverSleep request during
		/// the delay cancels the pending restore of the system sleep setting.
		/// </summary>
		[SerializeField]
		private bool waitingSetDefaultTimeout = false;
		/// <summary>
		/// These hold the server clock reading and the local clock at the moment it arrived;
		/// ServerNow adds the local time elapsed since then to the server value.
		/// </summary>
		private DateTime m_ServerTime;
		private DateTime m_LocalTime;

		public void SetCookieEventReceiver(IUiCookieEventReceiver receiver)
		{
			m_CookieEventReceiver = receiver;
		}

		/// <summary>
		/// Returns the instance without searching for or creating one, so it is null until
		/// GetInstance has assigned it.
		/// </summary>
		public static UiController GetInstanceIfPossible()
		{
			if (m_Instance != null)
			{
				return m_Instance;
			}

			return null;
		}

		public static UiController GetInstance()
		{
			if (m_Instance != null)
			{
				return m_Instance;
			}

			// A UiController already in the scene is reused, and Init is not called on it.
			m_Instance = FindObjectOfType<UiController>();
			if (m_Instance != null)
			{
				return m_Instance;
			}

			// As a last resort, the prefab is loaded from Resources; Init runs only for this fresh
			// copy.
			GameObject prefab = Resources.Load("UiController") as GameObject;
			GameObject clone = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			clone.name = "UiController";
			m_Instance = clone.GetComponent<UiController>();
			m_Instance.Init();
			return m_Instance;
		}

		/// <summary>
		/// The static reference is not cleared, but Unity's overloaded null check makes a destroyed
		/// object compare as null, so a later GetInstance searches or creates again.
		/// </summary>
		public static void Destroy()
		{
			if (m_Instance == null)
			{
				return;
			}

			Destroy(m_Instance.gameObject);
		}

		void Awake ()
		{
			// The UI root survives scene loads, so one instance serves every scene.
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// Example: the server sent 12:00:00 when the local clock read 09:30:00, so at local
		/// 09:30:10 this returns 12:00:10. Before any sync, both fields are default and the result
		/// equals the local time.
		/// </summary>
		public DateTime ServerNow { get {
			DateTime now = DateTime.Now;
			TimeSpan timeSpan = now - m_LocalTime;
            return m_ServerTime + timeSpan;
        } }

		public void SetServerTime(JSONObject data) {
			// A response without serverNow leaves the previous sync untouched.
			if (data.HasField("serverNow")) {
				m_ServerTime = DateTime.Parse(data.GetField ("serverNow").str);
				m_LocalTime = DateTime.Now;
			}
		}

		public void GameInfoRequest(Action<List<InfoData>> callback)
		{
			// The reply is used only to sync server time. The callback receives the current
			// InfosData list, not data parsed from this reply.
			HTTP.AjaxRequest("info/list", null, 
				json => {
					SetServerTime(json);
					if (callback != null) {
						callback(InfosData);
					}
				}
			);
		}

		private void setTips()
		{
			HTTP.AjaxRequest("tips/list", null, json =>
			{
				// A fresh list replaces allTips only when the reply's allTips array is non-empty,
				// so a missing or empty array keeps the previous tips. Entries without a body are
				// skipped.
				List<Tips> allStories = new List<Tips>();
				if (json.GetField("allTips") != null)
				{
					ArrayList list = json.GetField("allTips").list;
					if (list.Count > 0)
					{
						foreach (JSONObject field in list)
						{							
							if (field.GetField("body") != null)
							{
								Tips t = new Tips();
								string str = field.GetField("body").str;
								// Each body is passed through StoryMessage.BuildMessage, and the
								// message's full range is taken as the tip text.
								Episode.StoryMessage message2 = new Episode.StoryMessage(str);
								message2.BuildMessage();
								t.body = message2.GetMessage(0, message2.GetLength());
								t.type = (int)field.GetField ("type").n;
								allStories.Add (t);
							}
						}
						allTips = allStories;
					}
				}
			});
		}

		private void InfoRequest()
		{
			HTTP.AjaxRequest("info/list", null, 
				data => {
					SetServerTime(data);
				}
			);
		}

		/// <summary>
		/// Must run once before any member that uses the child references. FindChild returns null
		/// for a missing path, so a different prefab layout makes the following GetComponent calls
		/// throw.
		/// </summary>
		private void Init()
		{

			// native scene manager
			m_NativeSceneManager = FindObjectOfType<NativeSceneManager>();
			if (m_NativeSceneManager == null)
			{
				GameObject clone = Instantiate(m_NativeSceneManagerPrefab, new Vector3(0, 1500, 0), Quaternion.identity) as GameObject;
				m_NativeSceneManager = clone.GetComponent<NativeSceneManager>();
			}

			m_EventDispatcher = transform.FindChild("UiMainView/UiCamera").GetComponent<EventDispatcher>();

			m_UiHeader = transform.FindChild("UiMainView/TopOrigin/UiHeader").GetComponent<UiHeader>();
			m_UiHeader.Init(this);

			m_UiFooter = transform.FindChild("UiMainView/BottomOrigin/UiFooter").GetComponent<UiFooter>();
			m_UiFooter.Init(this);

			m_PopupViewTrans = transform.FindChild("PopupView");
			m_PopupEventDispatcher = m_PopupViewTrans.FindChild("PopupCamera").GetComponent<EventDispatcher>();

			m_SlideEventView = transform.FindChild("SlideEventView").GetComponent<SlideEventView>();
			m_SlideEventView.Init();

			// The web view is parented under the popup layer, moved to local z -450 and starts
			// hidden until opened.
			m_WebViewManager = Instantiate(m_WebViewManagerPrefab) as WebViewManager;
			m_WebViewManager.UiController = this;
			m_WebViewManager.transform.parent = m_PopupViewTrans;
			m_WebViewManager.transform.localPosition = new Vector3(0, 0, -450);
			m_WebViewManager.gameObject.SetActive(false);

			m_RedBg = transform.FindChild("BgView/CenterOrigin/RedBg").gameObject;

			InfoRequest();


			// Both built-in dispatchers join the list only after they have been found.
			m_EventDispatcherList.Add(m_PopupEventDispatcher);
			m_EventDispatcherList.Add(m_EventDispatcher);

			m_FadeScreen.Init();

			setTips();
		}

		/// <summary>
		/// Offers the event to each dispatcher from the highest camera depth down and stops at the
		/// first one that reports it handled. Example: with the popup camera at depth 10 and the
		/// main camera at depth 5, the popup gets first refusal. Every listed dispatcher needs a
		/// Camera component. If none handles the event, the scene manager's dispatcher decides the
		/// result.
		/// </summary>
		public bool DispatchEvent()
		{	
			foreach (EventDispatcher e in m_EventDispatcherList.OrderByDescending(e => e.GetComponent<Camera>().depth))
			{
				
				if (e.DispatchEvent())
				{
					return true;
				}
			}

			return m_NativeSceneManager.EventDispatcher.DispatchEvent();
		}

		public void SetHeaderBackgroundVisible(bool isVisible)
		{
			m_UiHeader.SetBackgroundVisible(isVisible);
		}

		public void SetHeaderVisible(bool isVisible)
		{
			// Showing the header also hides its clear-time and PVP help buttons, so screens that
			// need them must turn them back on after this call.
			if (isVisible)
			{
				m_UiHeader.Show();
				m_UiHeader.SetClearTimeButtonVisiBle(false);
				m_UiHeader.SetPVPHelpButton(false);
			}
			else
			{
				m_UiHeader.Hide();
			}
		}

		public void SetTitle(string title)
		{
			m_UiHeader.SetTitle(title);
		}

		public void SetTitle(string title, float fontSize) {

		}

		public void SetFooterVisible(bool isVisible)
		{
			if (isVisible)
			{
				m_UiFooter.Show();
			}
			else
			{
				m_UiFooter.Hide();
			}
		}

		public void SetFooterVisibleForce(bool isVisible)
		{
			if (isVisible)
			{
				m_UiFooter.ShowForce();
			}
			else
			{
				m_UiFooter.HideForce();
			}
		}

		public void SetBackButtonVisible(bool isVisible)
		{
			m_UiHeader.SetBackButtonVisible(isVisible);
		}

		public void SetBgVisible(bool visible)
		{
			m_RedBg.SetActive(visible);
		}

		public void SetArugiraChallengeButtonLabel(Sprite img)
		{
			m_UiHeader.SetArugiraChallengeButtonLabel(img);
		}

		public void SetArugiraChallengeButtonVisible(bool isVisible)
		{
			m_UiHeader.SetArugiraChallengeButtonVisible(isVisible);
		}

		/// <summary>
		/// On Escape, which Unity also reports for the Android back key, closes only the topmost
		/// open item in this order: web view, popup dialog, serial input popup, message confirm
		/// popup, cookie screen, then the visible back button. If no back button is shown and the
		/// scene manager does not handle the key, the app quits.
		/// </summary>
		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape)) // ESCキーを入力したら終了させる.
			{
				if (m_WebViewManager.IsOpened) {
					m_WebViewManager.Close();
				}
				else if (PopupDialog.I.IsOpen) {
					PopupDialog.I.OnCloseBackKey();
				}
				else {
					Transform trans = m_PopupViewTrans.FindChild("SerialInputPopup");
					if( trans != null ){
						SerialInputPopup serialInpupPopup = trans.GetComponent<SerialInputPopup>();
						serialInpupPopup.OnTouchCloseButton();
					}else {
						trans = m_PopupViewTrans.FindChild("SendMessageConfPopup");
						if( trans != null ){
							SendMessageConfPopup sendMessageConfPopup = trans.GetComponent<SendMessageConfPopup>();
							sendMessageConfPopup.OnTouchCloseButton();
						}else {
							if (m_cookieController != null)
							{
								// The cookie reference is dropped only when its back-key handler
								// reports that it has closed.
								if( m_cookieController.OnBackKey() )
								{
									m_cookieController = null;
								}
							}else {
								if (m_UiHeader.IsVisibleBackButton )
								{
									m_NativeSceneManager.OnTouchBackButton();
								}
								else
								{
									if( !m_NativeSceneManager.OnTouchAndroidBackKey() )
									{
										Native.applicationQuit();
									}
								}
							}
						}
					}
				}
			}
		}

		public void UpdateHeaderData(JSONObject data)
		{
			if (data == null)
			{
				return;
			}
			
			m_UiHeader.UpdateData(data);
		}

		public void UpdateHeaderExtData(JSONObject data)
		{
			if (data == null)
			{
				return;
			}

			m_UiHeader.UpdateExtData(data);
		}

		public enum MenuType
		{
			Farm,
			Quest,
			Unit,
			Gacha,
			Status
		}

		/// <summary>
		/// The scene manager is notified before the switch, so an unknown type still reaches it and
		/// then returns. A loading screen is shown first only when leaving the current level;
		/// choosing the menu of the scene already loaded reopens it directly.
		/// </summary>
		public void OnChangeMenu(MenuType type, bool resetTimeout = true)
		{
			m_NativeSceneManager.OnTouchMenu(type);

			NativeSceneManager.Scene sceneId;
			string sceneName = string.Empty;

			switch (type)
			{
			case MenuType.Farm:
				sceneName = "TallafenFarm";
				sceneId = NativeSceneManager.Scene.TallafenFarm;
				break;
			case MenuType.Quest:
				sceneName = "TallafenQuest";
				sceneId = NativeSceneManager.Scene.TallafenQuest;
				break;
			case MenuType.Unit:
				sceneName = "TallafenUnit";
				sceneId = NativeSceneManager.Scene.TallafenUnit;
				break;
			case MenuType.Gacha:
				sceneName = "TallafenGacha";
				sceneId = NativeSceneManager.Scene.TallafenGacha;
				break;
			case MenuType.Status:
				sceneName = "TallafenStatus";
				sceneId = NativeSceneManager.Scene.TallafenStatus;
				break;
			default:
				return;
			}

			if (Application.loadedLevelName != sceneName)
			{
				m_NativeSceneManager.ShowLoadingScreen(true, () =>
				{
					OpenScene(sceneName, sceneId, resetTimeout);
				});
			}
			else
			{
				OpenScene(sceneName, sceneId, resetTimeout);
			}
		}

		private void OpenScene(string name, NativeSceneManager.Scene sceneId, bool resetTimeout = true)
		{
			// The scene's asset bundle keys are fetched first, and the scene opens only in that
			// callback.
			AstBundles.Get(sceneId, astKeyList => {
				m_NativeSceneManager.OpenScene(name, astKeyList, false, true, resetTimeout);
			});
		}
		
		/// <summary>
		/// Keeps the footer's selected tab in step with the loaded scene; names outside the five
		/// menu scenes are ignored.
		/// </summary>
		public void OnChangeScene(string name)
		{
			switch (name)
			{
			case "TallafenFarm":
				m_UiFooter.OnChangeScene(MenuType.Farm);
				break;
			case "TallafenQuest":
				m_UiFooter.OnChangeScene(MenuType.Quest);
				break;
			case "TallafenUnit":
				m_UiFooter.OnChangeScene(MenuType.Unit);
				break;
			case "TallafenGacha":
				m_UiFooter.OnChangeScene(MenuType.Gacha);
				break;
			case "TallafenStatus":
				m_UiFooter.OnChangeScene(MenuType.Status);
				break;
			default:
				break;
			}
		}

		public void AddSlideEventReceiver(ISlideEventReceiver receiver)
		{
			m_SlideEventView.AddReceiver(receiver);
		}
		
		public void RemoveSlideEventReceiver(ISlideEventReceiver receiver)
		{
			m_SlideEventView.RemoveReceiver(receiver);
		}

		public void FadeOut(System.Action callback)
		{
			m_FadeScreen.FadeOut(callback);
		}

		public void FadeIn(System.Action callback)
		{
			m_FadeScreen.FadeIn(callback);
		}

		public void CreateCookieController()
		{
			CreateCookieController(()=>{ });
		}
		
		/// <summary>
		/// Requests the tips again at most once per tipsListCheckInterval. The timestamp is reset
		/// before the reply arrives, so a failed request still waits a full interval.
		/// </summary>
		public void RefreshTips()
		{
			var elapsedTime = DateTime.Now.Subtract(lastTipsCheckListTime);
			if( elapsedTime.TotalSeconds > tipsListCheckInterval ){
				lastTipsCheckListTime = DateTime.Now;
				setTips();
			}
		}
		
		/// <summary>
		/// Picks a random tip and skips any whose body equals excludeBody. During the tutorial, the
		/// first pick comes from type 3 and later picks from type 1; outside the tutorial, only
		/// type 2 is used. Returns null when nothing matches, and only a successful pick sets
		/// showFirstTip.
		/// </summary>
		public Tips getTips(string excludeBody = null)
		{
			if (allTips == null || allTips.Count == 0) {
				return null;
			}
			List<Tips> filtered = new List<Tips>();
			foreach (Tips tip in allTips) {
				if (excludeBody != null && excludeBody.Equals(tip.body)) {
				}
				else if (this.NativeSceneManager.TutorialManager.IsTutorial) {
					if (showFirstTip == false) {
						if (tip.type == 3){
							filtered.Add(tip);
						}
					}
					else if (tip.type == 1){
						filtered.Add(tip);
					}
				}
				else if (tip.type == 2){
					filtered.Add(tip);
				}
			}
			if (filtered.Count == 0) {
				return null;
			}
			showFirstTip = true;
			Tips t = filtered[UnityEngine.Random.Range(0, filtered.Count)];
			return t;
		}
		
		/// <summary>
		/// Returns a random tip of exactly the given type, or null if there is none; it leaves
		/// showFirstTip unchanged.
		/// </summary>
		public Tips getTips(int type)
		{
			if (allTips == null || allTips.Count == 0) {
				return null;
			}
			List<Tips> filtered = new List<Tips>();
			foreach(Tips tip in allTips) {
				if (tip.type == type) {
					filtered.Add(tip);
				}
			}
			if (filtered.Count == 0) {
				return null;
			}
			Tips t = filtered[UnityEngine.Random.Range(0, filtered.Count)];
			return t;
		}

        public Tips getBattleTips()
        {
            // Battle tips are the ones of type 4.
            return getTips(4);
        }

		/// <summary>
		/// Spawns the cookie screen as a child and adds its camera dispatcher to the event list. It
		/// also calls Util.HandleEventDispatcher with false for the cookie and popup dispatcher
		/// names, and closing repeats that call with true. The close callback runs onComplete
		/// first, then undoes the dispatcher changes, destroys the controller and notifies the
		/// receiver.
		/// </summary>
		public void CreateCookieController(Action onComplete)
		{
			m_cookieController = Instantiate(m_cookiePrefab) as CookieController;
			m_cookieController.gameObject.transform.parent = gameObject.transform;

			EventDispatcher m_cookieCameraDispatcher = m_cookieController.MainCamera.GetComponent<EventDispatcher>();
			m_EventDispatcherList.Add(m_cookieCameraDispatcher);
			Util.HandleEventDispatcher(false, m_cookieCameraDispatcher.name, m_PopupEventDispatcher.name);

			m_cookieController.CloseCallBack = () => {
				if( onComplete != null )
				{	
					onComplete();
				}

				Util.HandleEventDispatcher(true, m_cookieCameraDispatcher.name, m_PopupEventDispatcher.name);
				m_EventDispatcherList.Remove(m_cookieCameraDispatcher);

				Destroy(m_cookieController);

				if (m_CookieEventReceiver != null)
				{
					m_CookieEventReceiver.OnClose();
				}

				// Clearing the field makes OnCompletePurchase and the Escape handling take their
				// other paths.
				m_cookieController = null; };


			if (m_CookieEventReceiver != null)
			{
				m_CookieEventReceiver.OnOpen();
			}

			m_cookieController.Show();
		}

		public void AddEventDispatcher(EventDispatcher eventDispatcher)
		{
			m_EventDispatcherList.Add(eventDispatcher);
		}

		public void RemoveEventDispatcher(EventDispatcher eventDispatcher)
		{
			m_EventDispatcherList.Remove(eventDispatcher);
		}
		

		public void RefreshHeaderLeaderCharaImage()
		{	
			JSONObject json = ModelManager<MyModelManager, MyModel>.I.Json;
			int lCIID = ( int )json.GetField("lCIID").n;
			m_UiHeader.SetLeaderCharaImage(lCIID);
		}
		
		/// <summary>
		/// Passes a purchase result to the open cookie screen, or else to the one under a root
		/// StatusController object if that exists; otherwise nothing receives it.
		/// </summary>
		public void OnCompletePurchase(string productId)
		{
			if( m_cookieController != null )
			{
				m_cookieController.OnCompleted(productId);
			}else{
				GameObject obj = GameObject.Find("/StatusController");
				if( obj != null ){
					StatusController controller = obj.GetComponent<StatusController>();
					controller.CookieView.CookieController.OnCompleted(productId);
				}
			}
		}

		public void SetNeverSleep()
		{
			waitingSetDefaultTimeout = false;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		/// <summary>
		/// Restores the system sleep timeout after delay seconds unless SetNeverSleep is called in
		/// between. The coroutine is started by name, so StopCoroutine with that name can stop it.
		/// </summary>
		public void SetDefaultTimeout(float delay)
		{
			waitingSetDefaultTimeout = true;
			StartCoroutine("SetDelayDefaultTimeout", delay);
		}

		private IEnumerator SetDelayDefaultTimeout(float delay)
		{	
			yield return new WaitForSeconds(delay);

			if( waitingSetDefaultTimeout )	
			{
				waitingSetDefaultTimeout = false;
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
			yield return 0;
		}

		/// <summary>
		/// Farm notices default to on unless the setting is exactly "off".
		/// </summary>
		public bool IsFarmNotice(){
			bool ret = true;
			JSONObject json = ModelManager<UserSettingModelManager, UserSettingModel>.I.Json;
			if( json.HasField( "farmNotice" ) && json.GetField( "farmNotice" ).str.Equals( "off" ) ) {
				ret = false;
			}
			return ret;
		}
		
		/// <summary>
		/// Night notices default to off unless the setting is exactly "on".
		/// </summary>
		public bool IsFarmNightNotice(){
			bool ret = false;
			JSONObject json = ModelManager<UserSettingModelManager, UserSettingModel>.I.Json;
			if( json.HasField( "farmNightNotice" ) && json.GetField( "farmNightNotice" ).str.Equals( "on" ) ) {
				ret = true;
			}
			return ret;
		}

		public void OpenWebView(Action closeCallback = null)
		{
	        // PopupWebView must be set beforehand. With both a title and a url, it opens the page
	        // and clears the pending request; otherwise nothing changes.
	        if (m_PopupWebView.HasField("title") && m_PopupWebView.HasField("url"))
	        {
				string url = m_PopupWebView.GetField("url").str;
				string title = m_PopupWebView.GetField("title").str;
		        m_WebViewManager.SetTitle(title);
				m_WebViewManager.Open(url, null, true, closeCallback);
		        m_PopupWebView = null;
	            IsOpenPopupWebViewAfter = false;
	        }
		}
		
		/// <summary>
		/// One info entry, filled by Init from a JSON object's type string and cnt count.
		/// </summary>
		public class InfoData
		{
			public string type;
			public int count;
			
			public InfoData () {}
			public void Init( JSONObject json ){
				type = json.GetField( "type" ).str;
				count = json.GetField( "cnt" ).i;
			}
		}
	}
}
