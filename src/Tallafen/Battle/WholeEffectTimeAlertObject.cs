/*
 * Each frame, shows the battle timer's remaining seconds as minute, tens and ones sprites. For
 * example, 125 seconds gives minute 2 and "05", so the sprites show 2, 0 and 5. m_Nums is indexed
 * by these values, so it needs an entry for every minute count that can occur and for each digit
 * 0–9.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Tallafen.Battle
{
    public class WholeEffectTimeAlertObject : WholeEffectObject
    {
        [SerializeField]
        private SpriteRenderer m_TimeSprite_Minute;
        [SerializeField]
        private SpriteRenderer m_TimeSprite_Second1;
        [SerializeField]
        private SpriteRenderer m_TimeSprite_Second2;
        [SerializeField]
        private List<Sprite> m_Nums;

        void Update()
        {
            var time = this.battleController.uiMain.TimeBox.SecondInt;
            var minute = time / 60;
            var second = time % 60;
            // Zero-padding to two digits means seconds under 10 still give a tens digit of 0.
            string t2digit = string.Format("{0:D2}", second);

            string tensDigit = t2digit.Substring(0, 1);
            string onesDigit = t2digit.Substring(1, 1);
            m_TimeSprite_Minute.sprite = m_Nums[minute];
            m_TimeSprite_Second1.sprite = m_Nums[Convert.ToInt16(tensDigit)];
            m_TimeSprite_Second2.sprite = m_Nums[Convert.ToInt16(onesDigit)];
        }
    }
}
