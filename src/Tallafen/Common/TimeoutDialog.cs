/*
 * Sub-dialog of a PopupDialog that is hidden after Init, sets the shared frame to a fixed height
 * of 580 when Adjust is called, and forwards its OK press to the owner's OnOk.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class TimeoutDialog : MonoBehaviour
	{
		// =============================================== [ class! ] ===============================================
		private PopupDialog m_PopupDialog;
		private exSpriteBorder m_Frame;
		private GeneralButton m_OkButton;

		private const float FRAME_HEIGHT_BASE = 580f;
		
		public void Init( PopupDialog dialog, exSpriteBorder frame )
		{
			m_PopupDialog = dialog;
			m_Frame = frame;
			m_OkButton = this.transform.FindChild( "Ok" ).GetComponent<GeneralButton>();
			SetActive( false );
		}

		public void Adjust()
		{
			m_Frame.height = FRAME_HEIGHT_BASE;
		}

		public void OnOk()
		{
			m_PopupDialog.OnOk();
		}

		public void SetActive( bool isActive )
		{
			gameObject.SetActive( isActive );
		}
	}
}
