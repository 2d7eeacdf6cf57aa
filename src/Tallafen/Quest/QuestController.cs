/*
 * Drives the quest menu scene. Init makes sure one websocket object and one CoopManager exist,
 * then waits for the info model before it builds the views, registers the state classes and routes
 * to the first screen. The routing reads the "QuestResult" entry of the shared quest data, which a
 * finished battle or episode leaves behind. That result restores the selections in the
 * QuestContext, can start a follow-up episode, and decides which list or multiplayer screen opens.
 * The quest data is cleared after use. The remaining methods create coop and PvP rooms through
 * CoopManager and fall back to the top state when creation or connection fails.
 */
using UnityEngine;
using System.Collections;
using Coop = Tallafen.Coop;
using System;
using Tallafen.Common;
using Tallafen.Battle;
using Tallafen.Episode;

namespace Tallafen.Quest
{
	/// <summary>
	/// Init registers this object as the NativeSceneManager's event receiver, and only after that
	/// do the scene callbacks further down (OnRestartScene, OnTouchBackButton and the others) reach
	/// it.
	/// </summary>
	public class QuestController : MonoBehaviour, ISceneEventReceiver
	{
		/// <summary>
		/// A plain serializable record. Unlike StoryInfo, GuerrillaInfo and LevelInfo it has no
		/// JSON constructor, so its fields are assigned one by one.
		/// </summary>
		[Serializable]
		public class ChapterInfo
		{
			public int chapterId;
			public int level;
			public string name;
			public bool isNew;
			public bool isClear;
			public JSONObject incentives;
			public int storyClearP;
			public int stageClearP;
			public bool isBeingBuilt;
		}

		[Serializable]
		public class StoryInfo
		{
			public int chapterId;
			public int storyId;
			public int level;
			public int no;
			public string name;
			public bool isNew;
			public bool isClear;
			public bool isClearNormal;
			public bool isClearDifficult;
			public bool isClearChallenge;
			public bool isClearAmazing;
			public bool isGooglePlayReview; // レビュー投稿ボタンを表示する

			/// <summary>
			/// Leaves every field at its type default.
			/// </summary>
			public StoryInfo()
			{
			}

			/// <summary>
			/// From a story entry of the server (the keys of quest/chapter-story-list's stories);
			/// a key that is absent leaves its default.
			/// </summary>
			public StoryInfo(JSONObject json)
			{
				// Numbers are read from the float accessor n and truncated by the int cast, so
				// 12.0 becomes 12 and 3.7 would become 3. The server key "id" fills storyId and
				// "title" fills name.
				if (json.HasField("chapterId")) chapterId = (int)json.GetField("chapterId").n;
				if (json.HasField("id")) storyId = (int)json.GetField("id").n;
				if (json.HasField("level")) level = (int)json.GetField("level").n;
				if (json.HasField("no")) no = (int)json.GetField("no").n;
				if (json.HasField("title")) name = json.GetField("title").str;
				if (json.HasField("newFlg")) isNew = json.GetField("newFlg").b;
				if (json.HasField("clearFlg")) isClear = json.GetField("clearFlg").b;
				if (json.HasField("clearNormal")) isClearNormal = json.GetField("clearNormal").b;
				if (json.HasField("clearDifficult")) isClearDifficult = json.GetField("clearDifficult").b;
				if (json.HasField("clearChallenge")) isClearChallenge = json.GetField("clearChallenge").b;
				if (json.HasField("clearAmazing")) isClearAmazing = json.GetField("clearAmazing").b;
				if (json.HasField("googlePlayReview")) isGooglePlayReview = json.GetField("googlePlayReview").b;
			}
		}

		[Serializable]
		public class StageInfo
		{
			/// <summary>
			/// STORY is 1, so NORMAL is 2 and ETC is 3. The field's default value 0 matches none of
			/// these names.
			/// </summary>
			public enum TYPE { STORY = 1, NORMAL, ETC };

			public TYPE type;
			public int chapterId;
			public int storyId;
			public int stageId;
			public int level;
			public string name;
			public int episodeNo;
			public int episodeCondition;
			public int episodeParameter;
			public Vector2 pos;
			public bool isNew;
			public bool isClear;
			public bool isLock;
			public bool isEffect;
			public bool isNextAutoPlay;
			public bool isLastStageInStory;
			public string stageTermText;
			public bool isOpenStage;
            public bool isShowClearTimePopup;
			public JSONObject imgPath;
			public JSONObject buttonInfo;
		}

		/// <summary>
		/// Another plain record with no JSON constructor. Only type, rarity and unitLevel have
		/// non-zero defaults (1, 10 and 1).
		/// </summary>
		[Serializable]
		public class FriendInfo
		{
			public int id;
			public string name;
			public int type = 1;
			public int level;
			public int rarity = 10;
			public int unitLevel = 1;
			public string apl;
			public string leaderCharaName;
			public int leaderCharaId; 
			public int leaderCharaImageId;
			public int charaLv;
			public int hp;
			public int atk;
			public string skillName;
			public int skillLv;
			public bool isFriend;
			public bool isMutual;
			public int evo;
			public int melv;
			public string skillGattaiName;
		}

		[Serializable]
		public class GuerrillaInfo
		{
			public int guerrillaId;
			public int level;
			public string chapterId;
			public string title;
			public string imagePath = string.Empty;
			public int gNo;
			public bool isNew;
			public bool isClear;
			public bool isClearNormal;
			public bool isClearDifficult;
			public bool isClearChallenge;
			public bool isClearAmazing;
			public bool isGooglePlayReview; // レビュー投稿ボタンを表示する
			public string text = string.Empty;
			/// <summary>
			/// new DateTime(0) is the same value as DateTime.MinValue. A guerrilla whose JSON has
			/// no "expiredAt" key keeps it.
			/// </summary>
			public DateTime expiredAt = new DateTime(0);

			public GuerrillaInfo()
			{
			}

