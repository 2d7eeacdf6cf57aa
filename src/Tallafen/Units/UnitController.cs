/*
 * Controls the unit scene. Init sets up the shared UI, initialises the seven views, registers one
 * state per screen and enters TOP. It adds a tutorial controller only during the unit tutorials,
 * then reports that the scene has loaded and starts the music. Update passes touches first to
 * UiController and then to the current view, which the states keep updated. The deck and chara
 * selection fields are shared between views. For example, PartyView reads and changes
 * selectUserDeckNumber and userDeckNumber.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// ユニット管理シーンのコントローラ。ビューを持ち、UnitStateごとのステートを登録し、
	/// タッチをUiController、現在のビューの順に渡す
	/// </summary>
	public class UnitController : MonoBehaviour, ISceneEventReceiver
	{
		/// <summary>
		/// Init registers a state for every value except Disable.
		/// </summary>
		public enum UnitState
		{
			Disable,
			TOP,
			PARTY,
			LIST,
			DETAIL,
			ENHANCEMENT,
			CORRECTION_LIST,
			CorrectionDetail,
		}

		/// <summary>
		/// キャラ一覧の使われ方
		/// </summary>
		public enum ListState
		{
			NORMAL,
			ADD,
			CHANGE,
			CHANGE_DETAIL,
			SELECT,
			MATERIAL,
			Collection,
		}

		/// <summary>
		/// 特別キャラのcIdの頭（cId / 100000）
		/// </summary>
		public static readonly int DefautlSpecialCharaHeadId = 9;

		private UiController m_UiController;
		/// <summary>
		/// Set by each state's OnEnter. It stays null until Init enters TOP, and Update and
		/// OnTouchBackButton skip it while it is null.
		/// </summary>
		private ViewBase<UnitController> m_CurrentView;

		[SerializeField] private TopView m_TopView;
		[SerializeField] private PartyView m_PartyView;
		[SerializeField] private ListView m_ListView;
		[SerializeField] private DetailView m_DetailView;
		[SerializeField] private EnhancementView m_EnhancementView;
		[SerializeField] private CorrectionListView m_CorrectionListView;
		[SerializeField] private CorrectionDetailView m_CorrectionDetailView;
		[SerializeField] private UnitTutorialController m_UnitTutorialControllerPrefab;

		/// <summary>
		/// Created only when Init runs during a unit tutorial; otherwise it stays null.
		/// </summary>
		private UnitTutorialController m_UnitTutorialController;

		protected StateManager<UnitState, UnitController> m_StateManager = new StateManager<UnitState, UnitController>();

		/// <summary>
		/// userDeckNumber is the main deck. selectUserDeckNumber is the deck being browsed, which
		/// PartyView wraps within 1 to 5. Both start at 1.
		/// </summary>
		private int m_userDeckNumber = 1;
		private int m_selectUserDeckNumber = 1;
		private int m_selectUserDeckUnitNumber;
		private int m_selectUserCharaId;
		private int m_beforeUserCharaId;
		private string m_beforeUserCharaName = string.Empty;
		private ListState m_currentListState = ListState.NORMAL;
		private int m_convertDeckUnitNumber;

		#region properties
		public UiController UiController { get { return m_UiController; } }
		public ViewBase<UnitController> CurrentView { get { return m_CurrentView; } set { m_CurrentView = value; } }
		public TopView TopView { get { return m_TopView; } }
		public PartyView PartyView { get { return m_PartyView; } }
		public ListView ListView { get { return m_ListView; } }
		public DetailView DetailView { get { return m_DetailView; } }
		public EnhancementView EnhancementView { get { return m_EnhancementView; } }
		public CorrectionListView CorrectionListView { get { return m_CorrectionListView; } }
		public CorrectionDetailView CorrectionDetailView { get { return m_CorrectionDetailView; } }
		public UnitTutorialController UnitTutorialController { get { return m_UnitTutorialController; } }

		/// <summary>表示中のデッキ番号</summary>
		public int userDeckNumber { get { return m_userDeckNumber; } set { m_userDeckNumber = value; } }
		/// <summary>編成中のデッキ番号</summary>
		public int selectUserDeckNumber { get { return m_selectUserDeckNumber; } set { m_selectUserDeckNumber = value; } }
		/// <summary>編成中のデッキ内の位置</summary>
		public int selectUserDeckUnitNumber { get { return m_selectUserDeckUnitNumber; } set { m_selectUserDeckUnitNumber = value; } }
		/// <summary>選んだユーザキャラID</summary>
		public int selectUserCharaId { get { return m_selectUserCharaId; } set { m_selectUserCharaId = value; } }
		/// <summary>入れ替え前のユーザキャラID</summary>
		public int beforeUserCharaId { get { return m_beforeUserCharaId; } set { m_beforeUserCharaId = value; } }
		/// <summary>入れ替え前のキャラ名</summary>
		public string beforeUserCharaName { get { return m_beforeUserCharaName; } set { m_beforeUserCharaName = value; } }
		public ListState currentListState { get { return m_currentListState; } set { m_currentListState = value; } }
		/// <summary>素材にできるキャラがいるか（top/indexのisAnyoneMaterial）</summary>
		public bool IsAnyoneMaterial { get; set; }
		/// <summary>選んだキャラのデッキ内の位置（uNo）</summary>
		public int convertDeckUnitNumber { get { return m_convertDeckUnitNumber; } set { m_convertDeckUnitNumber = value; } }
		#endregion

		public void ChangeState(UnitState state)
		{
			// The state manager runs the outgoing state's OnExit and the incoming state's OnEnter
			// for the given state.
			m_StateManager.Change(state);
		}

		public UnitState GetCurrentStateNo()
		{
			return m_StateManager.CurrentStateNo;
		}

		private void Start()
		{
			// In the "TallafenMenus" scene, MenusController starts it.
			if (Application.loadedLevelName != "TallafenMenus")
			{
				Init();
			}
		}

		public void Init()
		{
			m_UiController = UiController.GetInstance();
			// Turns on the header, footer, back button and background before any state runs. Each
			// state's OnEnter then changes the footer again.
			m_UiController.SetHeaderVisible(true);
			m_UiController.SetFooterVisible(true);
			m_UiController.SetBackButtonVisible(true);
			m_UiController.SetBgVisible(true);
			// Registering as the event receiver is what routes OnRestartScene and
			// OnTouchBackButton to this controller.
			m_UiController.NativeSceneManager.SetEventReceiver(this);

			// The views are initialised before the states are registered and TOP is entered,
			// because State_Top.OnEnter immediately shows TopView.
			m_TopView.Init(this);
			m_PartyView.Init(this);
			m_ListView.Init(this);
			m_DetailView.Init(this);
			m_EnhancementView.Init(this);
			m_CorrectionListView.Init(this);
			m_CorrectionDetailView.Init(this);

			m_StateManager.AddState(UnitState.TOP, typeof(State_Top), this);
			m_StateManager.AddState(UnitState.PARTY, typeof(State_Party), this);
			m_StateManager.AddState(UnitState.LIST, typeof(State_List), this);
			m_StateManager.AddState(UnitState.DETAIL, typeof(State_Detail), this);
			m_StateManager.AddState(UnitState.ENHANCEMENT, typeof(State_Enhancement), this);
			m_StateManager.AddState(UnitState.CORRECTION_LIST, typeof(State_CorrectionList), this);
			m_StateManager.AddState(UnitState.CorrectionDetail, typeof(State_CorrectionDetail), this);
			m_StateManager.Change(UnitState.TOP);

			// ユニットのチュートリアル中はチュートリアルコントローラを置く
			int tutorialId = m_UiController.NativeSceneManager.TutorialManager.CurrentTutorialId;
			// The check is inclusive at both ends of the unit tutorial id range.
			if (tutorialId >= TutorialManager.TUTORIAL_ID_UNIT1 && tutorialId <= TutorialManager.TUTORIAL_ID_UNIT3)
			{
				m_UnitTutorialController = (UnitTutorialController)Instantiate(m_UnitTutorialControllerPrefab);
				m_UnitTutorialController.UnitController = this;
			}

			// The scene is reported as loaded only after the states, the first view and any
			// tutorial controller are in place.
			m_UiController.NativeSceneManager.OnCompleteLoadScene();
			App.PlayBgmByTag("UNIT", 0.7f);
		}

		private void Update()
		{
			// Nothing is dispatched unless mouse button 0 was pressed, held or released this
			// frame.
			if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
			{
				return;
			}
			// If UiController handles the touch and returns true, the current view does not
			// receive it. The same applies while the UI controller is still null before Init.
			if (m_UiController == null || m_UiController.DispatchEvent())
			{
				return;
			}
			if (m_CurrentView != null && m_CurrentView.EventDispatcher != null)
			{
				m_CurrentView.EventDispatcher.DispatchEvent();
			}
		}

		#region ISceneEventReceiver
		public void OnReceiveData(JSONObject data)
		{
		}

		public void OnRestartScene()
		{
			// A restart does nothing on the top screen. From any other screen it fades out,
			// switches to TOP and fades back in.
			if (GetCurrentStateNo() != UnitState.TOP)
			{
				m_UiController.FadeOut(() => {
					m_StateManager.Change(UnitState.TOP);
					m_UiController.FadeIn(null);
				});
			}
		}

		public void OnLeaveScene()
		{
		}

		public void OnTouchBackButton()
		{
			if (m_CurrentView != null)
			{
				// The back button is handled by the current view. PartyView, for example, returns
				// to TOP.
				m_CurrentView.OnTouchBackButton();
			}
		}

		public bool OnTouchAndroidBackKey()
		{
			// Always returns false for the Android back key.
			return false;
		}

		public void OnTouchMenu(UiController.MenuType type)
		{
		}
		#endregion
	}
}
