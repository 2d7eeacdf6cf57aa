/*
 * Shows visibleValue as up to three digit sprites indexed from m_Nums by digit value, clearing the
 * renderers of unused leading places, and plays BATTLE_START when initialised.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Battle
{

public class WholeEffectDefeatObject : WholeEffectObject
{
	#region Serialize

    [SerializeField] private SpriteRenderer m_Defeat_Digit_3_1;
    [SerializeField] private SpriteRenderer m_Defeat_Digit_3_2;
    [SerializeField] private SpriteRenderer m_Defeat_Digit_2;
    [SerializeField] private SpriteRenderer m_Defeat_Digit_1;
    [SerializeField] private List<Sprite> m_Nums;

	#endregion

	#region Method

	public override void OnInit(int visibleValue)
	{
        App.PlaySound("BATTLE_START");

        // Three-digit path: 125 splits into "1", "2" and "5" for the hundreds, tens and ones.
        if (visibleValue / 100 > 0)
        {
            string d3 = visibleValue.ToString().Substring(0, 1);
            string d2 = visibleValue.ToString().Substring(1, 1);
            string d1 = visibleValue.ToString().Substring(2, 1);
            int num_d3 = Convert.ToInt32(d3);
            int num_d2 = Convert.ToInt32(d2);
            int num_d1 = Convert.ToInt32(d1);
            // A hundreds digit of 1 goes to m_Defeat_Digit_3_1 and any other digit to
            // m_Defeat_Digit_3_2, with the unused renderer cleared; 125 uses 3_1 and 250 uses 3_2.
            if (num_d3 == 1)
            {
                m_Defeat_Digit_3_1.sprite = m_Nums[num_d3]; m_Defeat_Digit_3_2.sprite = null;
            }
            else
            {
                m_Defeat_Digit_3_1.sprite = null; m_Defeat_Digit_3_2.sprite = m_Nums[num_d3];
            }
            m_Defeat_Digit_2.sprite = m_Nums[num_d2];
            m_Defeat_Digit_1.sprite = m_Nums[num_d1];
        }
        else if (visibleValue / 10 > 0)
        {
            m_Defeat_Digit_3_1.sprite = null; m_Defeat_Digit_3_2.sprite = null;
            string d2 = visibleValue.ToString().Substring(0, 1);
            string d1 = visibleValue.ToString().Substring(1, 1);
            int num_d2 = Convert.ToInt32(d2);
            int num_d1 = Convert.ToInt32(d1);
            m_Defeat_Digit_2.sprite = m_Nums[num_d2];
            m_Defeat_Digit_1.sprite = m_Nums[num_d1];
        }
        else
        {
            // Single digits index m_Nums directly, so m_Nums needs a sprite at every index from 0
            // to 9 that can appear.
            m_Defeat_Digit_3_1.sprite = null; m_Defeat_Digit_3_2.sprite = null;
            m_Defeat_Digit_2.sprite = null;
            m_Defeat_Digit_1.sprite = m_Nums[visibleValue];
        }
	}

	#endregion
}

}
