/*
 * Message thread with the friend stored in StatusController.selectedFriend. OnShow fetches the
 * thread and Draw rebuilds the rows. After a confirmed send, Send posts the text and calls OnShow
 * again, so the list is fetched and redrawn from the server. m_rows holds every spawned row, and
 * Clear destroys them on each redraw and on hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
	/// <summary>
	/// 選んだフレンド（StatusController.selectedFriend）とのメッセージ一覧
	/// friend/messagelist {userId} → { messages:[{fromUserName, body, time, fromUserLCI}] } を新しい順に上から並べる
	/// キーボードで書いたメッセージは SendMessageConfPopup で確かめてから friend/sendmessage {userId, body} で送り、一覧を読み直す
	/// </summary>
	public class MessageView : ViewBase<StatusController>
	{
		/// <summary>
		/// メッセージ1件
		/// </summary>
		public class MessageInfo
		{
			public string fromUserName;
			public string body;
			public string time;
			public int fromUserLCI;
		}

		[SerializeField]
		private MessageRow m_messageRowPrefab;

		[SerializeField]
		private GameObject m_rowRoot;

		[SerializeField]
		private SendMessageConfPopup m_sendMessageConfPopupPrefab;

		/// <summary>
		/// Rows currently spawned under m_rowRoot. Draw appends to it; Clear destroys the rows and
		/// empties it.
		/// </summary>
		private List<MessageRow> m_rows = new List<MessageRow>();

		public override void OnShow()
		{
			Hashtable param = new Hashtable();
			param.Add("userId", Controller.selectedFriend);
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("friend/messagelist", param, (JSONObject data) => {
				// The loading indicator is hidden before the error check, so it goes away on both
				// the error path and the success path.
				UiController.GetInstance().NativeSceneManager.HideLoading();
				if (data.GetField("error") != null)
				{
					PopupDialog.I.OpenOk(data.GetField("error").str, (bType) => { });
					return;
				}
				Draw(data.GetField("messages"));
			});
		}

		public override void OnHide()
		{
			Clear();
		}

		public override void OnTouchBackButton()
		{
			Controller.ChangeState(StatusController.StatusState.MESSAGE_LIST);
		}

		/// <summary>
		/// 入力欄：キーボードで書き終えたら送信確認のポップアップ（戻るキーで閉じられるよう名前を付ける）
		/// </summary>
		public void OnTouchInputBox()
		{
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			info.multiline = true;
			Keyboard.GetInstance().Open(info, delegate(string inputText) {
				// An empty input opens no popup and sends nothing.
				if (string.IsNullOrEmpty(inputText))
				{
					return;
				}
				SendMessageConfPopup popup = Instantiate(m_sendMessageConfPopupPrefab) as SendMessageConfPopup;
				popup.name = "SendMessageConfPopup";
				// The typed text is captured by the closure and is sent only when the popup's
				// confirm action runs.
				popup.Init(() => Send(inputText));
			});
		}

		private void Send(string body)
		{
			Hashtable param = new Hashtable();
			param.Add("userId", Controller.selectedFriend);
			param.Add("body", body);
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("friend/sendmessage", param, (JSONObject data) => {
				UiController.GetInstance().NativeSceneManager.HideLoading();
				if (data.GetField("error") != null)
				{
					PopupDialog.I.OpenOk(data.GetField("error").str, (bType) => { });
					return;
				}
				// Reloading through OnShow makes the sent message appear as the server returns it,
				// rather than inserting a row locally.
				OnShow();
			});
		}

		private void Draw(JSONObject messages)
		{
			// Clearing first means a null or missing messages field leaves an empty list instead
			// of the previous rows.
			Clear();
			if (messages == null || messages.list == null)
			{
				return;
			}
			float y = 0f;
			foreach (JSONObject message in messages.list)
			{
				MessageInfo info = new MessageInfo();
				info.fromUserName = message.GetField("fromUserName") != null ? message.GetField("fromUserName").str : string.Empty;
				info.body = message.GetField("body") != null ? message.GetField("body").str : string.Empty;
				info.time = message.GetField("time") != null ? message.GetField("time").str : string.Empty;
				// Missing fields fall back to empty text or 0, so a partial message still gets a
				// row.
				info.fromUserLCI = message.GetField("fromUserLCI") != null ? message.GetField("fromUserLCI").i : 0;

				MessageRow row = Instantiate(m_messageRowPrefab) as MessageRow;
				row.transform.parent = m_rowRoot.transform;
				// Rows stack downward from y 0 by each row's own height. For example, heights 120
				// and 80 place three rows at 0, -120 and -200.
				row.transform.localPosition = new Vector3(0f, y, -1f);
				row.Init(info);
				y -= row.height;
				m_rows.Add(row);
			}
		}

		private void Clear()
		{
			foreach (MessageRow row in m_rows)
			{
				Destroy(row.gameObject);
			}
			m_rows.Clear();
		}
	}
}
