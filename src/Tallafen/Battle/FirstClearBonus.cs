/*
 * Shows one first-clear reward. Init picks the icon sprite from the numeric reward type, writes
 * the amount into m_num and starts a coroutine. The coroutine waits until the font reports a
 * positive width, then places m_kakeru at an x derived from that width.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;
using Tallafen.Quest;

namespace Tallafen.Battle
{

	public class FirstClearBonus : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer m_itemSpriteRenderer;
		[SerializeField]
		private GameObject m_kakeru;
		[SerializeField]
		private exSpriteFont m_num;
		[SerializeField]
		private SpriteRenderer m_firstBonusIcon;

		private bool updateNum = false;

		private enum Type
		{
			GOLD	=1,		// ゴールド
			ITEM	= 2,	// アイテム
			EXP		= 3,	// 経験値
			MONEY	= 4,	// 魔力
		}

		private int m_type;

		/// <summary>
		/// type is expected to be 1 to 4 as in Type. Any other value matches no case, so the
		/// previous sprite stays but the number is still written. id is read only for ITEM.
		/// </summary>
		public void Init(int type, int id, int num)
		{
			m_type = type;
			switch( (Type)type )
			{

				case Type.GOLD:
					m_itemSpriteRenderer.sprite = ItemImageUtil.I.GetSpriteCookie();
				break;

				case Type.ITEM:
					m_itemSpriteRenderer.sprite = ItemImageUtil.I.GetSprite(id);
				break;

				case Type.EXP:
					m_itemSpriteRenderer.sprite = ItemImageUtil.I.GetSpriteExp();
				break;

				case Type.MONEY:
					m_itemSpriteRenderer.sprite = ItemImageUtil.I.GetSpriteMana();
				break;
			}

			m_num.text = num.ToString();
			StartCoroutine(setPositionX());
		}

		private IEnumerator setPositionX()
		{
			// Yields one frame at a time while the width is zero or less, so the position below
			// uses a measured width rather than zero.
			while(m_num.boundingRect.width <= 0f)
			{
				yield return 0;
			}
			// x is 60 minus the text width minus 15. For example, a width of 20 gives 60 - 20 - 15
			// = 25.
			TransformWrapper.SetLocalPositionX(m_kakeru.transform, 60f - m_num.boundingRect.width - 15f);
		}
	}
}
