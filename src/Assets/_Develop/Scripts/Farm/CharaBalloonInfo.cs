/*
 * Shows a unit type icon, a level label and two CharaBalloonParam rows for HP and attack. Init
 * caches the children by fixed names, resets the label to "Lv.1" and initializes both rows. It
 * must run before any setter. SetAlphaColor spreads one alpha value over the icon, the label and
 * both rows, keeping their RGB.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class CharaBalloonInfo : MonoBehaviour
	{
		private exSprite		m_UnitTypeIcon;
		private exAtlas			m_UnitTypeIconAtlas;
		private TextMesh        m_Level;
		private CharaBalloonParam	m_Hp;
		private CharaBalloonParam	m_Atk;

		public void Init()
		{
			m_UnitTypeIcon = transform.FindChild("UnitTypeIcon").GetComponent<exSprite>();
			// The atlas is captured once, so every unit type icon must live in the atlas the icon
			// sprite had at Init.
			m_UnitTypeIconAtlas = m_UnitTypeIcon.atlas;

			m_Level = transform.FindChild("Level").GetComponent<TextMesh>();
			m_Level.text = "Lv.1";

			m_Hp = transform.FindChild("Hp").GetComponent<CharaBalloonParam>();
			m_Hp.Init();

			m_Atk = transform.FindChild("Atk").GetComponent<CharaBalloonParam>();
			m_Atk.Init();
		}

		public void SetHp(int hpValue)
		{
			m_Hp.SetParam(hpValue);
		}

		public void SetAtk(int atkValue)
		{
			m_Atk.SetParam(atkValue);
		}

		public void SetLevel(int level)
		{
			m_Level.text = "Lv." + level;
		}

		public void SetUnitType(FooterChara.UnitType type)
		{
			// The sprite name is "Icon_" plus the enum member name. A member named Fire would look
			// up "Icon_Fire".
			m_UnitTypeIcon.SetSprite(m_UnitTypeIconAtlas, m_UnitTypeIconAtlas.GetIndexByName("Icon_" + type.ToString()), false);
		}

		public void SetAlphaColor(float alpha)
		{
			m_UnitTypeIcon.color    = new Color(m_UnitTypeIcon.color.r      , m_UnitTypeIcon.color.g      , m_UnitTypeIcon.color.b      , alpha);
			m_Level.color   = new Color(m_Level.color.r  , m_Level.color.g  , m_Level.color.b  , alpha);
			m_Hp.SetAlphaColor(alpha);
			m_Atk.SetAlphaColor(alpha);
		}

	}
}
