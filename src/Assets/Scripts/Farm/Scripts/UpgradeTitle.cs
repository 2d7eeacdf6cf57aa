/*
 * Shows a unit's icon, name image and level, plus a max badge, inside the info panel. Init must
 * run first, since it looks up the sprites and remembers their atlases for the name lookups in
 * SetData.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class UpgradeTitle : MonoBehaviour
	{
		exSprite m_Icon;
		exAtlas m_IconAtlas;
		exSprite m_TitleName;
		exAtlas m_TitleNameAtlas;
		exSprite m_LevelPrefix;
		exSprite m_LevelMax;
		exSpriteFont m_Level;

		public void Init()
		{
			m_Icon = transform.FindChild("Icon").GetComponent<exSprite>();
			m_IconAtlas = m_Icon.atlas;
			m_TitleName = transform.FindChild("TitleName").GetComponent<exSprite>();
			m_TitleNameAtlas = m_TitleName.atlas;
			m_LevelPrefix = transform.FindChild("LevelPrefix").GetComponent<exSprite>();
			m_LevelMax = transform.FindChild("LevelMax").GetComponent<exSprite>();
			m_Level = transform.FindChild("Level").GetComponent<exSpriteFont>();
			// The title starts at level 1 with the max badge hidden until SetData says otherwise.
			m_LevelMax.gameObject.SetActive(false);
			m_Level.text = "1";
		}

		public void SetAlphaColor(float alpha)
		{
			m_Icon.color = new Color(m_Icon.color.r, m_Icon.color.g, m_Icon.color.b, alpha);
			m_TitleName.color = new Color(m_TitleName.color.r, m_TitleName.color.g, m_TitleName.color.b, alpha);
			m_LevelPrefix.color = new Color(m_LevelPrefix.color.r, m_LevelPrefix.color.g, m_LevelPrefix.color.b, alpha);
			// The badge is faded even while it is inactive, so it already matches the panel's
			// alpha when SetData turns it on.
			m_LevelMax.color = new Color(m_LevelMax.color.r, m_LevelMax.color.g, m_LevelMax.color.b, alpha);
			m_Level.topColor = new Color(m_Level.topColor.r, m_Level.topColor.g, m_Level.topColor.b, alpha);
			m_Level.botColor = new Color(m_Level.botColor.r, m_Level.botColor.g, m_Level.botColor.b, alpha);
		}

		public void SetData(UnitData data)
		{
			// The level number is always shown. At max level the badge appears in addition to it.
			m_Level.text = data.Level.ToString();
			if (data.IsMaxLevel)
			{
				m_LevelMax.gameObject.SetActive(true);
			}
			else
			{
				m_LevelMax.gameObject.SetActive(false);
			}
			// The icon and the name image are each looked up in their own sprite's atlas.
			m_Icon.SetSprite(m_IconAtlas, m_IconAtlas.GetIndexByName(data.IconTextureName));
			m_TitleName.SetSprite(m_TitleNameAtlas, m_TitleNameAtlas.GetIndexByName(data.TitleTextureName));
		}
	}
}
