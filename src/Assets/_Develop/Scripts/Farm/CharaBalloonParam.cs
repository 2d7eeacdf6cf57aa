/*
 * A single icon-and-number row. Init caches both children and shows "0". SetParam writes the
 * integer as text, and SetAlphaColor fades both parts while keeping their RGB.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class CharaBalloonParam : MonoBehaviour
	{
		private exSprite  m_Icon;
		private TextMesh  m_Param;
		
		public void Init()
		{
			m_Icon = transform.FindChild("Icon").GetComponent<exSprite>();
			m_Param = transform.FindChild("Param").GetComponent<TextMesh>();
			m_Param.text = "0";
		}
		
		public void SetParam(int param)
		{
			m_Param.text = param.ToString();
		}

		public void SetAlphaColor(float alpha)
		{
			m_Icon.color  = new Color(m_Icon.color.r ,m_Icon.color.g, m_Icon.color.b, alpha);
			m_Param.color = new Color(m_Param.color.r, m_Param.color.g, m_Param.color.b, alpha);
		}
	}
}
