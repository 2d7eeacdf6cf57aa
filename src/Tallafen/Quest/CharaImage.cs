/*
 * Drives a two-layer character portrait. Show fills the main sprite from the character thumbnail
 * lookup and turns on a badge chosen by type and rarity. ShowBlank and ShowQuestion put a fixed
 * placeholder sprite in its place and hide the badge.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
	public class CharaImage : MonoBehaviour
	{
		[Serializable]
		public class CharaImangeInfo
		{
			public int cIId;
			public int type;
			public int rarity;
		}
		
		[SerializeField] private SpriteRenderer m_Image;
		[SerializeField] private SpriteRenderer m_Icon;
		
		[SerializeField] private Sprite m_Blank;
		[SerializeField] private Sprite m_Question;
		
		public void Show(CharaImangeInfo info)
		{
		    m_Image.sprite = CharaManager.I.GetCharaThumbBigSpriteFromCharacters(info.cIId);
			
			var types = UnitType.GetInstance();
			m_Icon.sprite = types.GetSprite(info.type, info.rarity);
			
			// The badge is turned back on here because both placeholder methods hide it; without
			// this, a reused image would stay without its badge.
			m_Icon.gameObject.SetActive(true);
		}
		
		public void ShowBlank()
		{
			m_Image.sprite = m_Blank;
			m_Icon.gameObject.SetActive(false);
		}
		
		public void ShowQuestion()
		{
			m_Image.sprite = m_Question;
			m_Icon.gameObject.SetActive(false);
		}
	}
}
