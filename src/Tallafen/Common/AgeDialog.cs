/*
 * Lets the player enter a birth year and month and sends them to the server. Show resets both
 * fields, and each field opens a number-pad keyboard whose input is cut to 4 or 2 characters.
 * OnYes hands the popup a callback that checks the date. A bad date opens an error popup that
 * reopens the age dialog through OpenAge. A good date goes to a Yes/No confirmation, then to an
 * HTTP update, then to a done message.
 */
using UnityEngine;
using System.Collections;

namespace Tallafen.Common {
	public class AgeDialog : MonoBehaviour {
		private PopupDialog m_PopupDialog;
		private exSpriteBorder m_Frame;

		[SerializeField] private exSpriteBorder m_YyyyBorder;
		[SerializeField] private exSpriteBorder m_MmBorder;
		[SerializeField] private TextMesh m_Yyyy;
		[SerializeField] private TextMesh m_Mm;

		private string m_InputText = string.Empty;

		public string Yyyy {
			get {
				return m_Yyyy.text;
			}
		}

		public string Mm {
			get {
				return m_Mm.text;
			}
		}

		public void Init(PopupDialog dialog, exSpriteBorder frame) {
			m_PopupDialog = dialog;
			m_Frame = frame;
			gameObject.SetActive(false);
		}

		public void Show() {
			m_Frame.height = 450f;
			// These placeholder values fail the year check (0 < 1900), so leaving the year
			// untouched always produces the error popup.
			m_Yyyy.text = "0000";
			m_Mm.text = "00";
			gameObject.SetActive(true);
		}

		public void OnInputYyyy(EventHandler eh) {
			var setting = new Keyboard.OpenInfo() {
				text = string.Empty,
				keyboardType = TouchScreenKeyboardType.NumberPad,
			};
			Keyboard.GetInstance().Open(setting, (inputText) => {
				m_Yyyy.text = ConvertToYyyy(inputText);
			});
		}

		public void OnInputMm(EventHandler eh) {
			var setting = new Keyboard.OpenInfo() {
				text = string.Empty,
				keyboardType = TouchScreenKeyboardType.NumberPad,
			};
			Keyboard.GetInstance().Open(setting, (inputText) => {
				m_Mm.text = ConvertToMm(inputText);
			});
		}


		public void OnTextHere(EventHandler eh) {
			UiController.GetInstance().WebViewManager.SetTitle("資金決済法第13条に基づく表示");
			UiController.GetInstance().WebViewManager.Open("/help/paymentlaw", null, true, null);
		}


		/// <summary>OnCancel() とは分けて定義しておく</summary>
		public void OnNo() {
			Keyboard.Destroy();
			// Clears any callback left from an earlier OnYes before the popup is answered with No.
			m_PopupDialog.m_callback = null;
			m_PopupDialog.OnNo();
		}

		/// <summary>OnOk() とは分けて定義しておく</summary>
		public void OnYes() {
			Keyboard.Destroy();

			// The callback is set before m_PopupDialog.OnYes, so it is already in place when the
			// popup handles Yes.
			m_PopupDialog.m_callback = (bType) => {
				// それでもYesボタンが押されたとき
				int yyyy = 0;
				// If TryParse fails, yyyy stays 0, and the range check below rejects it.
				int.TryParse(Yyyy, out yyyy);
				int mm = 0;
				int.TryParse(Mm, out mm);
				// Rejects years before 1900 or after the current year, months outside 1 to 12, and
				// any month later than the current month in the current year.
				if(
					yyyy < 1900
					||
					yyyy > System.DateTime.Now.Year
					||
					mm < 1
					||
					mm > 12
					||
					(yyyy == System.DateTime.Now.Year && mm > System.DateTime.Now.Month)
					){
					string message = Util.Translate("COOKIE_BIRTH_ERROR");
					PopupDialog.I.OpenClose(message, bType2 => {
						InputBirth();
					});
				} else {
					ConfirmBirth(Yyyy, Mm);
				}
			};
			m_PopupDialog.OnYes();
		}

		private void InputBirth() {
			PopupDialog.I.OpenAge();
		}

		private void ConfirmBirth(string yyyy, string mm) {
			// int.Parse is reached only after the checks above have passed, and those checks
			// reject any text that TryParse could not read.
			string message = Util.Translate("COOKIE_BIRTH_CONFIRM", int.Parse(yyyy), int.Parse(mm));
			PopupDialog.I.OpenYesNo(message, bType => {
				switch(bType) {
				case PopupDialog.ButtonType.Yes:
					// The month is zero-padded, so "3" becomes "03". The year is already four
					// digits because it lies between 1900 and the current year.
					UpdateBirth(yyyy, string.Format("{0:00}", int.Parse(mm)));
					break;
				case PopupDialog.ButtonType.No:
					InputBirth();
					break;
				}
			});
		}

		private void UpdateBirth(string yyyy, string mm) {
			var p = new System.Collections.Hashtable();
			// The day is fixed to the first, so 1990 and "03" are sent as "1990-03-01".
			p.Add("birthday", yyyy + "-" + mm + "-01");

			// Only a success handler is given; the other handler arguments are null.
			HTTP.AjaxRequest("userage/updatebirthday", p, (json) => {
				CompleteBirth();
			}, null, null, null);
		}

		private void CompleteBirth() {
			string message = Util.Translate("COOKIE_BIRTH_DONE");
			PopupDialog.I.OpenClose(message, bType => {
				switch(bType) {
				case PopupDialog.ButtonType.Close:
					break;
				}
			});
		}

		public void SetActive(bool isActive) {
			gameObject.SetActive(isActive);
		}

		/// <summary>
		/// Keeps at most the first four characters; "199012" becomes "1990". ConvertToMm does the
		/// same with two characters.
		/// </summary>
		private string ConvertToYyyy(string input) {
			if(input.Length > 4) {
				return input.Substring(0, 4);
			} else {
				return input;
			}
		}

		private string ConvertToMm(string input) {
			if(input.Length > 2) {
				return input.Substring(0, 2);
			} else {
				return input;
			}
		}
	}
}
