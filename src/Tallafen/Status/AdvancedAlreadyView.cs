/*
 * Screen for an account that is already registered, owned by an AdvancedView. Init stores that
 * view and hides the screen. Show writes registData's mail address into the label and activates
 * the screen. The two buttons ask the owning view to change to its CHANGE or CHANGE_QUESTION
 * state, so Init must run before any of them.
 */
using UnityEngine;

namespace Tallafen.Status
{
	public class AdvancedAlreadyView : MonoBehaviour
	{
		private AdvancedView m_advancedView;

		[SerializeField] private TextMesh m_mailAddress;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="advancedView">Advanced view</param>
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
			// An address over 24 characters is cut to its first 24 plus "...", so a 30-character
			// address shows 27 characters. A null address keeps the label's earlier text.
			if(m_advancedView.registData.mailAddress != null) {
				if(m_advancedView.registData.mailAddress.Length > 24) {
					m_mailAddress.text = m_mailAddress.text = m_advancedView.registData.mailAddress.Substring(0, 24) + "...";
				} else {
					m_mailAddress.text = m_advancedView.registData.mailAddress;
				}
			}
			this.gameObject.SetActive(true);
		}

		/// <summary>
		/// 非表示
		/// </summary>
		public void Hide()
		{
			this.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// パスワード変更ボタンタッチ
		/// </summary>
		public void OnTouchChangePasswordButton()
		{
			m_advancedView.ChangeState(AdvancedView.AdvancedState.CHANGE);
		}

		/// <summary>
		/// セキュリティの質問の変更ボタンタッチ
		/// </summary>
		public void OnTouchChangeQuestionButton()
		{
			m_advancedView.ChangeState(AdvancedView.AdvancedState.CHANGE_QUESTION);
		}
	}
}
