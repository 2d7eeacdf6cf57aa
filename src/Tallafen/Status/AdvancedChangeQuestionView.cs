/*
 * Collects the current password, a secret question and its answer, then sends them to change the
 * security question. Each input callback updates its label and re-evaluates the submit button
 * through IsFilled. The submit itself goes through SendChange.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Status
{
	/// <summary>
	/// セキュリティの質問の変更画面（今のパスワード、新しい質問と答え）
	/// </summary>
	public class AdvancedChangeQuestionView : AdvancedSubView
	{
		[SerializeField] private SecretQuestionView m_secretQuestionView;
		[SerializeField] private TextMesh m_password;
		[SerializeField] private TextMesh m_question;
		[SerializeField] private TextMesh m_answer;
		[SerializeField] private GeneralButton m_submitButton;

		/// <summary>
		/// -1 means no question has been chosen yet; the picker's type is an index into
		/// questionTexts.
		/// </summary>
		private int m_questionType = -1;
		private string m_answerText = string.Empty;

		/// <summary>
		/// 開くたびに前回の入力を消し、質問選択は閉じておく
		/// </summary>
		public override void Show()
		{
			m_advancedView.changeData = new AdvancedView.ChangeData();
			m_questionType = -1;
			m_answerText = string.Empty;
			m_password.text = string.Empty;
			m_question.text = string.Empty;
			m_answer.text = string.Empty;
			base.Show();
			m_secretQuestionView.Hide();
			CheckButtonActive();
		}

		public void InputPassword()
		{
			InputSecure((inputText) => {
				m_advancedView.changeData.currentPassword = inputText;
				// Only asterisks of the same length are shown; for example, a 6-character password
				// shows as ******.
				m_password.text = new string('*',inputText.Length);
				CheckButtonActive();
			});
		}

		public void OnTouchQuestionButton()
		{
			// Any open keyboard is closed before the picker opens.
			Keyboard.Destroy();
			m_secretQuestionView.Open((type) => {
				m_questionType = type;
				m_question.text = m_secretQuestionView.questionTexts[type];
				CheckButtonActive();
			});
		}

		public void InputAnswer()
		{
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			// Prefilled with the previous answer so it can be edited rather than retyped.
			info.text = m_answerText;

			Keyboard.GetInstance().Open(info, (inputText) => {
				m_answerText = inputText;
				m_answer.text = inputText;
				CheckButtonActive();
			});
		}

		bool IsFilled()
		{
			return !string.IsNullOrEmpty(m_advancedView.changeData.currentPassword) && m_questionType >= 0 && m_answerText.Length > 0;
		}

		void CheckButtonActive()
		{
			SetButtonActive(m_submitButton, IsFilled());
		}

		public void OnTouchSubmitButton()
		{
			Keyboard.Destroy();
			// Nothing is sent unless all three inputs are present.
			if(!IsFilled()) return;

			var param = new Hashtable();
			param.Add("currentPassword", m_advancedView.changeData.currentPassword);
			param.Add("secretQuestionType", m_questionType);
			param.Add("secretQuestionAnswer", m_answerText);
			SendChange("advanced/change-secret-question", param, "セキュリティの質問を変更しました");
		}
	}
}
