using System;
using System.Collections;
using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// Asks for the cookie password before buying. The server checks it the way GoldPassConfView
	/// does (the update endpoint with the same text twice); a reply typed "reset" is a match.
	/// Cancel reports false.
	/// </summary>
	public class Cookie_InputPasswordDialog : MonoBehaviour
	{
		[SerializeField] private TextMesh m_Password;	// 伏せ字で表示

		private string m_PasswordText = string.Empty;
		private Action<bool> m_Callback;

		public void Open(Action<bool> callback)
		{
			m_Callback = callback;
			m_PasswordText = string.Empty;
			m_Password.text = string.Empty;
			gameObject.SetActive(true);
		}

		public void OnTouchInput()
		{
			var info = new Keyboard.OpenInfo();
			info.secure = true;
			Keyboard.GetInstance().Open(info, (inputText) => {
				m_PasswordText = inputText;
				m_Password.text = new string('*', inputText.Length);
			});
		}

		public void OnTouchOk()
		{
			Keyboard.Destroy();
			if (m_PasswordText.Length == 0)
			{
				return;
			}
			var parameters = new Hashtable();
			parameters.Add("password", m_PasswordText);
			parameters.Add("confirmPassword", m_PasswordText);
			HTTP.AjaxRequestSSL("usersetting/updatepassword", parameters, (data) => {
				if (data.HasField("type") && data.GetField("type").str == "reset")
				{
					Close(true);
					return;
				}
				// 違うときは入れ直してもらう
				string message = data.HasField("error") ? data.GetField("error").str : "パスワードが違います";
				PopupDialog.I.OpenOk(message, null);
			});
		}

		public void OnCancel()
		{
			Keyboard.Destroy();
			Close(false);
		}

		private void Close(bool isSuccess)
		{
			gameObject.SetActive(false);
			Action<bool> callback = m_Callback;
			m_Callback = null;
			if (callback != null)
			{
				callback(isSuccess);
			}
		}
	}
}
