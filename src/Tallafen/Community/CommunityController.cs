/*
 * Owns the community screens and switches between them with a state machine. Start finds four
 * child objects by name, initialises each with this controller, registers one state class per
 * screen and enters the root screen. The states then set CurrentRoot, which Update uses to route
 * mouse input. Input goes to the current screen's event dispatcher first and reaches its camera
 * only when the dispatcher did not handle it.
 */
using UnityEngine;
using Tallafen.Common;
using Ionic.Zlib;

namespace Tallafen.Community
{
	public class CommunityController : Singleton<CommunityController>
	{
		public enum CommunityState
		{
			COMMUNITY_ROOT,
			FRIEND_LIST,
			FRIEND_SEARCH,
			MAIL_ROOT
		}


		protected StateManager< CommunityState, CommunityController > m_StateManager = new StateManager< CommunityState, CommunityController >();
		CommunityBase m_CurrentRoot;
		CommunityRoot m_CommunityRoot;
		FriendList m_FriendList;
		FriendSearch m_FriendSearch;
		MailRoot m_MailRoot;
		WebViewObject m_webViewObj;

		public CommunityBase CurrentRoot{
			get{
				return m_CurrentRoot;
			}
			set{
				m_CurrentRoot = value;
			}
		}

		public CommunityRoot CommunityRoot{
			get{
				return m_CommunityRoot;
			}
		}
		public FriendList FriendList{
			get{
				return m_FriendList;
			}
		}
		public FriendSearch FriendSearch{
			get{
				return m_FriendSearch;
			}
		}
		public MailRoot MailRoot{
			get{
				return m_MailRoot;
			}
		}

		/// <summary>
		/// Serialized string that FriendList parses as JSON whenever it is not null.
		/// </summary>
		[SerializeField]
		string m_DebugParam;
		public string debugParam{
			get{
				return m_DebugParam;
			}
		}

		public CommunityState GetCurrentStateNo(){ return m_StateManager.CurrentStateNo; } 
		public void ChangeState( CommunityState state ){ m_StateManager.Change( state ); }

		void Start()
		{
			// The children must be found before the first Change, because the root state's OnEnter
			// reads CommunityRoot and its Camera.
			m_CommunityRoot = transform.FindChild( "CommunityRoot" ).GetComponent<CommunityRoot>();
			m_CommunityRoot.Init( this );
			m_FriendList = transform.FindChild( "FriendList" ).GetComponent<FriendList>();
			m_FriendList.Init( this );
			m_FriendSearch = transform.FindChild( "FriendSearch" ).GetComponent<FriendSearch>();
			m_FriendSearch.Init( this );
			m_MailRoot = transform.FindChild( "MailRoot" ).GetComponent<MailRoot>();
			m_MailRoot.Init( this );

			m_StateManager.AddState( CommunityState.COMMUNITY_ROOT	, typeof( State_CommunityRoot	), this );
			m_StateManager.AddState( CommunityState.FRIEND_LIST		, typeof( State_FriendList		), this );
			m_StateManager.AddState( CommunityState.FRIEND_SEARCH	, typeof( State_FriendSearch	), this );
			m_StateManager.AddState( CommunityState.MAIL_ROOT		, typeof( State_MailRoot		), this );

			// The first change has no exit step and simply enters the root screen.
			m_StateManager.Change( CommunityState.COMMUNITY_ROOT );

		}

		void Update()
		{
			// Runs on a mouse button 0 press, hold or release, which Unity also reports for the
			// first touch by default.
			if( Input.GetMouseButtonDown( 0 ) || Input.GetMouseButton( 0 ) || Input.GetMouseButtonUp( 0 ) )
			{
				// A handled event stops here, so a button press never also pans or zooms the
				// camera.
				if( m_CurrentRoot.EventDispatcher.DispatchEvent() ) {
					return;
				}
				if( m_CurrentRoot.Camera.HandleEvent() )
				{

					return;
				}
			}
		}
	}
}
