/*
 * A MonoBehaviour panel for registering a new four-character gold password. The user types the
 * password and a confirmation through the secure Keyboard, and each is stored privately and
 * displayed as asterisks. After each entry, CheckButtonActive sets m_submitFlg and
 * ChangeNextButtonRenderer restyles the submit button. OnTouchSubmitButton repeats the length and
 * match checks, posts both values to usersetting/createpassword and reports the reply in a
 * PopupDialog. On success it closes the panel and runs OnTouchSubmitCallback.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class GoldPassEditView : MonoBehaviour {

		[SerializeField]
		private TextMesh m_password;
		[SerializeField]
		private TextMesh m_passwordConf;
		
		[SerializeField]
		private GeneralButton m_submitButton;
		private bool m_submitFlg = false;
		
		
		
		/// <summary>
		/// Entries persist between Show calls, because Show does not clear them.
		/// </summary>
		string InputPasswordText = string.Empty;
		string InputPasswordConfText = string.Empty;
		
		public System.Action OnTouchCloseCallback;
		public System.Action OnTouchSubmitCallback;
		
		/// <summary>
		/// Only activates the panel and restyles the button from the kept entries. Hide deactivates
		/// it without running any callback.
		/// </summary>
		public void Show()
		{
			this.gameObject.SetActive(true);
			CheckButtonActive();
		}

		public void Hide()
		{
			this.gameObject.SetActive(false);
		}
		
		public bool IsOpen(){
			return this.gameObject.activeSelf;
		}

		
		public void InputGoldPassword(){
			
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			info.text = string.Empty;
			info.secure = true;
			info.autocorrection = false;
			
			Keyboard.GetInstance().Open(info, (inputText) => {
				
				// Non-alphanumeric input empties the stored password and shows an error popup
				// instead of updating the field.
				if(Util.CheckAlphanumeric(inputText))
				{
					InputPasswordText = inputText;
					m_password.text = new string('*',InputPasswordText.Length);
					
					CheckButtonActive();
				}
				else
				{
					InputPasswordText = string.Empty;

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
				
				InputPasswordConfText = inputText;
				m_passwordConf.text = new string('*',InputPasswordConfText.Length);
				
				CheckButtonActive();
			});
		}
		
		
		
		void CheckButtonActive()
		{
			// Example: "a1b2" in both fields enables the button, while "a1b2" with "a1b3", or a
			// three-character entry, disables it.
			if(InputPasswordText.Length >0 && InputPasswordText.Length == 4 && InputPasswordConfText.Length == 4 && InputPasswordText == InputPasswordConfText)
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
			
			if(OnTouchCloseCallback != null)OnTouchCloseCallback();

			this.gameObject.SetActive(false);
		}
		
		public void OnTouchSubmitButton() {
			
			// インデックスに任せるとなぜかunselectedにならない、、
			Keyboard.Destroy();

			// Checks the stored password itself, not its mask, so an entry that was rejected or is
			// short stops here with a popup.
			if(InputPasswordText.Length != 4)
			{
				PopupDialog.I.OpenOk("4桁の半角英数字を入力してください", (bType) => {
					switch (bType)
					{
						case PopupDialog.ButtonType.Ok: break;
					}
				});
				return;
			}
			

			if(InputPasswordText != InputPasswordConfText)
			{
				PopupDialog.I.OpenOk("パスワードが一致しません", (bType) => {
					switch (bType)
					{
						case PopupDialog.ButtonType.Ok: break;
					}
				});
				return;
			}
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			// AJAX
			var parameters = new Hashtable();
			parameters.Add("password", InputPasswordText);
			parameters.Add("confirmPassword", InputPasswordConfText);

			// The request goes to createpassword and carries no current password, only the new
			// value and its confirmation.
			HTTP.AjaxRequestSSL ("usersetting/createpassword", parameters,
			                     (data) => {
				
				
				UiController.GetInstance().NativeSceneManager.HideLoading();

				// An error field is shown as-is, and the panel stays open.
				if(data.GetField("error")) {
					PopupDialog.I.OpenOk(data.GetField("error").str, (bType) => {
						switch (bType)
						{
							case PopupDialog.ButtonType.Ok: break;
						}
					});
					return;
				}

				PopupDialog.I.OpenOk("パスワードを登録しました", (bType) => {
					switch (bType)
					{
						case PopupDialog.ButtonType.Ok: 
						{
							// The panel closes only when Ok is pressed, after the optional submit
							// callback has run.
							if(OnTouchSubmitCallback != null)OnTouchSubmitCallback();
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
