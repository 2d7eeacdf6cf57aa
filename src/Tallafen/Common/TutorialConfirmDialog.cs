/*
 * Sub-dialog of a PopupDialog that is hidden after Init and forwards OK and cancel touches to the
 * owner's OnOk and OnCancel. SetDesc shows the translated confirmation title, with the given text
 * passed as a translation argument.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class TutorialConfirmDialog : MonoBehaviour
	{
		// =============================================== [ class! ] ===============================================
		private PopupDialog m_PopupDialog;
		private exSpriteBorder m_Frame;

		[SerializeField] private AutoResizeTextMesh m_Desc;
		
		public void Init( PopupDialog dialog, exSpriteBorder frame )
		{
			m_PopupDialog = dialog;
			m_Frame = frame;
			SetActive( false );
		}

		public void OnTouchOk()
		{
			m_PopupDialog.OnOk();
		}

		public void OnTouchCancel()
		{
			m_PopupDialog.OnCancel();
		}

		public void SetActive( bool isActive )
		{
			gameObject.SetActive( isActive );
		}

		/** 説明文をセット */
		public void SetDesc( string desc )
		{
			m_Desc.SetText( Util.Translate( "TUTORIAL_CONFIRM_TITLE", desc ) );
		}
	}
}
