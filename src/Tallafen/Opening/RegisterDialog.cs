/*
 * Registration dialog. Init creates its buttons and hides the dialog, and Open resets the name and
 * shows it with its camera. A send flag blocks repeat taps from submission until a failure clears
 * it or the next Open resets it. A successful request is followed by a player data load, and only
 * when that load succeeds does the dialog close and run the stored callback once.
 */
using UnityEngine;
using System;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Opening
{
	/// <summary>
	/// ユーザー登録ダイアログ。
	/// NameInputButton opens the keyboard with the name shown, and its confirmed text becomes the
	/// name. RegisterButton sends user/register with it; on success the player data (user/my) is
	/// loaded before the dialog closes and the callback runs.
	/// </summary>
	public class RegisterDialog : MonoBehaviour
	{
		private const string DEFAULT_NAME = "プレイヤー";

		[SerializeField]
		private TextMesh m_NameText;

		private OpeningView m_OpeningView;
		private Camera m_Camera;
		private Action m_Callback;
		/// <summary>
		/// Reset to the default name on every Open.
		/// </summary>
		private string m_InputName = DEFAULT_NAME;
		private bool m_IsOpen = false;
		private bool m_IsSending = false;

		public void Init( OpeningView view, Camera camera )
		{
			m_OpeningView = view;
			m_Camera = camera;

			OpeningButton.Create( transform, "NameInputButton", "OnTouchNameInputButton" );
			OpeningButton.Create( transform, "RegisterButton", "OnTouchRegisterButton" );

			gameObject.SetActive( false );
		}

		public void Open( Action callback )
		{
			m_Callback = callback;
			m_InputName = DEFAULT_NAME;
			m_NameText.text = m_InputName;
			m_IsSending = false;
			m_IsOpen = true;

			gameObject.SetActive( true );
			if ( m_Camera != null )
			{
				m_Camera.enabled = true;
			}
		}

		public bool IsOpen()
		{
			return m_IsOpen;
		}

		/// <summary>
		/// Registration cannot be skipped: the back key only closes an open keyboard.
		/// </summary>
		public void OnTouchBack()
		{
			Keyboard.Destroy();
		}

		public void OnTouchNameInputButton()
		{
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			info.text = m_InputName;
			info.autocorrection = false;
			Keyboard.GetInstance().Open( info, ( string inputText ) => {
				// The confirmed text replaces the name as it is, even when empty; the register
				// button then rejects an empty name.
				m_InputName = inputText;
				m_NameText.text = inputText;
			});
		}

		public void OnTouchRegisterButton()
		{
			// Taps are ignored while the request or the follow-up data load is in progress.
			if ( m_IsSending )
			{
				return;
			}
			// Any open keyboard is closed before the name is checked and sent.
			Keyboard.Destroy();

			if ( string.IsNullOrEmpty( m_InputName ) )
			{
				PopupDialog.I.OpenOk( "名前を入力してください。", ( PopupDialog.ButtonType bType ) => {} );
				return;
			}

			m_IsSending = true;
			Hashtable parameter = new Hashtable();
			parameter.Add( "name", m_InputName );
			parameter.Add( "uniqueId", NetworkNative.getUniqueDeviceId() ); // ユニークID

			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest( "user/register", parameter, ( JSONObject data ) => {
				// エラーの場合は表示して入力に戻る
				string message = null;
				// The first of error, errorMessage and message present in the response is shown,
				// and the flag is cleared so the user can try again.
				if ( data.GetField( "error" ) != null )
				{
					message = data.GetField( "error" ).str;
				}
				else if ( data.GetField( "errorMessage" ) != null )
				{
					message = data.GetField( "errorMessage" ).str;
				}
				else if ( data.GetField( "message" ) != null )
				{
					message = data.GetField( "message" ).str;
				}
				if ( message != null )
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
					m_IsSending = false;
					PopupDialog.I.OpenOk( message, ( PopupDialog.ButtonType bType ) => {} );
					return;
				}

				// 登録したユーザーのデータを取得してから閉じる
				ModelManager<MyModelManager, MyModel>.I.GetModel( ( JSONObject my ) => {
					// On success m_IsSending stays true, so no second send can start before Close.
					UiController.GetInstance().NativeSceneManager.HideLoading();
					Close();
				}, () => {
					UiController.GetInstance().NativeSceneManager.HideLoading();
					// If loading fails, the dialog stays open and the flag is cleared for another
					// try.
					m_IsSending = false;
				}, true );
			}, ( RequestError requestError ) => {
				UiController.GetInstance().NativeSceneManager.HideLoading();
				m_IsSending = false;
			});
		}

		private void Close()
		{
			m_IsOpen = false;
			gameObject.SetActive( false );

			if ( m_Callback != null )
			{
				// The field is cleared before the call, so a callback that reopens the dialog
				// keeps the new callback it passed to Open.
				Action callback = m_Callback;
				m_Callback = null;
				callback();
			}
		}
	}
}
