/*
 * A MonoBehaviour panel for changing a four-character gold password. Show clears the three
 * entries. Each Input method opens the shared secure Keyboard, keeps the typed text in a private
 * string and shows it in the matching TextMesh as asterisks only. After every entry,
 * CheckButtonActive recomputes m_submitFlg and ChangeNextButtonRenderer restyles the submit button
 * from it. OnTouchSubmitButton repeats the length and match checks, posts the current, new and
 * confirmation values to usersetting/updatepassword, and reports the reply in a PopupDialog.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class GoldPassChangeView : MonoBehaviour {

		[SerializeField]
		private TextMesh m_password;
		[SerializeField]
		private TextMesh m_newPassword;
		[SerializeField]
		private TextMesh m_passwordConf;
		[SerializeField]
		private GeneralButton m_submitButton;
		/// <summary>
		/// Set only by CheckButtonActive: true when the new and confirmation entries are both four
		/// characters and equal. It is read only to choose the button style.
		/// </summary>
		private bool m_submitFlg = false;

        public System.Action OnTouchCloseCallback;
        public System.Action OnTouchSubmitCallback;
		
		/// <summary>
		/// Raw typed values. The TextMesh fields hold only asterisks, so these strings are what the
		/// request sends.
		/// </summary>
		string passwordText = string.Empty;
		string newPasswordText = string.Empty;
		string passwordConfText = string.Empty;
		
		/// <summary>
		/// Resets the stored strings and their displayed masks before activating, so a reopened
		/// panel never shows earlier entries, and then forces the button into its disabled style.
		/// </summary>
		public void Show()
		{
			passwordText = string.Empty;
			newPasswordText = string.Empty;
			passwordConfText = string.Empty;
			
			m_password.text = passwordText;
			m_newPassword.text = newPasswordText;
			m_passwordConf.text = passwordConfText;
			
			this.gameObject.SetActive(true);

			CheckButtonActive();
		}
		
		public bool IsOpen(){
			return this.gameObject.activeSelf;
		}
		
		// Update is called once per frame
		void Update () {
		}
		
		public void InputGoldPassword(){
			
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			info.text = string.Empty;
			info.secure = true;
			info.autocorrection = false;
			
			// Replaces the stored current password with whatever was typed, even an empty string,
			// and masks it one asterisk per character, so "ab12" shows as "****".
			Keyboard.GetInstance().Open(info, (inputText) => {
				
				passwordText = inputText;
				m_password.text = new string('*',passwordText.Length);
				
				CheckButtonActive();
			});
		}
		
		public void InputNewGoldPassword(){
			
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			info.text = string.Empty;
			info.secure = true;
			info.autocorrection = false;
				
			Keyboard.GetInstance().Open(info, (inputText) => {
				// Only alphanumeric text is kept. Otherwise the previous new password and its mask
				// remain and an error popup appears.
				if(Util.CheckAlphanumeric(inputText))
				{
					newPasswordText = inputText;
					m_newPassword.text = new string('*',newPasswordText.Length);
					
					CheckButtonActive();
				}
				else
				{
					PopupDialog.I.OpenOk(Util.Translate("COMMON_ERROR_ALPHANUMERIC"), (bType)=>{
						switch(bType)
						{
							case PopupDialog.ButtonType.Ok:break;
						}
					});
				}
			});
		}
		
		public void InputGoldPasswordConf(){
			
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			info.text = string.Empty;
			info.secure = true;
			info.autocorrection = false;
			
			Keyboard.GetInstance().Open(info, (inputText) => {
				
				passwordConfText = inputText;
				m_passwordConf.text = new string('*',passwordConfText.Length);
				
				CheckButtonActive();
			});
		}
		
		
		
		void CheckButtonActive()
		{
			// Example: new "ab12" with confirmation "ab12" enables the button, while "ab12" with
			// "ab1" or "ab13" does not. The current password plays no part in this check.
			if(newPasswordText.Length >0 && newPasswordText.Length == 4 && passwordConfText.Length == 4 && newPasswordText == passwordConfText)
			{
				m_submitFlg = true;
			}
			else
			{
				m_submitFlg = false;
			}
			
			ChangeNextButtonRenderer();
		}
		
		void ChangeNextButtonRenderer()
		{
				// Expects the submit button to have a child named Text with a TextMesh. The
				// positive style pairs with white label text and the disabled style with black.
				var label = m_submitButton.transform.FindChild("Text").GetComponent<TextMesh>();

				if(m_submitFlg == true)
				{
					m_submitButton.buttonType = GeneralButton.ButtonType.Positive;
					label.color = Color.white;
				}
				else
				{
					m_submitButton.buttonType = GeneralButton.ButtonType.Disable;
					label.color = Color.black;
				}
		}
		
		
		public void OnTouchCloseButton()
		{
			// インデックスに任せるとなぜかunselectedにならない、、
			Keyboard.Destroy();

            if (OnTouchCloseCallback != null) { OnTouchCloseCallback(); }

			this.gameObject.SetActive(false);
		}
		
		public void OnTouchSubmitButton() {
			
			// インデックスに任せるとなぜかunselectedにならない、、
			Keyboard.Destroy();
				
			// パスワードチェック
			if(m_newPassword.text.Length != 4)
			{
                // Checks the masked field, whose length equals the stored new password's, and
                // stops with a popup unless it has four characters.
                PopupDialog.I.OpenOk("4桁の半角英数字を入力してください", (bType) => {
                    switch (bType)
                    {
                        case PopupDialog.ButtonType.Ok: break;
                    }
                });

				return;
			}
			
			if(newPasswordText != passwordConfText)
			{
                PopupDialog.I.OpenOk("パスワードが一致しません", (bType) => {
                    switch (bType)
                    {
                        case PopupDialog.ButtonType.Ok: break;
                    }
                });

				return;
			}

			// The communicating indicator appears before the request. HideLoading is called in the
			// reply handler and again in the last callback, which the code marks as always run.
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			
			// AJAX
			var parameters = new Hashtable ();
			parameters.Add ("password", passwordText);
			parameters.Add ("newPassword", newPasswordText);
            parameters.Add("confirmPassword", passwordConfText);
			
			HTTP.AjaxRequestSSL ("usersetting/updatepassword", parameters,
			 (data) => {
				
				UiController.GetInstance().NativeSceneManager.HideLoading();
				
				// パスワードチェック.
				if(data.GetField("error")) {
							
                    // Any error field in the reply is shown as-is, and the panel stays open for
                    // another try.
                    PopupDialog.I.OpenOk(data.GetField("error").str, (bType) => {
                        switch (bType)
                        {
                            case PopupDialog.ButtonType.Ok: break;
                        }
                    });

					return;
				}

                // On success the panel closes only after the user presses Ok, and
                // OnTouchSubmitCallback runs before deactivation.
                PopupDialog.I.OpenOk("パスワードを変更しました", (bType) => {
                    switch (bType)
                    {
                        case PopupDialog.ButtonType.Ok:
                            {
                                if (OnTouchSubmitCallback != null) { OnTouchSubmitCallback(); }
                                this.gameObject.SetActive(false);
                            }
                            break;
                    }
                });
					
			},
			null,null,()=>{ // always
				UiController.GetInstance().NativeSceneManager.HideLoading();
			});
		}
		
	}

}