			/// <summary>
			/// From a guerrillaInfo of guerrilla/guerrillas-list; a key that is absent leaves its default.
			/// </summary>
			public GuerrillaInfo(JSONObject json)
			{
				// This constructor never reads chapterId, the four per-difficulty clear flags or
				// isGooglePlayReview, so those keep their defaults.
				if (json.HasField("id")) guerrillaId = (int)json.GetField("id").n;
				if (json.HasField("level")) level = (int)json.GetField("level").n;
				if (json.HasField("no")) gNo = (int)json.GetField("no").n;
				if (json.HasField("title")) title = json.GetField("title").str;
				if (json.HasField("imagePath")) imagePath = json.GetField("imagePath").str;
				if (json.HasField("newFlg")) isNew = json.GetField("newFlg").b;
				if (json.HasField("clearFlg")) isClear = json.GetField("clearFlg").b;
				if (json.HasField("text")) text = json.GetField("text").str;
				// DateTime.Parse uses the current culture and throws FormatException on a string
				// it cannot read. Nothing here catches that.
				if (json.HasField("expiredAt")) expiredAt = DateTime.Parse(json.GetField("expiredAt").str);
			}
		}

		[Serializable]
		public class LevelInfo
		{
			/// <summary>
			/// STORY is 1, BATTLE is 2 and ETC is 3.
			/// </summary>
			public enum TYPE { STORY = 1, BATTLE, ETC };

			public TYPE type;
			public int storyId;
			public int stageId;
			public int no;
			public int level;
			public string name;
			public int episodeNo;
			public int episodeCondition;
			public int episodeParameter;
			public Vector2 pos;
			public bool isNew;
			public bool isClear;
			public bool isLock;
			public bool isEffect;
			public bool isNextAutoPlay;
			public bool isLastStageInStory;
			public string stageTermText;
			public bool isOpenStage;
			public string imagePath = string.Empty;

			public LevelInfo()
			{
			}

			/// <summary>
			/// From a stage entry of the server (the keys of quest/stage-list's stages, as a
			/// guerrilla's stages come with guerrillas-list); a key that is absent leaves its default.
			/// </summary>
			public LevelInfo(JSONObject json)
			{
				// The integer accessor i is cast straight to the enum. A server value outside 1 to
				// 3 still produces a TYPE value, just one without a name.
				if (json.HasField("type")) type = (TYPE)json.GetField("type").i;
				if (json.HasField("storyId")) storyId = (int)json.GetField("storyId").n;
				if (json.HasField("id")) stageId = (int)json.GetField("id").n;
				if (json.HasField("no")) no = (int)json.GetField("no").n;
				if (json.HasField("level")) level = (int)json.GetField("level").n;
				if (json.HasField("title")) name = json.GetField("title").str;
				if (json.HasField("newFlg")) isNew = json.GetField("newFlg").b;
				if (json.HasField("clearFlg")) isClear = json.GetField("clearFlg").b;
				if (json.HasField("lockFlg")) isLock = json.GetField("lockFlg").b;
				if (json.HasField("nextAutoPlay")) isNextAutoPlay = json.GetField("nextAutoPlay").b;
				if (json.HasField("lastStageInStory")) isLastStageInStory = json.GetField("lastStageInStory").b;
			}
		}

		/// <summary>
		/// Disable is 0 and the members after it run 1 to 6 in order. Init registers a state class
		/// for every member except MULTI_UNDER_CONSTRUCTION.
		/// </summary>
		public enum State
		{
			Disable = 0,
			TOP,
			QUEST_LIST,
			EVENT_LIST,
			MULTI_PLAY,
			MULTI_UNDER_CONSTRUCTION,
			GUERRILLA_LIST
		}

		/// <summary>
		/// These prefabs are assigned in the inspector. Init always instantiates the six view
		/// prefabs, but it instantiates the websocket and coop manager prefabs only when no
		/// instance exists yet. PlayClearStoryAnimation uses storyClearAnimationPrefab.
		/// </summary>
		[Serializable]
		class Prefabs
		{
			public GameObject topViewPrefab;
			public GameObject multiPlayViewPrefab;
			public GameObject questListViewPrefab;
			public GameObject eventListViewPrefab;
			public GameObject guerrillaListViewPrefab;
			public GameObject storyClearAnimationPrefab;
			public GameObject coopManagerPrefab;
			public GameObject valnetixWebsocketPrefab;
			public GameObject charmViewPrefab;
		}
		
		[SerializeField]
		Prefabs prefabs;

		TopView m_TopView;
		MultiPlayView m_MultiPlayView;
		QuestListView m_QuestListView;
		EventListView m_EventListView;
		GuerrillaListView m_GuerrillaListView;
		CharmView m_CharmView;
		
		/// <summary>
		/// Update reads this for touch dispatch and OnTouchBackButton forwards to it. Nothing in
		/// this class assigns it except through the public CurrentView setter.
		/// </summary>
		ViewBase<QuestController> m_CurrentView;
		/// <summary>
		/// States are added only inside Init's CheckEventMultiOpen callback. Any ChangeState call
		/// has to come after that callback has run, or the state manager has no states registered.
		/// </summary>
		protected StateManager<State, QuestController> m_StateManager = new StateManager<State, QuestController>();
		
		/// <summary>
		/// This is assigned only inside Init's callback. Update, ShowInitializeView,
		/// PlayNextAutoPlay and the close methods all read it, so they rely on that callback having
		/// completed.
		/// </summary>
		UiController m_UiController;
		
		public void ChangeState(State state)
		{
			m_StateManager.Change(state);
		}
		
		public State CurrentState()
		{
			return m_StateManager.CurrentStateNo;
		}
		
		public TopView TopView { get { return m_TopView; } }
		public MultiPlayView MultiPlayView { get { return m_MultiPlayView; } }
		public QuestListView QuestListView { get { return m_QuestListView; } }
		public EventListView EventListView { get { return m_EventListView; } }
		public GuerrillaListView GuerrillaListView { get { return m_GuerrillaListView; } }
		public CharmView CharmView { get { return m_CharmView; } }
		
		public ViewBase<QuestController> CurrentView { get { return m_CurrentView; } set { m_CurrentView = value; } }
		public UiController UiController { get { return m_UiController; } }
		
		[SerializeField]
		TutorialController m_TutorialControllerPrefab;
		TutorialController m_TutorialController;

		/// <summary>
		/// PlayNextAutoPlay sets this when an auto-played episode clears the last stage of a story.
		/// PlayQuestBgm then skips starting the quest BGM, and the episode's end routes to the
		/// story-clear animation. Nothing in this class sets it back to false.
		/// </summary>
		bool isClearStory = false;

