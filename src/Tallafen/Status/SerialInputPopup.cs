/*
 * Shows a popup where the player enters a serial code for one campaign and sends it to the server.
 * Init takes the campaign info, moves the popup under the UI controller's popup view, fills in the
 * title and expiry text, then initialises and shows each slide item against the popup camera.
 * InputCode opens a number-pad keyboard and keeps its result in m_InputCode. OnTouchSubmitButton
 * posts that code with the campaign id. Hide is reached from the close button or after a success
 * dialog; it animates the items out and destroys the popup.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class SerialInputPopup : MonoBehaviour
	{
		/// <summary>
		/// Starts empty, so a submit without any keyboard input sends an empty serial code.
		/// </summary>
		private string m_InputCode = string.Empty;

		[SerializeField]
		private TextMesh m_codeText;
		
		/// <summary>
		/// Set by Init. OnTouchSubmitButton reads its id, so Init must run before a submit.
		/// </summary>
		private SerialBox.SerialInfo m_serialInfo;
		
		[SerializeField]
		private SlideListItemBaseNonCollider m_FadeItem; // 背景フェード用
		[SerializeField]
		private SlideListItemBaseNonCollider m_Frame;
		[SerializeField]
		private SlideListItemBaseNonCollider m_SubmitButton;
		[SerializeField]
		private SlideListItemBaseNonCollider m_CloseButton;
		[SerializeField]
		private SlideListItemBaseNonCollider m_DescBox;
		[SerializeField]
		private SlideListItemBaseNonCollider m_Detail;
		[SerializeField]
		private SlideListItemBaseNonCollider m_Title;
		[SerializeField]
		private SlideListItemBaseNonCollider m_CodeBox;
		[SerializeField]
		private SlideListItemBaseNonCollider m_SerialLabel;

		public void Init(SerialBox.SerialInfo serialInfo)
		{
			m_serialInfo = serialInfo;
			
			Transform viewTrans = UiController.GetInstance().PopupViewTrans;
			// Moving the popup under the popup view and zeroing its local position centres it in
			// that view, wherever it was instantiated.
			gameObject.transform.parent = viewTrans;
			gameObject.transform.localPosition = Vector3.zero;
			
			// Found by name. Every slide item below is initialised with this camera.
			Camera popupCamera = viewTrans.FindChild("PopupCamera").GetComponent<Camera>();
			
			m_Title.gameObject.GetComponent<TextMesh>().text = m_serialInfo.title;
			// A DateTime built from zero ticks marks a campaign with no end date, so it gets the
			// no-limit text instead of a formatted deadline.
			if (m_serialInfo.endAt != new System.DateTime(0)) {
				// Each part is formatted on its own and passed as a separate argument, so the
				// translated SERIAL_LIMIT string decides their order. HH gives a 24-hour hour, for
				// example 14 for two in the afternoon.
				string yearText = m_serialInfo.endAt.ToString("yyyy");
				string monthText = m_serialInfo.endAt.ToString("MM");
				string dayText = m_serialInfo.endAt.ToString("dd");
				string hourText = m_serialInfo.endAt.ToString("HH");
				string minuteText = m_serialInfo.endAt.ToString("mm");
				m_Detail.gameObject.GetComponent<TextMesh>().text = Util.Translate("SERIAL_LIMIT", yearText, monthText, dayText, hourText, minuteText);
			} else {
				m_Detail.gameObject.GetComponent<TextMesh>().text = Util.Translate("SERIAL_NO_LIMIT");
			}
			
			{ // 背景フェードのアルファ値を取得（Init前に上書きしておく）
				var val = m_FadeItem.GetComponent<exSpriteBorder>();
				var c = val.color;
				// The other items pass 1.0 in this position, but the fade is given the alpha its
				// sprite already has, so it keeps its authored transparency.
				m_FadeItem.Init (
					null
					, m_FadeItem.transform.localPosition
					, 1
					, false
					, false
					, c.a
					, popupCamera
				);
			}
			
			m_Frame.Init (
				null
				, m_Frame.transform.localPosition
				, 1
				, false
				, true
				, 1.0f
				, popupCamera
			);
			
			m_SubmitButton.Init (
				null
				, m_SubmitButton.transform.localPosition
				, 1
				, false
				, true
				, 1.0f
				, popupCamera
			);
			
			m_CloseButton.Init (
				null
				, m_CloseButton.transform.localPosition
				, 1
				, false
				, true
				, 1.0f
				, popupCamera
			);
			
			// The description box is the one item given 0.5 instead of 1.0 in this position.
			m_DescBox.Init (
				null
				, m_DescBox.transform.localPosition
				, 1
				, false
				, true
				, 0.50f
				, popupCamera
			);
			
			m_Detail.Init (
				null
				, m_Detail.transform.localPosition
				, 1
				, false
				, true
				, 1.0f
				, popupCamera
			);
			
			m_Title.Init (
				null
				, m_Title.transform.localPosition
				, 1
				, false
				, true
				, 1.0f
				, popupCamera
			);
			
			m_CodeBox.Init (
				null
				, m_CodeBox.transform.localPosition
				, 1
				, false
				, true
				, 1.0f
				, popupCamera
			);
			
			m_SerialLabel.Init (
				null
				, m_SerialLabel.transform.localPosition
				, 1
				, false
				, true
				, 1.0f
				, popupCamera
			);
			
			m_FadeItem.Show(true); // フェードのときは絶対バウンドしない
			m_Frame.Show(true);
			m_SubmitButton.Show(true);
			m_CloseButton.Show(true);
			m_DescBox.Show(true);
			m_Detail.Show(true);
			m_Title.Show(true);
			m_CodeBox.Show(true);
			m_SerialLabel.Show(true);
		}
		
		public void Show()
		{
			gameObject.SetActive(true);
		}
		
		public void Hide()
		{
			// Closes any open keyboard first, so it does not outlive the popup.
			Keyboard.Destroy();
			
			m_Frame.Hide(true);
			m_SubmitButton.Hide(true);
			m_CloseButton.Hide(true);
			m_DescBox.Hide(true);
			m_Detail.Hide(true);
			m_Title.Hide(true);
			m_CodeBox.Hide(true);
			// Only the last item's hide gets a completion callback, so the popup GameObject is
			// destroyed when this item's hide finishes.
			m_SerialLabel.Hide(true,
							()=>{
								Destroy(gameObject);
							}
			);
		}
		
		public void InputCode()
		{
			Keyboard.OpenInfo data = new Keyboard.OpenInfo();
			data.text = string.Empty;
			data.keyboardType = TouchScreenKeyboardType.NumberPad;
			// Each keyboard result replaces both the stored code and the shown text. Nothing is
			// validated here.
			Keyboard.GetInstance().Open(data, (string inputText) => {
				m_InputCode = inputText;
				m_codeText.text = m_InputCode;
			});
		}
		
		public void OnTouchSubmitButton()
		{
			// The keyboard is closed and the communicating indicator shown before the request goes
			// out.
			Keyboard.Destroy();
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			
			Hashtable sendData = new Hashtable();
			sendData.Add("campaignId", m_serialInfo.id);
			sendData.Add("serialCode", m_InputCode);
			HTTP.AjaxRequest("campaign/input", sendData,
							(JSONObject data) => {
								// Loading is hidden on every reply. The fields are then checked in
								// the order devMessage, error, errorMessage, success, and only the
								// first one present produces a dialog.
								UiController.GetInstance().NativeSceneManager.HideLoading();
								if (data.GetField("devMessage") != null) {
									PopupDialog.I.OpenOk(data.GetField("devMessage").str, (PopupDialog.ButtonType bType) => { switch(bType){ case PopupDialog.ButtonType.Ok: break;}});
								} else if (data.GetField("error") != null) {
									PopupDialog.I.OpenOk(data.GetField("error").str, (PopupDialog.ButtonType bType) => { switch(bType){ case PopupDialog.ButtonType.Ok: break;}});
								} else if (data.GetField("errorMessage") != null) {
									PopupDialog.I.OpenOk(data.GetField("errorMessage").str, (PopupDialog.ButtonType bType) => { switch(bType){ case PopupDialog.ButtonType.Ok: break;}});
								} else if (data.GetField("success") != null) {
									// Only a success reply closes the popup, and only once the
									// player presses Ok. Error dialogs leave it open for another
									// try, and a reply with none of the four fields shows nothing.
									PopupDialog.I.OpenOk(Util.Translate("SERIAL_SUCCESS"), (PopupDialog.ButtonType bType) => { 
										switch(bType){ 
											case PopupDialog.ButtonType.Ok: 
												Hide();
												break;
										}
									});
								}
							}, null, null,
							()=>{
								// サーバー側の処理を終えてからサーバー通信リトライ画面に遷移
								UiController.GetInstance().NativeSceneManager.HideLoading();
							}
			);
		}
		
		public void OnTouchCloseButton()
		{
			Hide();
		}
	}
}
