/*
 * Runs a login form that sends an email or account name and a password, with the endpoint and
 * field names set by the opening controller's current state. OnInit wires four buttons to the
 * public handlers, and OnShow clears the form and sets the title. The input handlers open the
 * shared keyboard and store what it returns. OnTouchLoginButton validates the address, posts the
 * values with the device id, and turns the reply into popups or, on success, a move to the farm
 * menu.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Opening
{
	public class AuthGameView : ViewBase
	{
		[SerializeField]
		private TextMesh m_title;
		// アドレス
		[SerializeField]
		private TextMesh m_mailAddress;
		// バスワード
		[SerializeField]
		private TextMesh m_password;

		// キーボード入力結果
		private string m_InputText = string.Empty;
		/// <summary>
		/// Raw password; its TextMesh only shows asterisks, so this field is what gets sent to the
		/// server.
		/// </summary>
		private string m_InputPassText = string.Empty;
	
		//=====================================================================
		// override methods
		//=====================================================================
		protected override void OnInit()
		{
			// The third argument matches the name of a public handler below.
			OpeningButton.Create( transform, "MailAddressButton", "InputMailAddress" );
			OpeningButton.Create( transform, "PasswordButton", "InputPassword" );
			OpeningButton.Create( transform, "LoginButton", "OnTouchLoginButton" );
			OpeningButton.Create( transform, "AuthGameBackButton", "OnTouchBack" );
		}


		public override void OnShow()
		{
			// Display and stored values are both cleared, so logging in right after reopening
			// sends empty strings unless the user types again.
			m_mailAddress.text = string.Empty;
			m_password.text = string.Empty;
			m_InputText = string.Empty;
			m_InputPassText = string.Empty;


			OpeningController.ViewState state = OpeningController.GetCurrentStateNo();
			if (state == OpeningController.ViewState.GOOGLE_FOR_IOS) {
				m_title.text = "Googleアカウント情報を入力してください。";
				m_title.gameObject.transform.localScale = new Vector3 (0.9f, 1f, 1f);
			} else if (state == OpeningController.ViewState.GAME) {
				m_title.text = "魔女クレアカウント情報を入力してください。";
				m_title.gameObject.transform.localScale = new Vector3 (0.9f, 1f, 1f);
			}
  		
		}

		

		public override void OnHide()
		{
			Keyboard.Destroy ();
		}

		public void InputMailAddress() {
			// Seeds the keyboard with the current address so it can be edited rather than retyped.
			m_InputText = m_mailAddress.text;
			Keyboard.OpenInfo info = new Keyboard.OpenInfo ();
			info.text = m_InputText;
			info.keyboardType = TouchScreenKeyboardType.EmailAddress;
			Keyboard.GetInstance ().Open (info, (string inputText) => {
				m_mailAddress.text = inputText;
				m_InputText = inputText;
			});
		}

		public void InputPassword() {
			Keyboard.OpenInfo info = new Keyboard.OpenInfo ();
			// The password keyboard always starts blank, so each entry replaces the whole stored
			// password; entering "abc" shows "***".
			info.text = string.Empty;
			info.secure = true;
			info.autocorrection = false;
			Keyboard.GetInstance ().Open (info, (string inputText) => {
				m_password.text = new string('*', inputText.Length);;
				m_InputPassText = inputText;
			});
		}

		public void OnTouchLoginButton()
		{
			Keyboard.Destroy ();
			// An address that fails Keyboard.IsAddress stops here with a popup and sends no
			// request.
			if (Keyboard.IsAddress (m_InputText) == false) {
				PopupDialog.I.OpenOk ("メールアドレスの形式に誤りがあります。\n", (PopupDialog.ButtonType bType) => {
					switch (bType)
					{
					case PopupDialog.ButtonType.Ok:
						break;
					}
				});
				return;
			}

			string url = string.Empty;
			Hashtable parameter = new Hashtable ();

			OpeningController.ViewState state = OpeningController.GetCurrentStateNo();
			// Only GAME and GOOGLE_FOR_IOS set a URL; GAME sends the address as "email", the
			// Google path as "account".
			switch(state)
			{
			case OpeningController.ViewState.GAME:
				url = "advanced/auth-game";
				parameter.Add("email",  m_InputText);
				parameter.Add("password", m_InputPassText);
				parameter.Add("uniqueId", NetworkNative.getUniqueDeviceId()); // ユニークID
				break;
			case OpeningController.ViewState.GOOGLE_FOR_IOS:
				url = "advanced/auth-google-for-ios";
				parameter.Add("account",  m_InputText);
				parameter.Add("password", m_InputPassText);
				parameter.Add("uniqueId", NetworkNative.getUniqueDeviceId()); // ユニークID
				break;
			}



			HTTP.AjaxRequest(url, parameter, (JSONObject data) =>
			{

				// devMessage opens a popup but does not return, so an error or message in the same
				// reply opens a second popup after it.
				if(data.GetField("devMessage") != null)
				{
					PopupDialog.I.OpenOk(data.GetField("devMessage").str, (PopupDialog.ButtonType bType) => {
						switch (bType)
						{
						case PopupDialog.ButtonType.Ok:
							break;
						}
					});
				}

				// The first of error, errorMessage and message present wins; success is checked
				// only when none is present.
				if(data.GetField("error") != null)
				{
					PopupDialog.I.OpenOk(data.GetField("error").str, (PopupDialog.ButtonType bType) => {
						switch (bType)
						{
						case PopupDialog.ButtonType.Ok:
							break;
						}
					});
					return;
				}


				if(data.GetField("errorMessage") != null)
				{
					PopupDialog.I.OpenOk(data.GetField("errorMessage").str, (PopupDialog.ButtonType bType) => {
						switch (bType)
						{
						case PopupDialog.ButtonType.Ok:
							break;
						}
					});
					return;
				}

				if(data.GetField("message") != null)
				{
					PopupDialog.I.OpenOk(data.GetField("message").str, (PopupDialog.ButtonType bType) => {
						switch (bType)
						{
						case PopupDialog.ButtonType.Ok:
							break;
						}
					});
					return;
				}

				if(data.GetField("success") != null)
				{

					// On success the steps run in order: tutorial check, confirmation popup,
					// hiding LoginPopup, asset bundle load, then the Farm menu.
					OpeningController.TitleView.CheckTutorialEnd(() => {

						PopupDialog.I.OpenOk("ログインが完了しました", (PopupDialog.ButtonType bType) => {
							transform.FindChild("LoginPopup").gameObject.SetActive(false);
							OpeningController.UiController.NativeSceneManager.LoadAssetBundle(()=>
							{
								OpeningController.UiController.OnChangeMenu(UiController.MenuType.Farm, true);
							});
						});
					});

					return;
				}


			},(RequestError requestError) =>
			{
			});
		}

		public void OnTouchBack()
		{
			OpeningController.ChangeState (OpeningController.ViewState.DEVICE_CHANGE);
		}
	}
}
