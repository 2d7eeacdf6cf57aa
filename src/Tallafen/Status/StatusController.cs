/**
 * ステイタス
 */

using System;

using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status {
	/// <summary>
	/// Root controller of the status screen. It sets up the shared UI, initializes every view with
	/// itself as controller, registers a state for each screen except Disable, and picks the
	/// starting state. After that it routes taps and back-button presses to whichever view the
	/// active state made current.
	/// </summary>
	public class StatusController : MonoBehaviour, ISceneEventReceiver
	{
	    // UiController
	    private UiController m_UiController;

	    // ステート
	    public enum StatusState
	    {
	        /// <summary>
	        /// This is the first value, so it is also the default of m_PrevState. Init registers no
	        /// state for it, and State_Top and State_FriendTop read it as "arrived from
	        /// initialization".
	        /// </summary>
	        Disable,
	        TOP,
			MY_STATUS,
			SETTING,
			ADVANCED,
			PRESENT,
			COOKIE,
			LEADER_LIST,
			LEADER_SET,
			FRIEND_TOP,
			MESSAGE_LIST,
			FOLLOW_LIST,
			FOLLOWER_LIST,
			MESSAGE,
			SERIAL
	    };

		/// <summary>
		/// Set from the "isShFrIn" field of the info/list response, where 1 means true; TopView
		/// reads it to decide whether to show the serial item and the friend guide.
		/// </summary>
		public static bool m_IsShFrIn = false;

		// Close callbackType
		enum CloseCallbackType{
			Transition = 1,
			Historyback,
		}
		
		//! ステートマネージャー
		protected StateManager<StatusState, StatusController> m_StateManager =
			new StateManager<StatusState, StatusController>();

		/// <summary>
		/// Written only by ChangeState, so transitions made directly through the state manager
		/// leave it unchanged.
		/// </summary>
		private StatusState m_PrevState;
		private bool m_RestartScene;
		private int m_userDeckNumber;
		/// <summary>
		/// Set by each state's OnEnter and cleared by the Disable state; Update and
		/// OnTouchBackButton forward input to it.
		/// </summary>
		private ViewBase<StatusController> m_CurrentView;
		
		[SerializeField]
		private TopView m_TopView;
		[SerializeField]
		private MyStatusView m_MyStatusView;
		[SerializeField]
		private SettingView m_SettingView;
		[SerializeField]
		private AdvancedView m_AdvancedView;
		[SerializeField]
		private PresentView m_PresentView;
		[SerializeField]
		private CookieView m_CookieView;
		[SerializeField]
		private LeaderListView m_LeaderListView;
		[SerializeField]
		private LeaderSetView m_LeaderSetView;
		[SerializeField]
		private FriendTopView m_FriendTopView;
		[SerializeField]
		private FriendListView m_friendListView;
		[SerializeField]
		private MessageView m_MessageView;
		[SerializeField]
		private SerialView m_SerialView;

		public int selectedFriend;

		// イニシャライズ
		private void Start()
		{
			// In the "TallafenMenus" scene, Start does not run Init.
			if(Application.loadedLevelName != "TallafenMenus")
			{
				// Outside the TallafenMenus scene the controller initializes itself here. Update
				// relies on the UI controller that Init assigns.
				Init();
			}
		}
		
		public Tallafen.Common.UiController UiController
		{
			get
			{
			    return this.m_UiController;
			}
		}
		
		public StatusState PrevState
		{
			get
			{
			    return m_PrevState;
			}
		}
		
		public bool RestartScene
		{
			get
			{
				return m_RestartScene;
			}
			set
			{
				m_RestartScene = value;
			}
		}
		
		public int userDeckNumber {
			get
			{
				return this.m_userDeckNumber;
			}
			set
			{
				this.m_userDeckNumber = value;
			}
		}
		
		/// <summary>
		/// The current state is recorded before switching, so the entered state's OnEnter can read
		/// it through PrevState.
		/// </summary>
		public void ChangeState(StatusState state)
		{
		    m_PrevState = GetCurrentStateNo();
		    m_StateManager.Change (state);
		}
		
		public StatusState GetCurrentStateNo()
		{
		    return m_StateManager.CurrentStateNo;
		}
		
		public ViewBase<StatusController> CurrentView
		{
			get
			{
			    return this.m_CurrentView;
			}
			set
			{
			    this.m_CurrentView = value;
			}
		}
		
		public TopView TopView
		{
			get
			{
			    return this.m_TopView;
			}
		}
		
		public MyStatusView MyStatusView
		{
			get
			{
			    return this.m_MyStatusView;
			}
		}
		
		public SettingView SettingView
		{
			get
			{
			    return this.m_SettingView;
			}
		}
		
		public AdvancedView AdvancedView
		{
			get
			{
			    return this.m_AdvancedView;
			}
		}
		
		public PresentView PresentView
		{
			get
			{
			    return this.m_PresentView;
			}
		}
		
		public CookieView CookieView
		{
			get
			{
			    return this.m_CookieView;
			}
		}
		
		public LeaderListView LeaderListView
		{
			get
			{
			    return this.m_LeaderListView;
			}
		}
		
		public LeaderSetView LeaderSetView
		{
			get
			{
			    return this.m_LeaderSetView;
			}
		}
		
		public FriendTopView FriendTopView
		{
			get
			{
			    return this.m_FriendTopView;
			}
		}
		
		public FriendListView friendListView
		{
			get
			{
			    return this.m_friendListView;
			}
		}
		
		public MessageView MessageView
		{
			get
			{
			    return this.m_MessageView;
			}
		}

		public SerialView SerialView
		{
			get
			{
			    return this.m_SerialView;
			}
		}

		/// <summary>
		/// Order matters here. Views are initialized before states are registered, and states are
		/// registered before the first Change, because entering a state immediately shows its view.
		/// </summary>
		public void Init()
		{
			// Starts the info/list request; m_IsShFrIn changes only when the response callback
			// runs.
			GetIsShFrIn();

			Time.timeScale = 1;
			
			m_UiController = UiController.GetInstance();
			
			m_UiController.SetHeaderVisible(true);
			// When the header asks to jump to the leader list, the footer stays hidden.
			if(m_UiController.UiHeader.MoveTouchLeader)
			{
				m_UiController.SetFooterVisible(false);
			}
			else
			{
				m_UiController.SetFooterVisible(true);
			}
			m_UiController.SetBackButtonVisible(true);
			m_UiController.SetHeaderBackgroundVisible(true);
			m_UiController.SetBgVisible(true);
			m_UiController.SetTitle("ステイタス");
			
			// EventReceiverを自分自身に設定する
			m_UiController.NativeSceneManager.SetEventReceiver(this);
			
			m_TopView.Init(this);
			m_MyStatusView.Init(this);
			m_SettingView.Init(this);
			m_AdvancedView.Init(this);
			m_PresentView.Init(this);
			m_CookieView.Init(this);
			m_LeaderListView.Init(this);
			m_LeaderSetView.Init(this);
			m_FriendTopView.Init(this);
			m_friendListView.Init(this);
			m_MessageView.Init(this);
			m_SerialView.Init(this);
			
			// ステートを登録
			m_StateManager.AddState(StatusState.TOP,  typeof(State_Top), 
				this);
			m_StateManager.AddState(StatusState.MY_STATUS,  typeof(State_MyStatus), 
				this);
			m_StateManager.AddState(StatusState.SETTING,  typeof(State_Setting), 
				this);
			m_StateManager.AddState(StatusState.ADVANCED,  typeof(State_Advanced), 
				this);
			m_StateManager.AddState(StatusState.PRESENT,  typeof(State_Present), 
				this);
			m_StateManager.AddState(StatusState.COOKIE,  typeof(State_Cookie), 
				this);
			m_StateManager.AddState(StatusState.LEADER_LIST,  typeof(State_LeaderList), 
				this);
			m_StateManager.AddState(StatusState.LEADER_SET,  typeof(State_LeaderSet), 
				this);
			m_StateManager.AddState(StatusState.FRIEND_TOP,  typeof(State_FriendTop), 
				this);
			m_StateManager.AddState(StatusState.MESSAGE_LIST,  typeof(State_MessageList), 
				this);
			m_StateManager.AddState(StatusState.FOLLOW_LIST,  typeof(State_FollowList), 
				this);
			m_StateManager.AddState(StatusState.FOLLOWER_LIST,  typeof(State_FollowerList), 
				this);
			m_StateManager.AddState(StatusState.MESSAGE,  typeof(State_Message), 
				this);
			m_StateManager.AddState(StatusState.SERIAL,  typeof(State_Serial), 
				this);
			
			// Header flags choose the starting state in priority order: leader list, advanced,
			// serial, friend search, present, and otherwise top. Every flag except MoveTouchLeader
			// is cleared once used; MoveTouchLeader is cleared in OnLeaveScene. These calls bypass
			// ChangeState, so PrevState stays Disable.
			if(m_UiController.UiHeader.MoveTouchLeader)
			{
				m_StateManager.Change(StatusState.LEADER_LIST);
			}
			else
			if(m_UiController.UiHeader.Advanced)
			{
				m_StateManager.Change(StatusState.ADVANCED);
				m_UiController.UiHeader.Advanced=false;
			}else
			if(m_UiController.UiHeader.Serial)
			{
				m_StateManager.Change(StatusState.SERIAL);
				m_UiController.UiHeader.Serial=false;
			}else
			if(m_UiController.UiHeader.FriendSearch)
			{
				m_StateManager.Change(StatusState.FRIEND_TOP);
				m_UiController.UiHeader.FriendSearch=false;
				// Enters friend top first, then runs the view's friend-search handler directly.
				FriendTopView.OnTouchFriendSearch();
			}else
			if(m_UiController.UiHeader.Present)
			{
				// The present flag also enters FRIEND_TOP, then calls
				// TopView.OnTouchPresentButton, which hides the top items and switches to PRESENT
				// from the hide callback.
				m_StateManager.Change(StatusState.FRIEND_TOP);
				m_UiController.UiHeader.Present=false;
				TopView.OnTouchPresentButton();
			}
			else
			{
			m_StateManager.Change(StatusState.TOP);

			}
			
			// Load completion is signalled only after the initial state has been entered.
			m_UiController.NativeSceneManager.OnCompleteLoadScene();

			// With integer arguments UnityEngine.Random.Range excludes the upper bound, so the tag
			// is "STATUS1" or "STATUS2".
			App.PlayBgmByTag("STATUS" + UnityEngine.Random.Range(1, 3).ToString(), 0.7f);
		}
		
		// 更新
	 	private void Update()
		{
			// Events are dispatched only on frames where mouse button 0 is pressed, held or
			// released. The UI controller dispatches first, and the current view sees the event
			// only when the UI controller did not handle it.
			if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
			{
				return;
			}

	    	// UiControllerのイベントチェック
			if (m_UiController.DispatchEvent() == true)
			{
				return;
			}

	    	// 現在表示しているビューのイベントチェック
			if(m_CurrentView.EventDispatcher.DispatchEvent() == true)
			{
				return;
			}
		}
		
		// JSONデータを受け取る
		public void OnReceiveData(JSONObject data)
		{
		}
		
		// シーンリロード強制
		public void OnRestartScene()
		{
			// Does nothing when already on TOP. Otherwise it fades out, sets RestartScene and
			// enters TOP directly, where State_Top fades back in and clears the flag.
			if(GetCurrentStateNo() != StatusState.TOP)
			{
				UiController.FadeOut(()=>
				{
					m_RestartScene = true;
					m_StateManager.Change(StatusState.TOP);
				});
			}
		}
		
		// シーンを離れるイベント
		public void OnLeaveScene()
		{
			// Clears the leader-list jump flag so the next Init does not route to LEADER_LIST
			// again.
			m_UiController.UiHeader.MoveTouchLeader=false;
		}

		#region イベントハンドリング
		
		public void OnTouchBackButton()
		{
			// The current view is read when the 0.27 s timeout fires, not when the button is
			// pressed, so a state change in between redirects the call.
			Util.SetTimeout(()=>
			{
				m_CurrentView.OnTouchBackButton();
			}, 0.27f);
		}
		
		// アンドロイドのバックキー
		public bool OnTouchAndroidBackKey()
		{
			return false;
		}
		
		// UIコントローラからコールバックを受け取る
		public void OnTouchMenu(UiController.MenuType type)
		{
		}
 
		#endregion
		

		private void GetIsShFrIn()
		{
			// 送信
			HTTP.AjaxRequest("info/list", null,
				(JSONObject data) =>
				{
					if(data.HasField("isShFrIn"))
					{
						int num = 0;
						// int.TryParse leaves num at 0 when parsing fails, so an unparseable value
						// clears the flag; a missing field leaves the flag unchanged.
						int.TryParse(data.GetField("isShFrIn").ToString(), out num);
						m_IsShFrIn = (num == 1) ? true : false;
					}
				}, null, null
			);
		}
	}
}