		/// <summary>
		/// CheckEventMultiOpen fills these from the info model. It only ever sets the open flags to
		/// true, so a later check can turn one on but never off.
		/// </summary>
		public bool m_IsOpenEvent = false;
		public bool m_IsOpenGuerrilla = false;
		public int m_EventType;
		public string m_EventTerm;
		public string m_EventBannerPath;
		public string m_GuerrillaTerm;
		public string m_GuerrillaBannerPath;
		public bool m_IsOpenMulti = false;
		public int m_QuestBgm;
		public bool m_IsUseServerImage = false;
		public bool m_IsUseServerEventImage = false;
		public bool m_IsUseServerGuerrillaImage = false;

		/// <summary>
		/// The charm flags follow the same rule: CheckEventMultiOpen sets them to true and nothing
		/// here clears them.
		/// </summary>
		bool m_IsOpenCharm = false;
		bool m_IsOpenCharmInEvent = false;
		bool m_IsOpenCharmInGuerrilla = false;
		public bool IsOpenCharm { get { return m_IsOpenCharm;} }
		public bool IsOpenCharmInEvent { get { return m_IsOpenCharmInEvent;} }
		public bool IsOpenCharmInGuerrilla { get { return m_IsOpenCharmInGuerrilla;} }

		/// <summary>
		/// This is copied from the isUseServerImage value of the "charm" info entry.
		/// </summary>
		bool m_IsOpenCharmNewIcon = false;
		public bool IsOpenCharmNewIcon { get { return m_IsOpenCharmNewIcon; } }

		public bool IsOpenEvent { get { return m_IsOpenEvent; } }
		public bool IsOpenGuerrilla { get { return m_IsOpenGuerrilla; } }
		public int EventType { get { return m_EventType; } }
		public string EventTerm { get { return m_EventTerm; } }
		public string EventBannerPath { get { return m_EventBannerPath; } }
		public string GuerrillaTerm { get { return m_GuerrillaTerm; } }
		public string GuerrillaBannerPath { get { return m_GuerrillaBannerPath; } }
		public bool IsOpenMulti { get { return m_IsOpenMulti; } }
		public int QuestBgm { get { return m_QuestBgm; } }
		public bool IsUseServerImage { get { return m_IsUseServerImage; } }
		public bool IsUseServerEventImage { get { return m_IsUseServerEventImage; } }
		public bool IsUseServerGuerrillaImage { get { return m_IsUseServerGuerrillaImage; } }
		private string m_MultiBannerPath;
		private bool  m_IsMultiImage = false;
		public string MultiBannerPath { get { return m_MultiBannerPath; } }
		public bool IsMultiImage { get { return m_IsMultiImage; } }
		/// <summary>
		/// CheckEventMultiOpen overwrites this with the count of the "pvp" info entry. It stays 2
		/// when no such entry arrives.
		/// </summary>
		private int m_MyMultiState = 2;
		public int MyMultiState { get { return m_MyMultiState; } }

		protected void Start()
		{
			// Init runs automatically only outside the TallafenMenus scene; inside that scene
			// nothing here calls it, so it must be called from elsewhere.
			if (Application.loadedLevelName != "TallafenMenus")
			{
				Init();
			}
		}

		/// <summary>
		/// Does the setup in a fixed order: socket, CoopManager, the CoopManager error callback,
		/// and then everything else asynchronously once the info model returns. Until that callback
		/// runs there are no views, no registered states and no UiController reference.
		/// </summary>
		public void Init()
		{
			// 親をシーンから取ってくる場合
			Transform parentView;
			if (Application.loadedLevelName == "TallafenMenus")
			{

				parentView = transform.parent.FindChild("QuestView").transform;
			}
			// アプリ内から取ってくる場合
			else
			{
				parentView = GameObject.Find("View").transform;
			}

			// クエストシーン (=コントローラ自身の生存期間) 1 回に対して Socket の作成は 1 回
			if (Tallafen.Coop.ValnetixWebSocket.I == null)
			{
				GameObject valnetixWebsocket =  (GameObject)Instantiate(prefabs.valnetixWebsocketPrefab);
				valnetixWebsocket.name = "ValnetixWebSocket";
			}

			// クエストシーン (=コントローラ自身の生存期間) 1 回に対して Manager の作成は 1 回
			if (Singleton<Tallafen.Coop.CoopManager>.I == null)
			{
				GameObject coopManager =  (GameObject)Instantiate(prefabs.coopManagerPrefab);
				coopManager.name = "CoopManager";
				Singleton<Tallafen.Coop.CoopManager>.I.Clear();
			}
			
			// The callback is replaced on every Init, so the most recent controller receives
			// CoopManager's error. It shows a translated OK dialog and then returns to the TOP
			// state.
			Singleton<Tallafen.Coop.CoopManager>.I.CallBack = () => {
				PopupDialog.I.OpenOk(Util.Translate("BATTLE_ERROR_PVP_NODE"), (bType) => {
					ClosePvpAndGotoTop();
				});
			};
			
			// 期間限定イベントファイル、マルチプレイが開いているかチェック
			CheckEventMultiOpen (() => {
				m_UiController = UiController.GetInstance ();
				m_UiController.NativeSceneManager.SetEventReceiver (this);
				m_UiController.SetHeaderVisible (true);
				m_UiController.SetHeaderBackgroundVisible (true);
				// ソケット接続中、かつ、CoopManager に UserLobby が保持されていればロード画面から
				// 戻った際に coop 関連の通信が発生するので、クエストのフッターを非表示とします。
				// 注） 何らかの理由で coop 関連の通信が失敗することもあり得ます、その場合はクエストフッター
				//      ではなく coop 関連のフッターが表示されています。
				if (Tallafen.Coop.ValnetixWebSocket.I.IsConnected() && Singleton<Tallafen.Coop.CoopManager>.I.UserLobby != null || Singleton<Tallafen.Coop.CoopManager>.I.IsPvp) {
					m_UiController.SetFooterVisible (false);
				} else {
					m_UiController.SetFooterVisible (true);
				}
				m_UiController.NativeSceneManager.OnCompleteLoadScene ();
				m_UiController.SetBgVisible (true);
				m_UiController.UiHeader.SetClearTimeButtonVisiBle (false);
				m_UiController.UiHeader.SetPVPHelpButton (false);
				
				// CreateView instantiates each prefab under the view parent and calls Init(this)
				// on it. CharmView gets a second Init with the UiController right after.
				m_TopView = CreateView<TopView> (prefabs.topViewPrefab);
				m_MultiPlayView = CreateView<MultiPlayView> (prefabs.multiPlayViewPrefab);
				m_QuestListView = CreateView<QuestListView> (prefabs.questListViewPrefab);
				m_EventListView = CreateView<EventListView> (prefabs.eventListViewPrefab);
				m_GuerrillaListView = CreateView<GuerrillaListView> (prefabs.guerrillaListViewPrefab);
				m_CharmView = CreateView<CharmView> (prefabs.charmViewPrefab);
				
				m_CharmView.Init (m_UiController);
				
				// States are registered only after all views exist. MULTI_UNDER_CONSTRUCTION gets
				// no state class.
				m_StateManager.AddState (State.Disable, typeof(State_Disable), this);
				m_StateManager.AddState (State.TOP, typeof(State_Top), this);
				m_StateManager.AddState (State.MULTI_PLAY, typeof(State_MultiPlay), this);
				m_StateManager.AddState (State.QUEST_LIST, typeof(State_QuestList), this);
				m_StateManager.AddState (State.EVENT_LIST, typeof(State_EventList), this);
				m_StateManager.AddState (State.GUERRILLA_LIST, typeof(State_GuerrillaList), this);
				
				// This has to run before PlayNextAutoPlay, which clears the quest data when it
				// starts an episode. Called later, it would find no QuestResult to copy the stage
				// selection from.
				_TakeOverContextInfo ();
				
				// ShowInitializeView runs in three cases: directly when there is no auto-play
				// data, after the "story locked" dialog is closed, or after the episode ends. When
				// the episode clears its story, the stage list and clear animation are shown
				// instead and ShowInitializeView is not called.
				PlayNextAutoPlay (() => {
					ShowInitializeView ();
				});
				
				// OnRestartScene destroys and recreates the tutorial controller under the same
				// tutorial id.
				if (m_UiController.NativeSceneManager.TutorialManager.CurrentTutorialId == 401) {
					m_TutorialController = (TutorialController)Instantiate(m_TutorialControllerPrefab);
				}
			});
		}

