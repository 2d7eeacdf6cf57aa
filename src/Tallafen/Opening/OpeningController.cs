/*
 * Runs the opening scene. On Start it hides the shared header and footer and registers itself for
 * native scene events. It then initialises the views with itself, registers one state class per
 * ViewState in the state manager, hides the loading screen and enters TITLE. Each frame,
 * mouse-button input goes first to the shared UiController and then to the current view's
 * dispatcher. The Android back key is routed to whichever view owns the current state.
 */
using UnityEngine;

namespace Tallafen.Opening
{
	public class OpeningController : MonoBehaviour, Tallafen.Common.ISceneEventReceiver
	{
		public enum ViewState
		{
			TITLE,
			OPENING_MOVIE,
			OPENING,
			DEVICE_CHANGE,
			GAME,
			GOOGLE,
			GOOGLE_FOR_IOS,
		};

		[SerializeField]
		private TitleView m_titleView;
		public TitleView TitleView { get { return m_titleView; } }

		[SerializeField]
		private OpeningMovieView m_openingMovieView;
		public OpeningMovieView OpeningMovieView { get { return m_openingMovieView; } }

		[SerializeField]
		private OpeningView m_openingView;
		public OpeningView OpeningView { get { return m_openingView; } }

		[SerializeField]
		private DeviceChangeView m_deviceChangeView;
		public DeviceChangeView deviceChangeView { get { return m_deviceChangeView; } }

		[SerializeField]
		private AuthGameView m_authGameView;
		public AuthGameView authGameView { get { return m_authGameView; } }

		[SerializeField]
		private AuthGoogleView m_authGoogleView;
		public AuthGoogleView authGoogleView { get { return m_authGoogleView; } }

		/// <summary>
		/// Maps each ViewState to the state class added in Start. ChangeState and GetCurrentStateNo
		/// only delegate here, so they rely on Start having added the states first.
		/// </summary>
		protected StateManager< ViewState, OpeningController > m_stateManager
				= new StateManager< ViewState, OpeningController >();
		
		private Tallafen.Common.UiController m_UiController;
		public Tallafen.Common.UiController UiController { get { return m_UiController; } }
		
		private ViewBase m_currentView;
		/// <summary>
		/// Update reads this on every button press without a null check, so a view must be assigned
		/// before input arrives.
		/// </summary>
		public ViewBase CurrentView
		{
			get
			{
				return m_currentView;
			}

			set
			{
				m_currentView = value;
			}
		}

		public void ChangeState( ViewState state )
		{
			m_stateManager.Change( state );
		}
		
		public ViewState GetCurrentStateNo()
		{
			return m_stateManager.CurrentStateNo;
		}
		
		private void Awake()
		{
			
		}
		
		private void Start()
		{
			// Time.timeScale is global and persists across scene loads, so it is reset to normal
			// speed here.
			Time.timeScale = 1f;
			
			m_UiController = Tallafen.Common.UiController.GetInstance();
			m_UiController.SetHeaderVisible(false);
			m_UiController.SetFooterVisible(false);
			m_UiController.NativeSceneManager.SetEventReceiver( this );
			
			// Each view is given this controller before any state is added or entered.
			m_titleView.Init( this );
			
			m_openingView.Init( this );
			m_deviceChangeView.Init(this);
			m_authGameView.Init(this);
			m_authGoogleView.Init(this);
			
			m_stateManager.AddState( ViewState.TITLE,
				typeof( State_Title ), this );
			
			m_stateManager.AddState( ViewState.OPENING,
				typeof( State_Opening ), this );
			m_stateManager.AddState(ViewState.DEVICE_CHANGE,
				typeof(State_DeviceChange), this); 
			m_stateManager.AddState(ViewState.GAME,
				typeof(State_AuthGame), this);
			m_stateManager.AddState(ViewState.GOOGLE,
				typeof(State_AuthGoogle), this);
			m_stateManager.AddState(ViewState.GOOGLE_FOR_IOS,
				typeof(State_AuthGoogleForiOS), this);
			
			// The loading screen is hidden only after the views and states are ready, just before
			// the first state change.
			m_UiController.NativeSceneManager.HideLoadingScreenWithoutFade( null );
			
			ChangeState( ViewState.TITLE );
		}

		private void Update()
		{
			// Dispatch runs on the press frame, every held frame and the release frame. The first
			// handler that returns true stops the rest, so the shared UI takes priority over the
			// current view.
			if( Input.GetMouseButtonDown( 0 ) || Input.GetMouseButton( 0 ) || Input.GetMouseButtonUp( 0 ) )
			{
				if(UiController.DispatchEvent())
				{
					return;
				}

				if( CurrentView.EventDispatcher.DispatchEvent() )
				{
					return;
				}
			}
		}

		public void OnReceiveData( JSONObject data )
		{
			
		}

		public void OnRestartScene()
		{
			// A restart only reports to the native scene manager that loading has finished.
			m_UiController.NativeSceneManager.OnCompleteLoadScene();
		}

		public void OnLeaveScene()
		{
			
		}
		
		public void OnTouchBackButton()
		{
			
		}
		
		/// <summary>
		/// Returns true only when a view consumed the key. In OPENING, the key counts only while
		/// the register dialog is open. TITLE, OPENING_MOVIE and GOOGLE_FOR_IOS always return
		/// false.
		/// </summary>
		public bool OnTouchAndroidBackKey()
		{
			bool backEventFlag = false;
			switch(GetCurrentStateNo())
			{
				case ViewState.DEVICE_CHANGE:
				m_deviceChangeView.OnTouchBack();
				backEventFlag = true;
				break;
				case ViewState.GAME:
				m_authGameView.OnTouchBack();
				backEventFlag = true;
				break;
				case ViewState.GOOGLE:
				m_authGoogleView.OnTouchBack();
				backEventFlag = true;
				break;
				case ViewState.OPENING:
				if(m_openingView.RegisterDialog.IsOpen())
				{
					m_openingView.RegisterDialog.OnTouchBack();
					backEventFlag = true;
				}
				break;
			}
			
			return backEventFlag;
		}

		public void OnTouchMenu( Tallafen.Common.UiController.MenuType type )
		{
			
		}
	}
}
