/*
 * Shows a count badge from a list of digit sprites. Zero hides the whole icon, and counts above 9
 * show the "9" sprite plus a plus icon.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Common
{
	public class NotificationIcon : MonoBehaviour
	{

		[SerializeField]
		GameObject m_plusIcon;
		[SerializeField]
		SpriteRenderer m_count;
		[SerializeField]
		List<Sprite> m_countSprites;

		private Sprite m_countSprite;

		/// <summary>
		/// For example, count 3 shows m_countSprites[2] without the plus icon.
		/// </summary>
		public void SetCount(int count) {
			if (count == 0) {
				Hide();
				return ;
			}

			gameObject.SetActive(true);
			m_count.gameObject.SetActive(true);
			// ボタン表記は9+までしか無いので、ここで変換
			if (count > 9) {
				// 既存のものは0スタートなので9なら9件という表記になる
				m_countSprite = m_countSprites[8];
				m_plusIcon.SetActive(true);
			}
			else {
				// [-1]する。1の時の画像がm_countSpritesの[0]なので
				m_countSprite = m_countSprites[count - 1];
				m_plusIcon.SetActive(false);
			}
			m_count.sprite = m_countSprite;
		}

		public void Hide() {
			gameObject.SetActive(false);
		}

	}
}