		/// <summary>
		/// Loads the clip named by padding 33 to ten digits ("m0000000033") and plays the "BATTLE9"
		/// tag once it has loaded. It then asks the event list view for its data. This method does
		/// not change the controller state; the caller sets EVENT_LIST first.
		/// </summary>
		public void ChangeStateEventList() {
			AstHelper.LoadFromBgmAsAsync(Ast.Bgm, string.Format("m{0:0000000000}", 33), (AudioClip bgm) => {
				App.PlayBgmByTag("BATTLE9", 0.7f, false);
			});
			EventListView.RequestEventData(() => {
			});

		}
		
		/// <summary>
		/// Picks the first screen from, in this order: the socket connection, the PvP flag, the
		/// held UserLobby, the QuestResult and the forced story id. Every branch ends with the
		/// quest data cleared, so a later call does not route by the same result again.
		/// </summary>
		void ShowInitializeView() {
			PlayQuestBgm ();
			
			// The receive action is registered before branching, so the room packet handler is in
			// place whichever multiplayer screen follows.
			if (Tallafen.Coop.ValnetixWebSocket.I.IsConnected ()) {
				// NOTE：レシーブ通知中に ShowInitializeView に戻ってきているかもしれないので、
				//       鳴らしっぱなしにならないように待ち受けメソッドを登録しておく
				Singleton<Tallafen.Coop.CoopManager>.I.RegisterRoomPacketRecieveAction ();
				// The leave request is sent, but the screen switches to PvP top and IsPvp resets
				// without waiting for its reply; Close runs only when the reply arrives. The
				// chapter list is found by the name Unity gives an instantiated prefab,
				// "ChapterListField(Clone)", so renaming that prefab or its instance breaks the
				// lookup.
				if (Singleton<Tallafen.Coop.CoopManager>.I.IsPvp) {
					Singleton<Tallafen.Coop.CoopManager>.I.LeaveRoom (true, (flg) => {
						Singleton<Tallafen.Coop.CoopManager>.I.Close ();
					});
					m_StateManager.Change (State.MULTI_PLAY);
					m_MultiPlayView.ChangeState (MultiPlayView.State.PvP_TOP);
					Singleton<Tallafen.Coop.CoopManager>.I.IsPvp = false;
					(m_QuestListView.gameObject.transform.FindChild ("ChapterListField(Clone)")).gameObject.SetActive (true);
					
				} else if (Singleton<Tallafen.Coop.CoopManager>.I.UserLobby != null) {
					m_StateManager.Change (State.MULTI_PLAY);
					m_MultiPlayView.ChangeState (MultiPlayView.State.COOP_MATCHING_ROOM);
					m_MultiPlayView.coopRecruitmentSelectView.HideDelay ();
				} else {
					// 再度 Lobby 接続の要求
					Singleton<Tallafen.Coop.CoopManager>.I.ReJoinRoom ((success) => {
						// ReJoinRoom reports success through this flag. Success opens the coop
						// matching room; failure closes CoopManager and shows the PvP top through
						// CloseCoopAndGotoTop.
						if (success) {
							m_StateManager.Change (State.MULTI_PLAY);
							m_MultiPlayView.ChangeState (MultiPlayView.State.COOP_MATCHING_ROOM);
							m_MultiPlayView.coopRecruitmentSelectView.HideDelay ();
						} else {
							CloseCoopAndGotoTop ();
						}
					});
				}
				
			} else {
				// Without a socket, a pending PvP session is wound down the same way as in the
				// connected branch.
				if (Singleton<Tallafen.Coop.CoopManager>.I.IsPvp) {
					Singleton<Tallafen.Coop.CoopManager>.I.LeaveRoom (true, (flg) => {
						Singleton<Tallafen.Coop.CoopManager>.I.Close ();
					});
					m_StateManager.Change (State.MULTI_PLAY);
					m_MultiPlayView.ChangeState (MultiPlayView.State.PvP_TOP);
					Singleton<Tallafen.Coop.CoopManager>.I.IsPvp = false;
					(m_QuestListView.gameObject.transform.FindChild ("ChapterListField(Clone)")).gameObject.SetActive (true);
					
				} else {
					// This path is reached with no socket and no PvP session, so the last battle
					// or episode result decides the screen.
					JSONObject oResultData = m_UiController.NativeSceneManager.GameData.QuestData.GetField ("QuestResult");
					if (oResultData != null) {
						JSONObject data;
						if ((data = oResultData.GetField ("currentStage")) != null) {
							// Only chapterId is stored in the context here. The story and stage
							// ids were already copied by _TakeOverContextInfo during Init.
							int clearType = (int)oResultData.GetField ("clearType").n; // 0:失敗 1:成功(3★未満) 2:成功(3★) 3:成功(スペシャル) 4:成功(チャレンジ)
							QuestContext context = QuestManager.I.GetContext ();
							context.SelectedChapterId = (int)data.GetField ("chapterId").n;

							// The event check comes first, so a result whose previous battle type
							// is EVENT opens the event list even when the previous quest type is
							// guerrilla.
							if (m_UiController.PrevBattleType == (int)UiController.BattleType.EVENT) {
								m_QuestListView.GetChapterListController().gameObject.SetActive(true);
								m_StateManager.Change (State.EVENT_LIST);
								ChangeStateEventList ();
							} else if (m_UiController.PrevQuestType == (int)Tallafen.Battle.QuestType.GUERRILLA){
								m_QuestListView.GetChapterListController ().gameObject.SetActive (true);
								m_GuerrillaListView.resultBack = true;
								m_GuerrillaListView.ChangeStateToGuerrillaList();
								m_StateManager.Change (State.GUERRILLA_LIST);
							} else {
								// Values 0 and 1 both open the stage list of the result's story.
								// Value 2 opens the chapter's story list and 3 opens the chapter
								// list. Any other value, for example 4, goes to TOP with the
								// chapter list prepared underneath.
								switch (clearType) {
								case 0: // 失敗
									m_StateManager.Change(State.QUEST_LIST);
									m_QuestListView.ChangeStateToStageList ((int)data.GetField ("storyId").n, false, false, false);
									break;
								case 1: // クリア
									m_StateManager.Change(State.QUEST_LIST);
									m_QuestListView.ChangeStateToStageList((int)data.GetField ("storyId").n, false, false, false);
									break;
								case 2: // ストーリークリア
									m_StateManager.Change(State.QUEST_LIST);
									
									this.QuestListView.ChangeStateToStoryList(context.SelectedChapterId, false);
									
									break;
								case 3: // チャプタークリア
									m_StateManager.Change(State.QUEST_LIST);
									m_QuestListView.ChangeStateToChapterList();
									break;
								default:
									m_StateManager.Change (State.TOP);
									m_QuestListView.ChangeStateToChapterList();
									break;
								}
							}
						} else {
							// A result with no currentStage falls back to the forced ids. Both ids
							// are reset to 0 after use, so a forced jump happens once.
							if (UiController.ForceStoryID > 0) {
								QuestContext context = QuestManager.I.GetContext ();
								context.SelectedChapterId = UiController.ForceChapterID;
								context.SelectedStoryId = UiController.ForceStoryID;
								m_StateManager.Change(State.QUEST_LIST);
								m_QuestListView.ChangeStateToStageList(UiController.ForceStoryID, false, true, false);
								UiController.ForceChapterID = 0;
								UiController.ForceStoryID = 0;
							} else {
								m_StateManager.Change (State.TOP);
								m_QuestListView.ChangeState (QuestListView.State.CHAPTER_LIST);
							}
						}
					} else {
						// This repeats the forced-id fallback for the case where there is no
						// QuestResult at all.
						if (UiController.ForceStoryID > 0) {
							QuestContext context = QuestManager.I.GetContext ();
							context.SelectedChapterId = UiController.ForceChapterID;
							context.SelectedStoryId = UiController.ForceStoryID;
							m_StateManager.Change(State.QUEST_LIST);
							m_QuestListView.ChangeStateToStageList(UiController.ForceStoryID, false, true, false);
							UiController.ForceChapterID = 0;
							UiController.ForceStoryID = 0;
						} else {
							m_StateManager.Change (State.TOP);
							m_QuestListView.ChangeState (QuestListView.State.CHAPTER_LIST);
						}
					}
				}
			}
			// Clearing after routing means Init or OnRestartScene does not route by the same
			// result again.
			m_UiController.NativeSceneManager.GameData.QuestData.Clear ();
		}
		
