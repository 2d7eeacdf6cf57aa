/*
 * First step of account registration. The mail address, password and confirmation are stored in
 * AdvancedView.registData. Next moves the AdvancedView to the QUESTION state once all three are
 * filled and the address passes Keyboard.IsAddress.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
	/// <summary>
	/// アカウント登録の入力画面（入力はAdvancedView.registDataへ）
	/// </summary>
	public class AdvancedEditView : AdvancedSubView
	{
		[SerializeField] private TextMesh m_mailAddress;
		[SerializeField] private TextMesh m_password;
		[SerializeField] private TextMesh m_passwordConf;
		[SerializeField] private GeneralButton m_nextButton;

		/// <summary>
		/// 入力済みの値は残す（サーバーのエラーから戻ったとき直せるように）
		/// </summary>
		public override void Show()
		{
			base.Show();
			CheckButtonActive();
		}

		public void InputMailAddress()
		{
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			// The keyboard opens with the stored address, or empty when none has been entered yet.
			info.text = m_advancedView.registData.mailAddress ?? string.Empty;
			// Uses the email keyboard layout; the address format itself is only checked on Next.
			info.keyboardType = TouchScreenKeyboardType.EmailAddress;

			Keyboard.GetInstance().Open(info, (inputText) => {
				m_advancedView.registData.mailAddress = inputText;
				m_mailAddress.text = inputText;
				CheckButtonActive();
			});
		}

		public void InputPassword()
		{
			InputSecure((inputText) => {
				// A rejected password leaves registData and the label unchanged, so the button
				// state needs no update.
				if(Util.CheckAlphanumeric(inputText))
				{
					m_advancedView.registData.password = inputText;
					m_password.text = new string('*',inputText.Length);
					CheckButtonActive();
				}
				else
				{
					PopupDialog.I.OpenOk(Util.Translate("COMMON_ERROR_ALPHANUMERIC"), (bType)=>{ });
				}
			});
		}

		public void InputPasswordConf()
		{
			InputSecure((inputText) => {
				m_advancedView.registData.passwordConf = inputText;
				m_passwordConf.text = new string('*',inputText.Length);
				CheckButtonActive();
			});
		}

		bool IsFilled()
		{
			return !string.IsNullOrEmpty(m_advancedView.registData.mailAddress) && !string.IsNullOrEmpty(m_advancedView.registData.password)
				&& !string.IsNullOrEmpty(m_advancedView.registData.passwordConf);
		}

		void CheckButtonActive()
		{
			SetButtonActive(m_nextButton, IsFilled());
		}

		/// <summary>
		/// 次へ: 質問の入力へ（パスワードと確認の一致はサーバーが見る）
		/// </summary>
		public void OnTouchNextButton()
		{
			Keyboard.Destroy();
			// The fill check runs before the format check, so an empty address never reaches the
			// format popup.
			if(!IsFilled()) return;

			if(Keyboard.IsAddress(m_advancedView.registData.mailAddress) == false)
			{
				PopupDialog.I.OpenOk("メールアドレスの形式に誤りがあります。\n", (bType) => { });
				return;
			}
			m_advancedView.ChangeState(AdvancedView.AdvancedState.QUESTION);
		}
	}
}
