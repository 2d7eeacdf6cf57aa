/*
 * Account-transfer menu. OnInit creates the three buttons bound to the handlers below and keeps
 * them hidden, and OnShow and OnHide toggle them along with the view. Each handler only switches
 * the opening controller to another view state.
 */
using UnityEngine;

namespace Tallafen.Opening
{
	/// <summary>
	/// 機種変更。引き継ぐアカウントの種類を選ぶ:
	/// GameAccountButton (game account), GoogleAccountButton (Google account; on iOS the Google
	/// account is typed into the login form) and DeviceChangeBackButton (title).
	/// </summary>
	public class DeviceChangeView : ViewBase
	{
		private GameObject[] m_Buttons;

		protected override void OnInit()
		{
			// The third argument of each Create call matches the name of a public handler in this
			// class, so the two must stay in step.
			m_Buttons = new GameObject[] {
				OpeningButton.Create( transform, "GameAccountButton", "OnTouchGameAccountButton" ),
				OpeningButton.Create( transform, "GoogleAccountButton", "OnTouchGoogleAccountButton" ),
				OpeningButton.Create( transform, "DeviceChangeBackButton", "OnTouchBack" ),
			};
			SetButtonsActive( false );
		}

		public override void OnShow()
		{
			SetButtonsActive( true );
		}

		public override void OnHide()
		{
			SetButtonsActive( false );
		}

		public void OnTouchGameAccountButton()
		{
			OpeningController.ChangeState( OpeningController.ViewState.GAME );
		}

		public void OnTouchGoogleAccountButton()
		{
			// Every platform other than iPhone, including the editor, goes to the standard Google
			// state.
			if ( Application.platform == RuntimePlatform.IPhonePlayer )
			{
				OpeningController.ChangeState( OpeningController.ViewState.GOOGLE_FOR_IOS );
			}
			else
			{
				OpeningController.ChangeState( OpeningController.ViewState.GOOGLE );
			}
		}

		public void OnTouchBack()
		{
			OpeningController.ChangeState( OpeningController.ViewState.TITLE );
		}

		private void SetButtonsActive( bool isActive )
		{
			// This needs OnInit to have filled m_Buttons first.
			foreach ( GameObject button in m_Buttons )
			{
				button.SetActive( isActive );
			}
		}
	}
}
