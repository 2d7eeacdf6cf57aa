/*
 * Sub-dialog of a PopupDialog that shows a recruitment code and lets the player share it. Each
 * touch handler creates the posting component for one service, builds the message from translated
 * text with the code and a store URL, and posts it. A successful post closes the dialog through
 * the owner's cancel path, and a failure shows the error text in an OK popup. Init must run first,
 * because Show and OnClose use the frame and owner it stores.
 */
using UnityEngine;
using SNS;

namespace Tallafen.Common
{
	public class RecruitmentDialog : MonoBehaviour
	{
		// =============================================== [ class! ] ===============================================
		// ================================ [ inspector field ] ================================
		[SerializeField] private TextMesh m_CodeText;
		
		// ================================ [ inner field ] ================================
		private PopupDialog m_PopupDialog;
		private exSpriteBorder m_Frame;

		public void Init( PopupDialog dialog, exSpriteBorder frame )
		{
			m_Frame = frame;
			m_PopupDialog = dialog;
			SetActive( false );
		}

		public void Show( string recruitmentCode )
		{
			m_Frame.height = 400;
			m_CodeText.text = recruitmentCode;
			SetActive( true );
		}

		public void OnClose()
		{
			m_PopupDialog.OnCancel();
		}

		public void SetActive( bool isActive )
		{
			gameObject.SetActive( isActive );
		}

		#region invite-friend
		private void OnTouch_Line()
		{
			Debug.Log( "----- OnTouch_Line -----" );
			OnButtonInvitePressed<SNSPostLine>();
		}

		private void OnTouch_Twitter()
		{
			Debug.Log( "----- OnTouch_Twitter -----" );
			OnButtonInvitePressed<SNSPostTwitter>();
		}

		private void OnTouch_Mail()
		{
			Debug.Log( "----- OnTouch_Mail -----" );
			OnButtonInvitePressed<SNSPostMail>();
		}

		private void OnButtonInvitePressed<T>() where T : SNSPostBase, new()
		{
			// メッセージ作成
			string message = Util.ReplaceBR( Util.Translate( "QUEST_MULTI_INVITE_PVP" ) );
			string url = Util.ReplaceBR( Util.Translate( "PUB_STORE_REDIRECT_URL" ) );
			// The translated message is a format string: {0} receives the displayed code and {1}
			// the URL.
			string postMessage = string.Format( message, this.m_CodeText.text, url );

			T postUI = new T();
			postUI.invitationMode = INVITATION_MODE.PVP;
			postUI.Post(
				postMessage,
				InvitationFinished,
				(string errorMessage) =>
				{
					PopupDialog.I.OpenOk( errorMessage, ( PopupDialog.ButtonType bType ) =>
					{
						switch ( bType )
						{
						case PopupDialog.ButtonType.Ok:
							break;
						}
					} );
				}
			);
		}

		private void InvitationFinished()
		{
			// このダイアログを閉じる
			OnClose();
		}
		#endregion
	}
}
