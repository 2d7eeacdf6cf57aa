/*
 * Second registration step: the chosen question and the answer go into AdvancedView.registData.
 * Next fills the confirmation view from that data and shows it. The confirmation view and the
 * question picker are exposed through read-only properties.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
	/// <summary>
	/// セキュリティの質問の入力画面。確認画面と質問選択を子に持つ
	/// </summary>
	public class AdvancedQuestionView : AdvancedSubView
	{
		[SerializeField] private AdvancedConfView m_advancedConfView;
		[SerializeField] private SecretQuestionView m_secretQuestionView;
		[SerializeField] private TextMesh m_question;
		[SerializeField] private TextMesh m_answer;
		[SerializeField] private GeneralButton m_nextButton;

		public AdvancedConfView advancedConfView
		{
			get { return m_advancedConfView; }
		}

		public SecretQuestionView secretQuestionView
		{
			get { return m_secretQuestionView; }
		}

		public override void Show()
		{
			base.Show();
			CheckButtonActive();
		}

		/// <summary>
		/// 質問の選択（種類と文言をregistDataへ）
		/// </summary>
		public void OnTouchQuestionButton()
		{
			Keyboard.Destroy();
			m_secretQuestionView.Open((type) => {
				// Both the index and its text are stored, but IsFilled checks only the text.
				m_advancedView.registData.questionType = type;
				m_advancedView.registData.questionText = m_secretQuestionView.questionTexts[type];
				m_question.text = m_advancedView.registData.questionText;
				CheckButtonActive();
			});
		}

		public void InputAnswer()
		{
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			// Prefilled with the stored answer, or empty on first entry.
			info.text = m_advancedView.registData.questionAnswer ?? string.Empty;

			Keyboard.GetInstance().Open(info, (inputText) => {
				m_advancedView.registData.questionAnswer = inputText;
				m_answer.text = inputText;
				CheckButtonActive();
			});
		}

		bool IsFilled()
		{
			return !string.IsNullOrEmpty(m_advancedView.registData.questionText) && !string.IsNullOrEmpty(m_advancedView.registData.questionAnswer);
		}

		void CheckButtonActive()
		{
			SetButtonActive(m_nextButton, IsFilled());
		}

		/// <summary>
		/// 次へ: 確認画面を開く
		/// </summary>
		public void OnTouchNextButton()
		{
			Keyboard.Destroy();
			// Nothing opens unless both the question and the answer are set.
			if(!IsFilled()) return;

			// Data is copied in before activation, so the confirmation view is already filled when
			// it appears.
			m_advancedConfView.setData();
			m_advancedConfView.gameObject.SetActive(true);
		}
	}
}
