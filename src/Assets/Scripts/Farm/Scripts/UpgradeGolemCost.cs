/*
 * Shows the golem part of the upgrade cost. The icon is swapped by name from the icon sprite's own
 * atlas, and the count turns red when the held number is short.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class UpgradeGolemCost : MonoBehaviour
	{
		exSpriteBorder m_Frame;
		exSprite m_Icon;
		TextMesh m_Cost;
		exAtlas m_Atlas;

		public void Init()
		{
			m_Frame = transform.FindChild("Frame").GetComponent<exSpriteBorder>();
			m_Icon = m_Frame.transform.FindChild("Icon").GetComponent<exSprite>();
			m_Cost = m_Frame.transform.FindChild("Cost").GetComponent<TextMesh>();
			m_Atlas = m_Icon.atlas;
		}

		public void SetIcon(string textureName)
		{
			m_Icon.SetSprite(m_Atlas, m_Atlas.GetIndexByName(textureName));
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
			// The count is red when the cost exceeds the held count and white otherwise. The alpha
			// is kept so a running fade is not undone.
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
			// At max level the cost shows a dash in white.
			m_Cost.text = "-";
			m_Cost.color = new Color(1f, 1f, 1f, m_Cost.color.a);
		}
	}
}
