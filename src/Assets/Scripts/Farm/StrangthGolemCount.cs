/*
 * Shows one unit type's owned count as a frame, an icon and a number. Init must run first: it
 * caches the three parts and sets the count to 0. After that, alpha changes apply to all three
 * parts together, and AlpaColor reports the frame's alpha.
 */
using UnityEngine;

namespace Tallafen.Farm {
	public class StrangthGolemCount : MonoBehaviour
	{
		private exSpriteBorder m_Frame;
		private exSprite m_Icon;
		private TextMesh m_Count;

		public void Init()
		{
			m_Frame = GetComponent<exSpriteBorder>();
			m_Icon = transform.FindChild("Icon").GetComponent<exSprite>();
			m_Count = transform.FindChild("Count").GetComponent<TextMesh>();
			SetCount(0);

		}

		public void SetCount(int count)
		{
			m_Count.text = count.ToString();
		}
		public void SetAlphaColor(float alpha)
		{
			m_Frame.color = new Color(m_Frame.color.r,m_Frame.color.g,m_Frame.color.b,alpha);
			m_Icon.color = new Color(m_Icon.color.r,m_Icon.color.g,m_Icon.color.b,alpha);
			m_Count.color = new Color(m_Count.color.r,m_Count.color.g,m_Count.color.b,alpha);

		}
		public float AlpaColor()
		{
			return m_Frame.color.a;
		}


	}
}