		/// <summary>
		/// When the result carries "nextAutoPlay", copies its five ids into the context and asks
		/// "story/play-episode" whether the episode may play. The callback then runs after the
		/// dialog or episode. With no result, or no nextAutoPlay in it, the callback runs straight
		/// away.
		/// </summary>
		private void PlayNextAutoPlay(System.Action callback) {
			JSONObject oResultData = m_UiController.NativeSceneManager.GameData.QuestData.GetField ("QuestResult");
			QuestContext context = QuestManager.I.GetContext ();
			if (oResultData != null) {
				JSONObject nextAutoPlayData;
				if ((nextAutoPlayData = oResultData.GetField ("nextAutoPlay")) != null) {
					Hashtable _params = new Hashtable ();
					// Convert.ToInt32 on a double rounds to the nearest integer, with ties going
					// to the even number. A (int) cast truncates instead: 3.7 gives 4 here but 3
					// in the constructors above, and 2.5 gives 2.
					context.SelectedChapterId = Convert.ToInt32(nextAutoPlayData.GetField ("chapterId").n);
					context.SelectedStoryId = Convert.ToInt32(nextAutoPlayData.GetField ("storyId").n);
					context.SelectedStageId = Convert.ToInt32(nextAutoPlayData.GetField ("stageId").n);
					context.SelectedLevel = Convert.ToInt32(nextAutoPlayData.GetField ("level").n);
					context.SelectedCategoryId = Convert.ToInt32 (nextAutoPlayData.GetField ("categoryId").n);
					
					_params.Add ("chapterId", context.SelectedChapterId);
					_params.Add ("storyId", context.SelectedStoryId);
					_params.Add ("stageId", context.SelectedStageId);
					_params.Add ("level", context.SelectedLevel);
					_params.Add ("categoryId", context.SelectedCategoryId);
						
					// The quest data is cleared before the request. ShowInitializeView then sees a
					// QuestResult only if the response sets one below.
					m_UiController.NativeSceneManager.GameData.QuestData.Clear ();
					HTTP.AjaxRequest ("story/play-episode", _params, (JSONObject data) => {
						if (data.HasField ("playable")) {
							bool playable = data.GetField ("playable").b;
							int givenCookieNum = data.GetField ("givenCookieNum").i;
							int sectionId = (int)data.GetField ("sectionId").n;
							int episodeNo = (int)data.GetField ("episodeNo").n;
							string storyTitle = data.GetField ("storyTitle").str;
							int storyNo = data.GetField ("storyNo").i;
							int clearType = data.GetField ("clearType").i;
							bool isLastStageInStory = data.GetField ("isLastStageInStory").b;
							// isClearStory is set only when the response marks the last stage of
							// the story and clearType is 2 or 3.
							if (isLastStageInStory) {
								if (clearType == 2 || clearType == 3) { // 2:★3 3:スペシャルクリア
									isClearStory = true;
								}
							}
							if (playable) {
    							JSONObject result = data.GetField("result");
								// The response's result replaces QuestResult. ShowInitializeView,
								// or the story-clear close handler, later reads this new result.
								m_UiController.NativeSceneManager.GameData.QuestData.SetField("QuestResult", result);
								GameObject episodePrefab = (GameObject)Resources.Load("prefabs/EpisodeController");
								GameObject questObject = (GameObject)Instantiate(episodePrefab);
								EpisodeController ec = questObject.GetComponent<EpisodeController>();
								ec.Play(sectionId, episodeNo, false, false, true, false, () => {
									m_UiController.SetHeaderVisible(true);
									m_UiController.SetFooterVisible(true);

									// When the story is cleared, the stage list opens with its
									// fourth argument set to true. The animation is deferred to
									// the QuestListView CallBack rather than played here. The
									// callback parameter is skipped on this path, so PlayQuestBgm
									// does not run.
									if (isClearStory) {
										m_StateManager.Change (State.QUEST_LIST);
										m_QuestListView.ChangeStateToStageList (context.SelectedStoryId, false, false, true);

										// The stage list controller is flagged with StoryClearInit
										// before the animation starts.
										m_QuestListView.CallBack = () => {
											m_QuestListView.GetStageListController().StoryClearInit = true;
											PlayClearStoryAnimation (sectionId, storyNo, storyTitle, givenCookieNum);
										};

									}
									else if (callback != null) {
										callback();
									}
								});
							}
							else {
								// When the episode is not playable, a translated lock message is
								// shown and the normal initial view follows once it is closed.
								PopupDialog.I.OpenOk (Util.Translate ("QUEST_STAGELIST_LOCK_STORY"), (PopupDialog.ButtonType type) => {
									if (callback != null) {
										callback ();
									}
								});
							}
						}
					});
				}
				else {
					if (callback != null) {
						callback();
					}
				}
			}
			else {
				if (callback != null) {
					callback();
				}
			}
		}
		
