/*
 * Shows the mana part of the upgrade cost as a number. Unlike the golem cost, its icon never
 * changes, and only the text and tint react to the amounts.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class UpgradeManaCost : MonoBehaviour
	{
		exSpriteBorder m_Frame;
		exSprite m_Icon;
		TextMesh m_Cost;

		public void Init()
		{
			m_Frame = transform.FindChild("Frame").GetComponent<exSpriteBorder>();
			m_Icon = m_Frame.transform.FindChild("Icon").GetComponent<exSprite>();
			m_Cost = m_Frame.transform.FindChild("Cost").GetComponent<TextMesh>();
		}

		public void SetAlphaColor(float alpha)
		{
			m_Frame.color = new Color(m_Frame.color.r, m_Frame.color.g, m_Frame.color.b, alpha);
			m_Icon.color = new Color(m_Icon.color.r, m_Icon.color.g, m_Icon.color.b, alpha);
			m_Cost.color = new Color(m_Cost.color.r, m_Cost.color.g, m_Cost.color.b, alpha);
		}

		public void SetCost(int cost, int currentCount)
		{
			m_Cost.text = cost.ToString();
			// Red means the held mana is below the cost, and white means it is enough. The current
			// alpha is kept so a fade still applies.
			if (cost > currentCount)
			{
				m_Cost.color = new Color(1f, 0f, 0f, m_Cost.color.a);
			}
			else
			{
				m_Cost.color = new Color(1f, 1f, 1f, m_Cost.color.a);
			}
		}

		public void SetMax()
		{
			m_Cost.text = "-";
			m_Cost.color = new Color(1f, 1f, 1f, m_Cost.color.a);
		}
	}
}
