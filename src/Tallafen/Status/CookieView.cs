/*
 * Showing sets a translated title and shows the CookieController, hiding cleans it, and the back
 * button returns the parent to TOP.
 */
using UnityEngine;
using Tallafen;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class CookieView : ViewBase<StatusController> 
	{
		[SerializeField]
		private CookieController m_cookieController;

		public CookieController CookieController
		{
			get { return m_cookieController; }
		}

		protected override void OnInit()
		{
		}

		public override void OnShow()
		{
			Controller.UiController.SetTitle(Util.Translate("COOKIE_TITLE"));
			m_cookieController.Show();
		}

		public override void OnHide()
		{
			m_cookieController.Clean();
		}

		public override void OnTouchBackButton()
		{
			Controller.ChangeState(StatusController.StatusState.TOP);
		}
	}
}
