using UnityEngine;

namespace Tallafen.Opening
{
	/// <summary>
	/// Googleアカウントでの機種変更。
	/// The device reports its Google accounts through no bridge the game has here, so the screen
	/// offers only GoogleBackButton, which returns to the device change menu.
	/// </summary>
	public class AuthGoogleView : ViewBase
	{
		private GameObject m_BackButton;

		protected override void OnInit()
		{
			m_BackButton = OpeningButton.Create( transform, "GoogleBackButton", "OnTouchBack" );
			m_BackButton.SetActive( false );
		}

		public override void OnShow()
		{
			m_BackButton.SetActive( true );
		}

		public override void OnHide()
		{
			m_BackButton.SetActive( false );
		}

		public void OnTouchBack()
		{
			OpeningController.ChangeState( OpeningController.ViewState.DEVICE_CHANGE );
		}
	}
}
