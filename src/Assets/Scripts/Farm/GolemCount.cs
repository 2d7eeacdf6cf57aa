/*
 * Shows a current/max count with an icon, frame and boost label, and moves the whole widget
 * between two fixed local positions depending on boost mode. Init looks up the children by path,
 * must run first, and leaves boost mode off. SetCount writes the texts and tints them by state
 * while keeping each text's alpha, and SetAlphaColor changes only alpha on every part, so the two
 * calls never undo each other whatever their order.
 */
using UnityEngine;
using Tallafen.Common;


namespace Tallafen.Farm
{
	public class GolemCount : MonoBehaviour
	{
		/// <summary>
		/// Local positions for boost mode off and on; SetBoostMode switches transform.localPosition
		/// between them.
		/// </summary>
		private readonly Vector3 m_Origin = new Vector3(0f, 350f, -1f);
		private readonly Vector3 m_BoostOrigin = new Vector3(-70f, 360f, -1f);
		private TextMesh m_Label;
		private TextMesh m_CurrentText;
		private TextMesh m_MaxText;
		private TextMesh m_Separator;
		private TextMesh m_BoostLabel;
		private exSprite m_Icon;
		private exSpriteBorder m_Frame;

		private int m_CurrentCount;
		private int m_MaxCount;
		private int m_BoostCount;

		private bool m_IsBoost;


		public void Init()
		{
			m_Label = transform.FindChild("Label").GetComponent<TextMesh>();
			m_CurrentText = transform.FindChild("Count/Current").GetComponent<TextMesh>();
			m_MaxText = transform.FindChild("Count/Max").GetComponent<TextMesh>();
			m_Separator = transform.FindChild("Count/Separator").GetComponent<TextMesh>();
			m_BoostLabel = transform.FindChild("BoostLabel").GetComponent<TextMesh>();
		
			m_Icon = transform.FindChild("Icon").GetComponent<exSprite>();
			m_Frame = transform.FindChild("Frame").GetComponent<exSpriteBorder>();

			// Needs m_BoostLabel already found, because SetBoostMode toggles its GameObject.
			SetBoostMode(false);
			m_BoostCount = 0;
		}

		public void SetBoostMode(bool isBoost)
		{
			m_IsBoost = isBoost;

			if (m_IsBoost)
			{
				m_BoostLabel.gameObject.SetActive(true);
				transform.localPosition = m_BoostOrigin;
			}
			else
			{
				m_BoostLabel.gameObject.SetActive(false);
				transform.localPosition = m_Origin;
			}
		}

		public void SetCount(int currentCount, int maxCount, int boostCount)
		{
			m_CurrentCount = currentCount;
			m_MaxCount = maxCount;
			m_BoostCount = boostCount;
			m_BoostLabel.text = Util.Translate("FARM_STORAGE_BOOST_LABEL") + m_BoostCount.ToString();

			m_CurrentText.text = m_CurrentCount.ToString();
			// The shown maximum includes the boost: current 12, max 10 and boost 5 read as 12 /
			// 15.
			m_MaxText.text = (m_MaxCount + m_BoostCount).ToString();
			// Boost mode is tested first, so in boost mode the max is red and current white even
			// when current exceeds max; otherwise current turns red only above the unboosted max,
			// e.g. 12 over 10, while 10 of 10 stays white.
			if (m_IsBoost)
			{
				m_CurrentText.color = new Color(
					1f,
					1f,
					1f,
					m_CurrentText.color.a
				);
				m_MaxText.color = new Color(
					1f,
					0f,
					0f,
					m_MaxText.color.a
				);
			}
			else if (m_CurrentCount > m_MaxCount)
			{
				m_CurrentText.color = new Color(
					1f,
					0f,
					0f,
					m_CurrentText.color.a
				);
				m_MaxText.color = new Color(
					1f,
					1f,
					1f,
					m_MaxText.color.a
				);
			}
			else
			{
				m_CurrentText.color = new Color(
					1f,
					1f,
					1f,
					m_CurrentText.color.a
				);
				m_MaxText.color = new Color(
					1f,
					1f,
					1f,
					m_MaxText.color.a
				);
			}
		}

		public void SetAlphaColor(float alpha)
		{
			m_Label.color = new Color(
				m_Label.color.r,
				m_Label.color.g,
				m_Label.color.b,
				alpha
			);
			m_CurrentText.color = new Color(
				m_CurrentText.color.r,
				m_CurrentText.color.g,
				m_CurrentText.color.b,
				alpha
			);
			m_MaxText.color = new Color(
				m_MaxText.color.r,
				m_MaxText.color.g,
				m_MaxText.color.b,
				alpha
			);
			m_Separator.color = new Color(
				m_Separator.color.r,
				m_Separator.color.g,
				m_Separator.color.b,
				alpha
			);
			m_BoostLabel.color = new Color(
				m_BoostLabel.color.r,
				m_BoostLabel.color.g,
				m_BoostLabel.color.b,
				alpha
			);
			m_Icon.color = new Color(
				m_Icon.color.r,
				m_Icon.color.g,
				m_Icon.color.b,
				alpha
			);
			m_Frame.color = new Color(
				m_Frame.color.r,
				m_Frame.color.g,
				m_Frame.color.b,
				alpha
			);
		}
	}
}
