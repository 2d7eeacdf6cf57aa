/*
 * Collects the current password and the new password twice into AdvancedView.changeData, then
 * sends them for a password change. Every input goes through the masked keyboard and re-evaluates
 * the submit button. SendChange shows the server's answer.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Status
{
	/// <summary>
	/// パスワード変更の入力画面（入力はAdvancedView.changeDataへ）
	/// </summary>
	public class AdvancedChangeView : AdvancedSubView
	{
		[SerializeField] private TextMesh m_password;
		[SerializeField] private TextMesh m_newPassword;
		[SerializeField] private TextMesh m_passwordConf;
		[SerializeField] private GeneralButton m_submitButton;

		/// <summary>
		/// 開くたびに前回の入力を消す
		/// </summary>
		public override void Show()
		{
			// A fresh ChangeData drops values typed on an earlier visit, matching the cleared
			// labels.
			m_advancedView.changeData = new AdvancedView.ChangeData();
			m_password.text = string.Empty;
			m_newPassword.text = string.Empty;
			m_passwordConf.text = string.Empty;
			base.Show();
			CheckButtonActive();
		}

		public void InputPassword()
		{
			InputSecure((inputText) => {
				m_advancedView.changeData.currentPassword = inputText;
				m_password.text = new string('*',inputText.Length);
				CheckButtonActive();
			});
		}

		public void InputNewPassword()
		{
			InputSecure((inputText) => {
				// A non-alphanumeric new password is rejected with a popup, and the previously
				// stored one, if any, is kept.
				if(Util.CheckAlphanumeric(inputText))
				{
					m_advancedView.changeData.newPassword = inputText;
					m_newPassword.text = new string('*',inputText.Length);
				}
				else
				{
					PopupDialog.I.OpenOk(Util.Translate("COMMON_ERROR_ALPHANUMERIC"), (bType)=>{ });
				}
				// Runs in both branches, so the button state always matches changeData.
				CheckButtonActive();
			});
		}

		public void InputPasswordConf()
		{
			InputSecure((inputText) => {
				m_advancedView.changeData.newPasswordConf = inputText;
				m_passwordConf.text = new string('*',inputText.Length);
				CheckButtonActive();
			});
		}

		bool IsFilled()
		{
			// Only presence is checked here; the two new values are sent as typed without being
			// compared to each other.
			return !string.IsNullOrEmpty(m_advancedView.changeData.currentPassword) && !string.IsNullOrEmpty(m_advancedView.changeData.newPassword)
				&& !string.IsNullOrEmpty(m_advancedView.changeData.newPasswordConf);
		}

		void CheckButtonActive()
		{
			SetButtonActive(m_submitButton, IsFilled());
		}

		/// <summary>
		/// 送信: 今のパスワードはサーバーが確かめる
		/// </summary>
		public void OnTouchSubmitButton()
		{
			Keyboard.Destroy();
			// Nothing is sent unless all three fields are filled.
			if(!IsFilled()) return;

			var param = new Hashtable();
			param.Add("currentPassword", m_advancedView.changeData.currentPassword);
			param.Add("newPassword", m_advancedView.changeData.newPassword);
			param.Add("newPasswordConf", m_advancedView.changeData.newPasswordConf);
			SendChange("advanced/change-password", param, "パスワードを変更しました");
		}
	}
}
