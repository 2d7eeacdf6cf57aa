using UnityEngine;

namespace Tallafen.Status
{
	/// <summary>
	/// アカウント未登録の画面（登録ボタンはAdvancedView.OnTouchRegistButtonへ）
	/// </summary>
	public class AdvancedNoneView : MonoBehaviour
	{
		private AdvancedView m_advancedView;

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