		/// <summary>
		/// Starts the result BGM once clip "m0000000013" loads and schedules the star sound 5.2
		/// after now through Util.SetTimeout. The window is created off to the side at x 1000, and
		/// its close handler goes on to OnCloseStoryClearWindow.
		/// </summary>
		public void PlayClearStoryAnimation(int chapterId, int storyNo, string storyTitle, int givenCookieNum) {
			AstHelper.LoadFromBgmAsAsync(Ast.Bgm, string.Format("m{0:0000000000}", 13), (AudioClip bgm) => {
				App.PlayBgmByTag("BATTLE_RESULT", 0.7f, false);
			});
			Util.SetTimeout (() => {
				App.PlaySound("STORY_CLEAR_STAR", 1f, false);
			}, 5.2f);
			// Assigning transform.parent keeps the world position, so the window stays at x 1000
			// in world space.
			GameObject storyClearAnimation = Instantiate (prefabs.storyClearAnimationPrefab, new Vector3 (1000f, 0f, 0f), Quaternion.Euler (0f, 0f, 0f)) as GameObject;
			storyClearAnimation.transform.parent = this.gameObject.transform;

			// Init and the CallBack are both set before SetActive(true), so the window has its
			// data and close handler when it becomes active.
			StoryClearWindow storyClearWindow = storyClearAnimation.GetComponent<StoryClearWindow> ();
			storyClearWindow.Init (chapterId, storyNo, storyTitle, givenCookieNum);
			storyClearWindow.CallBack = OnCloseStoryClearWindow;
			storyClearAnimation.SetActive (true);
		}

		/// <summary>
		/// Clears the quest data left by the auto-played episode and calls
		/// Util.HandleEventDispatcher. It then starts the stage list's story clear event.
		/// </summary>
		public void OnCloseStoryClearWindow() {
			QuestContext context = QuestManager.I.GetContext ();
			m_UiController.NativeSceneManager.GameData.QuestData.Clear ();
			Util.HandleEventDispatcher (true, new string[]{ string.Empty});
			m_QuestListView.GetStageListController ().StartStoryClearEvent ();
		}

		/// <summary>
		/// Fetches the BGM id from "quest/get-quest-bgm". An "error" or "message" field shows that
		/// text in an OK dialog and stops, leaving m_QuestBgm unchanged. Both dialog switch
		/// branches do nothing.
		/// </summary>
		public void PlayQuestBgm() {
			HTTP.AjaxRequest ("quest/get-quest-bgm", null, (JSONObject data) => {
				if (data.GetField ("error") != null) {
					PopupDialog.I.OpenOk (data.GetField ("error").str, (PopupDialog.ButtonType bType) => {
						switch(bType){
							case PopupDialog.ButtonType.Ok:
								break;
							default:
								break;
						}
					});
					return;
				}

				if (data.GetField ("message") != null) {
					PopupDialog.I.OpenOk(data.GetField ("message").str, (PopupDialog.ButtonType bType) => {
						switch(bType){
							case PopupDialog.ButtonType.Ok:
								break;
							default:
								break;
						}
					});
					return;
				}

				// The id is stored before the clip loads, so QuestBgm reports it even while
				// loading is still in progress.
				int bgmId = data.GetField("bgmId").i;
				m_QuestBgm = bgmId;

				// The id is padded to ten digits, so 7 gives "m0000000007". isClearStory is
				// checked when loading finishes, not when the request was sent.
				AstHelper.LoadFromBgmAsAsync(Ast.Bgm, string.Format("m{0:0000000000}", bgmId), (AudioClip bgm) => {
					if (!isClearStory) {
						App.PlayBgm(bgmId, 0.7f, false);
					}
				});
			});
		}
		
