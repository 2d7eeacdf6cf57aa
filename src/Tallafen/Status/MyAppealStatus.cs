/*
 * Shows and edits the player's appeal text. Init reads it from the logged-in user's cached JSON.
 * The appeal button opens the on-screen keyboard, clips the input and posts it to
 * user/updateappeal, then either redraws the label from the server's reply or shows the returned
 * error in a dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class MyAppealStatus : MonoBehaviour {
		[SerializeField] private TextMesh m_apl;
		private string m_InputText = string.Empty;

		public void Init()
		{
			// ログイン時に取得したデータを参照する
			JSONObject json = MyModelManager.I.Json;
			if (json.GetField ("apl").str != null)
			{
				m_apl.text = WordWrap (json.GetField ("apl").str,14);
				m_InputText = json.GetField ("apl").str;
			}
			else
			{
				m_apl.text = string.Empty;
			}
		}

		public void OnTouchApealButton()
		{
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			info.text = m_InputText;
			Keyboard.GetInstance().Open( info, delegate(string inputText){
				// 入力完了時の処理
				m_InputText = inputText;
				// 28 characters fill exactly two 14-character lines of WordWrap.
				if(m_InputText.Length > 28)
				{
					m_InputText = m_InputText.Substring(0,28);
				}

				Hashtable param = new Hashtable();
				param.Add( "ac", m_InputText );
				HTTP.AjaxRequest("user/updateappeal", param,
				                 new WWWJsonResponse( (JSONObject json) =>
				                                     {
					if( json.HasField("error") )
					{
						//エラー時の処理
						string exc = json.GetField("error").str;
						PopupBase<PopupDialog>.I.OpenOk( exc , delegate(PopupDialog.ButtonType bType) {
						});
						return;
					}
					//正常時の処理
					m_apl.text = WordWrap (json.GetField ("my").GetField ("apl").str, 14);
				}));
			});
		}

		/// <summary>
		/// Cuts text into wantedLength-character chunks joined by newlines, so 30 characters at 14
		/// give lines of 14, 14 and 2. Text shorter than wantedLength comes back unchanged.
		/// </summary>
		private string WordWrap(string text , int wantedLength){
			var result = new List<string>();
			if(text.Length<wantedLength){
				return text;
			}

			int totalStringLength = text.Length;
			for(int i=0 ; i< Mathf.Ceil((float)totalStringLength / (float)wantedLength) ; ++i){
				int offset = wantedLength*i;
				if ( offset >= totalStringLength ) 
					break;
				if ( offset + wantedLength > totalStringLength ) 
				{
					result.Add( text.Substring(offset) );
				} 
				else 
				{
					result.Add( text.Substring(offset , wantedLength) );
				}
			}

			return string.Join ("\n", result.ToArray());
		}
	}
}
