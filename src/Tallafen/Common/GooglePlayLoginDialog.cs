/*
 * Shows a login prompt inside the shared popup. Touching login answers the popup with OK, closing
 * answers Cancel, and SetHeight sets the frame to a fixed height.
 */
using UnityEngine;

namespace Tallafen.Common {
	public class GooglePlayLoginDialog : MonoBehaviour {
		private PopupDialog m_PopupDialog;
		private exSpriteBorder m_Frame;

		private readonly float FRAME_HEIGHT = 330f;

		public void Init(PopupDialog dialog, exSpriteBorder frame) {
			m_PopupDialog = dialog;
			m_Frame = frame;
			SetActive(false);
		}

		// ログインボタンがタッチされたとき
		public void OnTouchLogin() {
			m_PopupDialog.OnOk();
		}

		public void OnClose() {
			m_PopupDialog.OnCancel();
		}

		public void SetActive(bool isActive) {
			gameObject.SetActive(isActive);
		}

		public void SetHeight() {
			m_Frame.height = FRAME_HEIGHT;
		}

	}
}
