/*
 * Wraps the upgrade button. SetEnable switches the GeneralButton style between Positive and
 * Disable, SetEnableCollider turns touch input on or off, and SetAlphaColor fades the border and
 * label.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class UpgradeButton : MonoBehaviour
	{
		Tallafen.Common.GeneralButton m_Button;
		exSpriteBorder m_Border;
		BoxCollider m_Collider;
		TextMesh m_Label;

		public void Init()
		{
			m_Button = GetComponent<Tallafen.Common.GeneralButton>();
			m_Collider = GetComponent<BoxCollider>();
			m_Border = GetComponent<exSpriteBorder>();
			m_Label = transform.FindChild("Label").GetComponent<TextMesh>();
			SetEnable(false);
		}

		/// <summary>
		/// Only the style changes here. Whether touches arrive depends on the collider alone.
		/// </summary>
		public void SetEnable(bool isEnable)
		{
			if (isEnable)
			{
				m_Button.buttonType = Tallafen.Common.GeneralButton.ButtonType.Positive;
			}
			else
			{
				m_Button.buttonType = Tallafen.Common.GeneralButton.ButtonType.Disable;
			}
		}

		public void SetEnableCollider(bool isEnable)
		{
			m_Collider.enabled = isEnable;
		}

		public void SetAlphaColor(float alpha)
		{
			m_Border.color = new Color(m_Border.color.r, m_Border.color.g, m_Border.color.b, alpha);
			m_Label.color = new Color(m_Label.color.r, m_Label.color.g, m_Label.color.b, alpha);
		}
	}
}
