/*
 * Shows a caution message with a checkbox that must be ticked before OK works. Reset unticks the
 * box and disables the OK button in both its look and its collider. OnCheck toggles between the
 * two states, and OnOk does nothing while the box is unticked. SetDesc shows the dialog, resets it
 * and sizes the frame to the message.
 */
using UnityEngine;

namespace Tallafen.Common {
	public class CautionDialog : MonoBehaviour {
		private PopupDialog m_PopupDialog;
		private exSpriteBorder m_Frame;
		private Transform m_TopTrans;
		private AutoNewLineTextMesh m_Desc;
		private Transform m_BottomTrans;
		private SpriteRenderer m_CheckBox;
		private GeneralButton m_OkButton;
		private Collider m_OkButtonCollider;
		[SerializeField] private Sprite m_CheckOn;
		[SerializeField] private Sprite m_CheckOff;

		private bool m_IsChecked;

		private readonly float FRAME_HEIGHT_BASE = 550f;
		private readonly float OBJECT_OFFSET_BASE = 180f;
		private readonly float TOP_OBJECT_HEIGHT = 240f;

		public void Init(PopupDialog dialog, exSpriteBorder frame) {
			m_PopupDialog = dialog;
			m_Frame = frame;
			m_TopTrans = transform.FindChild("Top");
			m_Desc = transform.FindChild("Desc").GetComponent<AutoNewLineTextMesh>();
			m_Desc.Init(m_Frame.width * 0.8f);
			m_BottomTrans = transform.FindChild("Bottom");
			m_CheckBox = m_BottomTrans.FindChild("CheckBox").GetComponent<SpriteRenderer>();
			m_OkButton = m_BottomTrans.FindChild("OkButton").GetComponent<GeneralButton>();
			m_OkButtonCollider = m_OkButton.GetComponent<Collider>();
			Reset();
			SetActive(false);
		}

		///<summary>必ず初期化</summary>
		private void Reset() {
			m_CheckBox.sprite = m_CheckOff;
			m_IsChecked = false;
			m_OkButton.buttonType = GeneralButton.ButtonType.Disable;
			// With the collider turned off, taps cannot reach the button while it looks disabled.
			m_OkButtonCollider.enabled = false;
		}

		public void OnCheck() {
			if(m_IsChecked) {
				m_CheckBox.sprite = m_CheckOff;
				m_IsChecked = false;
				m_OkButton.buttonType = GeneralButton.ButtonType.Disable;
				m_OkButtonCollider.enabled = false;
			} else {
				m_CheckBox.sprite = m_CheckOn;
				m_IsChecked = true;
				m_OkButton.buttonType = GeneralButton.ButtonType.Positive;
				m_OkButtonCollider.enabled = true;
			}
		}

		public void OnCancel() {
			m_PopupDialog.OnCancel();
		}

		public void OnOk() {
			// This is a second guard on top of the disabled collider.
			if(!m_IsChecked) {
				return;
			}
			m_PopupDialog.OnOk();
		}
		
		public void SetDesc(string str) {
			SetActive(true);
			// The dialog resets on every call, so a reopened caution always starts unticked.
			Reset();
			m_Desc.SetText(str);
			// For a message 100 units tall, the frame is 650, Top sits at 230, Bottom at -230 and
			// the message at 650*0.5-240 = 85.
			var addY = m_Desc.renderer.bounds.size.y;
			m_Frame.height = FRAME_HEIGHT_BASE + addY;
			m_TopTrans.SetLocalPositionY(OBJECT_OFFSET_BASE + addY * 0.5f);
			m_BottomTrans.SetLocalPositionY(-m_TopTrans.localPosition.y);
			m_Desc.transform.SetLocalPositionY(m_Frame.height * 0.5f - TOP_OBJECT_HEIGHT);
			
		}

		public void SetActive(bool isActive) {
			gameObject.SetActive(isActive);
		}
	}
}