		/// <summary>
		/// The parent is the "QuestView" child of this object's parent inside the TallafenMenus
		/// scene, or the scene object named "View" otherwise. The prefab's root must carry a T_View
		/// component, because GetComponent returns null without one and the Init call then fails.
		/// </summary>
		T_View CreateView<T_View>(GameObject pref) where T_View : ViewBase<QuestController>
		{	
			// 親をシーンから取ってくる場合
			Transform parentView;
			if (Application.loadedLevelName == "TallafenMenus")
			{
				parentView = transform.parent.FindChild("QuestView").transform;
			}
			// アプリ内から取ってくる場合
			else
			{
				parentView = GameObject.Find("View").transform;
			}
			
			// The view is created at the origin, then parented with its world position kept.
			GameObject view = (GameObject)Instantiate(pref, Vector3.zero, Quaternion.Euler(0, 0, 0));
			view.transform.parent = parentView;
			
			T_View viewBase = view.GetComponent<T_View>();
			viewBase.Init(this);
			
			return viewBase;
		}
		
		/// <summary>
		/// On any frame where the left button is pressed, held or released, the UiController gets
		/// the event first. The current view's dispatcher sees it only if the UiController did not
		/// handle it.
		/// </summary>
		void Update ()
		{
			if(Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
			{				
				// A true return means the header, footer or other shared UI consumed the touch, so
				// the view underneath is skipped.
				if(m_UiController.DispatchEvent()) return;
				
				if(m_CurrentView != null && m_CurrentView.EventDispatcher != null && m_CurrentView.EventDispatcher.DispatchEvent()) return;
			}
		}
		
		#region Copy from MenuController methods
		
		public void OnReceiveData(JSONObject data) {}
		
		/// <summary>
		/// Does nothing while already at TOP, so OnCompleteLoadScene is then not called from here.
		/// Otherwise, after the fade-out, it rebuilds the tutorial controller for tutorial 401,
		/// resets the quest list, moves to TOP and reports the load as complete.
		/// </summary>
		public void OnRestartScene() {
			//ネイティブシーン遷移の場合は強制的に地図に戻る
			if(CurrentState() != State.TOP)
			{
				m_UiController.FadeOut(()=>{

					if(m_UiController.NativeSceneManager.TutorialManager.CurrentTutorialId == 401) {
						Destroy(m_TutorialController.gameObject);
						m_TutorialController = (TutorialController)Instantiate(m_TutorialControllerPrefab);
					}
					m_QuestListView.RestartInitSet();
					m_StateManager.Change(State.TOP);
					m_UiController.NativeSceneManager.OnCompleteLoadScene();
				});
			}
		}
		
		public void OnLeaveScene()
		{	
			
		}
		
		/// <summary>
		/// Forwards to the current view, so m_CurrentView must be set before the back button can be
		/// used.
		/// </summary>
		public void OnTouchBackButton()
		{
			m_CurrentView.OnTouchBackButton();
		}

		/// <summary>
		/// Reports the Android back key as unhandled in every case.
		/// </summary>
		public bool OnTouchAndroidBackKey()
		{ 
			return(false);
		} 
		
		public void OnTouchMenu(UiController.MenuType type)
		{
		}
		#endregion
		
		/// <summary>
		/// Copies the chapter, story, stage and level ids of the result's currentStage into the
		/// QuestContext, rounding with Convert.ToInt32. It does nothing when there is no result or
		/// no currentStage.
		/// </summary>
		void _TakeOverContextInfo()
		{
			JSONObject oResultData = m_UiController.NativeSceneManager.GameData.QuestData.GetField ("QuestResult");
			JSONObject data;
			QuestContext context = QuestManager.I.GetContext ();
			if (oResultData != null) {
				if ((data = oResultData.GetField ("currentStage")) != null) {
					context.SelectedChapterId = Convert.ToInt32 (data.GetField ("chapterId").n);
					context.SelectedStoryId = Convert.ToInt32 (data.GetField ("storyId").n);
					context.SelectedStageId = Convert.ToInt32 (data.GetField ("stageId").n);
					context.SelectedLevel = Convert.ToInt32 (data.GetField ("level").n);
				}
			}
		}
		
		/// <summary>
		/// Only the Yes button switches to the Farm menu; any other button just closes the dialog.
		/// </summary>
		public void OpenConfirmDialogToGoFarm()
		{
			PopupDialog.I.OpenCustomYesNoWithSizePos (Util.Translate ("QUEST_GO_FARM_INFO"), (PopupDialog.ButtonType btnType) => {
				if(btnType == PopupDialog.ButtonType.Yes){
					m_UiController.OnChangeMenu (UiController.MenuType.Farm, true);
				}
			}, Util.Translate ("QUEST_GO_FARM"), Util.Translate ("COMMON_NO"),7.5f,7.5f,-15f,-15f);
		}

		/// <summary>
		/// The result is whatever the GetModel callback has set by the time GetModel returns. It is
		/// true when any info entry has the type "achievement" and a count above zero.
		/// </summary>
		public bool IsAchievement(){

			bool bAchievement = false;
			
			InfoModelManager.I.GetModel (infoModel => {
				foreach (InfoModel.InfoData infoData in infoModel.InfosData) {
					if (infoData.type == "achievement" && infoData.count > 0) {
						bAchievement = true;
					}
				}
			});

			return bAchievement;
		}
		
		//Room作成
		public void CreateCoopRoom() {
			// After the room is created, opens the socket. On a successful connection it sets the
			// ROOM scene, registers the packet receiver and shows the coop matching room; a failed
			// connection does nothing further here.
			Tallafen.Coop.CoopManager coopManager = Singleton<Tallafen.Coop.CoopManager>.I;
			coopManager.CreateRoom (3, (bool createResult) => {
				// ルーム情報作成失敗時は CreateRoom 内でクエストフロー (places) に遷移し、return されるはず
				if (createResult == false) {
					return;
				}
				
				coopManager.ConnectSocket ((bool connectResult) => {
					if (connectResult) {
						coopManager.SetCoopScene (Tallafen.Coop.CoopManager.COOP_SCENE.ROOM);
						coopManager.RegisterRoomPacketRecieveAction ();
						
						m_MultiPlayView.ChangeState (MultiPlayView.State.COOP_MATCHING_ROOM);
					}
				});
			});
		}
		
		//Free用のPvPRoom作成
		public void CreatePvPFreeRoom(System.Action callback = null) {
			// Creates the room with CreatePvPRoom. If the socket is still OPENING afterwards, it
			// runs the caller's callback and then shows the PvP error, closing coop after the
			// dialog. Otherwise it enters the ROOM scene and shows the PvP matching room. The
			// error handler closes CoopManager and reports the message through
			// ClosePvPAndGotoQuestTop.
			Tallafen.Coop.CoopManager coopManager = Singleton<Tallafen.Coop.CoopManager>.I;
			coopManager.CreatePvPRoom (2, (bool createResult) => {
				// ルーム情報作成失敗時は CreatePvPRoom 内でクエストフロー (places) に遷移し、return されるはず
				if (createResult == false) {
					return;
				}
				
				if (Tallafen.Coop.ValnetixWebSocket.I.CurrentConnectionStatus == Tallafen.Coop.ValnetixWebSocket.CONNECTION_STATUS.OPENING) {
					if(callback != null) {
						callback();
					}
					PopupDialog.I.OpenOk(Util.Translate ("BATTLE_ERROR_PVP_NODE"), (bType) => {
						CloseCoopAndGotoTop ();
					});
				} else {
					coopManager.SetCoopScene (Tallafen.Coop.CoopManager.COOP_SCENE.ROOM);
					coopManager.RegisterRoomPacketRecieveAction ();
					
					m_MultiPlayView.ChangeState (MultiPlayView.State.PvP_MATCHING_ROOM);
				}
			}, (str) => {
				Singleton<Tallafen.Coop.CoopManager>.I.Close();
				ClosePvPAndGotoQuestTop (str);
			});
		}
		
		//ランダム用のPvP作成
		public void CreatePvPRoom(int deckNum, System.Action callback = null, System.Action<string> errorCallBack = null) {
			// Searches for or creates a room for the given deck, and handles the OPENING status
			// the same way as CreatePvPFreeRoom. A room owner only gets IsBackButton set to true.
			// Any other player also has it cleared when its slot status is 20, then announces
			// itself with its slot and deck number. errorCallBack is passed through unchanged and
			// may be null.
			Tallafen.Coop.CoopManager coopManager = Singleton<Tallafen.Coop.CoopManager>.I;
			
			coopManager.SearchOrCreateRoom (2, deckNum, (bool createResult) => {
				// ルーム情報作成失敗時は CreatePvPRoom 内でクエストフロー (places) に遷移し、return されるはず
				if (createResult == false) {
					return;
				}
				
				if (Tallafen.Coop.ValnetixWebSocket.I.CurrentConnectionStatus == Tallafen.Coop.ValnetixWebSocket.CONNECTION_STATUS.OPENING) {
					if(callback != null) {
						callback();
					}
					PopupDialog.I.OpenOk(Util.Translate ("BATTLE_ERROR_PVP_NODE"), (bType) => {
						CloseCoopAndGotoTop ();
					});
				} else {
					coopManager.SetCoopScene (Tallafen.Coop.CoopManager.COOP_SCENE.ROOM);
					coopManager.RegisterRoomPacketRecieveAction ();
					coopManager.IsBackButton = true;
					
					if (coopManager.IsRoomOwner ()) {
						// であれば何もしない
					} else {
						Common.RoomModel.SlotInfo mySlotInfo = coopManager.GetMySlotInfo ();
						if(coopManager.GetMySlotInfo().status == 20) {
							coopManager.IsBackButton = false;
						}
						
						coopManager.NotifyJoin (mySlotInfo, deckNum);
					}
				}
			}, errorCallBack);
		}
		
		//対人関連クローズ	
		public void ClosePvpAndGotoTop(){
			
			// Changes only the controller state; CoopManager is left as it is.
			ChangeState (State.TOP);
		}
		
		//PvPに失敗したとき等に使う、questのトップに戻して、何かを通知するために使う
		public void ClosePvPAndGotoQuestTop(string str) {
			// After the dialog is closed, leaves the room, passing whether this player owns it. It
			// then refreshes the open flags with CheckEventMultiOpen before returning to TOP.
			PopupDialog.I.OpenOk (str, (PopupDialog.ButtonType type) => {
				Singleton<Tallafen.Coop.CoopManager>.I.LeaveRoom (Singleton<Tallafen.Coop.CoopManager>.I.IsRoomOwner (), (result => {
					CheckEventMultiOpen (() => {
						ChangeState (State.TOP);
					});
				}));
			});
			
			
		}

		//Coop関連つながっている場合のクローズ
		public void CloseCoopAndGotoTop(){
			
			// Closes CoopManager and switches only the multiplayer view to its PvP top. The
			// controller state stays where it was, and the loading indicator is hidden.
			Singleton<Tallafen.Coop.CoopManager>.I.Close();
			
			this.MultiPlayView.ChangeState(MultiPlayView.State.PvP_TOP);
			UiController.NativeSceneManager.HideLoading();
		}

		// 期間限定イベント・マルチプレイが可能かチェック用
		public void CheckEventMultiOpen(Action callback) {
			// Goes through every info entry, and a later entry of the same type overwrites the
			// path and term of an earlier one. The "event", "multi" and "guerrilla" entries count
			// only when their count is above zero, while "pvp" and "charm" apply at any count. The
			// callback runs after the loop, inside GetModel's callback.
			InfoModelManager.I.GetModel (infoModel => {
				foreach (InfoModel.InfoData infoData in infoModel.InfosData) {
					if(infoData.type == "event" && infoData.count > 0) {
						m_IsOpenEvent = true;
						m_EventBannerPath = infoData.path;
						m_EventTerm = infoData.endAt;
						m_IsUseServerEventImage = infoData.isUseServerImage;
					}
					if(infoData.type == "multi" && infoData.count > 0) {
						m_IsOpenMulti = true;
					}
					if(infoData.type == "guerrilla" && infoData.count > 0) {
						m_IsOpenGuerrilla = true;
						m_GuerrillaBannerPath = infoData.path;
						m_GuerrillaTerm = infoData.endAt;
						m_IsUseServerGuerrillaImage = infoData.isUseServerImage;
					}
					if(infoData.type == "pvp"){ //infoData.count=1げーむができる
						m_MyMultiState = infoData.count;
						m_MultiBannerPath = infoData.path;
						m_IsMultiImage = infoData.isUseServerImage;
					}
					if(infoData.type == "charm") {
						m_IsOpenCharm = true;
						// For a "charm" entry, the path string picks the section it applies to:
						// the text "guerrilla" or "event" turns on the matching flag, and any
						// other text sets neither.
						if(infoData.path == "guerrilla") {
							m_IsOpenCharmInGuerrilla = true;
						}
						if(infoData.path == "event") {
							m_IsOpenCharmInEvent = true;
						}
						m_IsOpenCharmNewIcon = infoData.isUseServerImage;
					}
				}
				if (callback != null) {
					callback ();
				}
			});
		}
	}
}
