using Tallafen.Common;


using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// A thin wrapper that lets the header change the challenge button's label sprite and toggle
	/// its GameObject, returning early when that reference compares equal to null.
	/// </summary>
	public class UiHeaderArugiraChallengeButton : MonoBehaviour {

		/// <summary>ラベル画像</summary>
		[SerializeField]
		private SpriteRenderer m_Label;

		/// <summary>
		/// ラベル変更
		/// </summary>
		public void SetLabel(Sprite img)
		{
			this.m_Label.sprite = img;
		}
		
		/// <summary>
		/// 表示
		/// </summary>
		public void SetActive(bool isActive)
		{
			if (this.gameObject == null)
			{
				return;
			}
			this.gameObject.SetActive(isActive);
		}
	}
}
