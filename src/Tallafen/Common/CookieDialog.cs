/*
 * Wraps a CookieController in the popup. Init stores the popup and frame and hides the dialog;
 * Show activates it and then calls the controller's Show.
 */
using UnityEngine;

namespace Tallafen.Common {
	public class CookieDialog : MonoBehaviour {
		private PopupDialog m_PopupDialog;
		private exSpriteBorder m_Frame;
		[SerializeField] private CookieController m_Controller;

		public void Init(PopupDialog dialog, exSpriteBorder frame) {
			m_PopupDialog = dialog;
			m_Frame = frame;
			gameObject.SetActive(false);
		}

		public void Show() {
			gameObject.SetActive(true);
			m_Controller.Show();
		}

		public void SetActive(bool isActive) {
			gameObject.SetActive(isActive);
		}
	}
}
