using UnityEngine;

namespace Tallafen.Status
{
	/// <summary>
	/// AdvancedView の中の1画面: Init で隠れ, Show / Hide で出入りする
	/// </summary>
	public class AdvancedSubView : MonoBehaviour
	{
		protected AdvancedView m_advancedView;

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
