using UnityEngine;

namespace Tallafen.Status
{
	/// <summary>
	/// セキュリティの質問の入力画面。確認画面と質問選択を子に持つ
	/// </summary>
	public class AdvancedQuestionView : AdvancedSubView
	{
		[SerializeField] private AdvancedConfView m_advancedConfView;
		[SerializeField] private SecretQuestionView m_secretQuestionView;

		public AdvancedConfView advancedConfView
		{
			get { return m_advancedConfView; }
		}

		public SecretQuestionView secretQuestionView
		{
			get { return m_secretQuestionView; }
		}
	}
}
