using UnityEngine;

namespace Tallafen.Status
{
	/// <summary>
	/// セキュリティの質問の入力画面。確認画面と質問選択を子に持つ
	/// </summary>
	public class AdvancedQuestionView : MonoBehaviour
	{
		private AdvancedView m_advancedView;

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

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init(AdvancedView advancedView)
		{
			m_advancedView = advancedView;
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// 表示
		/// </summary>
		public void Show()
		{
			this.gameObject.SetActive(true);
		}

		/// <summary>
		/// 非表示
		/// </summary>
		public void Hide()
		{
			this.gameObject.SetActive(false);
		}
	}
}
