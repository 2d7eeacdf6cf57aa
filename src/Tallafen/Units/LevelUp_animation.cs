using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Units
{
	public class LevelUp_animation : MonoBehaviour
	{
		[SerializeField] private List<SpriteRenderer>	m_HpSprite;
		[SerializeField] private List<SpriteRenderer>	m_AtkSprite;
		[SerializeField] private List<Sprite>	m_NumberSprite;

		/// <summary>
		/// Init with the specified parentObject, hpValue and atkValue.
		/// </summary>
		/// <param name="parentObject">Parent object.</param>
		/// <param name="hpValue">Hp value.</param>
		/// <param name="atkValue">Atk value.</param>
		public void Init(Transform parentObject ,int hpValue ,int atkValue)
		{
			// set parent object and position
			transform.parent = parentObject;
			transform.localPosition = Vector3.zero;

			int startLine = -1;
			// set hp value to sprite
			for(int i = m_HpSprite.Count ; i > 0 ; i --)
			{
				// Place value of slot i-1; with three slots and hpValue 205 the slots read 2, 0,
				// 5.
				int digit =(int)(Mathf.Pow(10f , i-1));
				// Once the first nonzero digit is shown, every lower slot is shown too, so inner
				// zeros stay visible while leading zeros are hidden.
				if( hpValue >= digit || startLine > i)
				{
					if(startLine < 0){
						startLine = i;
					}
					m_HpSprite[i-1].gameObject.SetActive(true);
					int value = hpValue / digit;
					// A digit can only be 0 to 9, so m_NumberSprite needs ten entries in digit
					// order; a value with more digits than slots gives an index past 9.
					m_HpSprite[i-1].sprite = m_NumberSprite[value];
					hpValue -= digit * value;
				}
				else
				{
					m_HpSprite[i-1].gameObject.SetActive(false);
				}
			}

			// reset startLine
			startLine = -1;
			// set atk value to sprite
			for(int i = m_AtkSprite.Count ; i > 0 ; i --)
			{
				int digit =(int)(Mathf.Pow(10f , i-1));
				// Same digit rule as the hp loop above, applied to the attack slots.
				if( atkValue >= digit || startLine > i)
				{
					if(startLine < 0){
						startLine = i;
					}
					m_AtkSprite[i-1].gameObject.SetActive(true);
					int value = atkValue / digit;
					m_AtkSprite[i-1].sprite = m_NumberSprite[value];
					atkValue -= digit * value;
				}
				else
				{
					m_AtkSprite[i-1].gameObject.SetActive(false);
				}
			}
		}
	}
}
