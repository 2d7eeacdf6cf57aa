/*
 * Displays a number in three child TextMesh labels found by name in Init, which must run before
 * SetAlphaColor or SetRate; SetAlphaColor fades all three together and keeps their colours, and
 * SetRate writes only the number.
 */
using UnityEngine;
using Tallafen.Common;


namespace Tallafen.Farm
{
	public class CompRate : MonoBehaviour
	{
		private TextMesh m_Label;
		private TextMesh m_Suffix;
		private TextMesh m_Rate;

		public void Init()
		{
			m_Label = transform.FindChild("Label").GetComponent<TextMesh>();
			m_Suffix = transform.FindChild("Suffix").GetComponent<TextMesh>();
			m_Rate = transform.FindChild("Rate").GetComponent<TextMesh>();
		}

		public void SetAlphaColor(float alpha)
		{
			m_Label.color = new Color(
					m_Label.color.r,
					m_Label.color.g,
					m_Label.color.b,
					alpha
			);
			m_Suffix.color = new Color(
					m_Suffix.color.r,
					m_Suffix.color.g,
					m_Suffix.color.b,
					alpha
			);
			m_Rate.color = new Color(
					m_Rate.color.r,
					m_Rate.color.g,
					m_Rate.color.b,
					alpha
			);
		}

        public void SetRate(int rate)
        {
            m_Rate.text = rate.ToString();
        }
	}
}
