/*
 * Shows remaining lifetime as up to six clock icons, scaled so that the full row stands for 72
 * hours. SetLifeTime decides how many icons exist by activating or deactivating the child objects.
 * ResetLifeTime and SetTime only repaint the active icons and stop at the first inactive one, so
 * SetLifeTime must run first to set the visible prefix. Init must come before all of these,
 * because it fills the icon array and the atlas.
 */
using System;
using Tallafen;
using UnityEngine;

namespace Tallafen.Farm 
{
    public class Hourglass : MonoBehaviour
    {
        private readonly int MAX_COUNT = 6;
        private readonly float MAX_HOUR = 72f;

        private exSprite[] m_IconList;
        private exAtlas m_Atlas;

        public void Init(Camera camera)
        {
            m_IconList = new exSprite[MAX_COUNT];
            for (int i = 0; i < MAX_COUNT; i++)
            {
                // Child names are zero-padded, from "Icon01" to "Icon06".
                m_IconList[i] = transform.FindChild("Icon" + (i + 1).ToString("00")).GetComponent<exSprite>();
                m_IconList[i].renderCamera = camera;
            }
            m_Atlas = m_IconList[0].atlas;
        }

        public void SetLifeTime(int hours)
        {
            int iconCount = GetIconCount(hours);
            for (int i = 0; i < MAX_COUNT; i++)
            {
                if (iconCount > i)
                {
                    m_IconList[i].gameObject.SetActive(true);
                }
                else
                {
                    m_IconList[i].gameObject.SetActive(false);
                }
            }
        }

        public void ResetLifeTime()
        {
            for (int i = 0; i < MAX_COUNT; i++)
            {
                // SetLifeTime always activates a leading run of icons, so the first inactive icon
                // ends the visible row.
                if (!m_IconList[i].gameObject.activeSelf)
                {
                    break;
                }
                SetIconImage(m_IconList[i], true);
            }
        }

        public void SetTime(TimeSpan time)
        {
            // Minutes and seconds are dropped. A span of 1 day 5 h 59 min counts as 29 hours,
            // which gives ceil(29*6/72) = ceil(2.42) = 3 filled clocks. A negative span yields a
            // count of zero or less, which blanks every active icon.
            int hour = time.Days * 24 + time.Hours;
            int activeCount = GetIconCount(hour);
            for (int i = 0; i < MAX_COUNT; i++)
            {
                if (!m_IconList[i].gameObject.activeSelf)
                {
                    break;
                }
                if (activeCount > i)
                {
                    SetIconImage(m_IconList[i], true);
                }
                else
                {
                    SetIconImage(m_IconList[i], false);
                }
            }
            
        }

        public void SetAlphaColor(float alpha)
        {
            for (int i = 0; i < MAX_COUNT; i++)
            {
                m_IconList[i].color = new Color(m_IconList[i].color.r, m_IconList[i].color.g, m_IconList[i].color.b, alpha);
            }
        }

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }

        private void SetIconImage(exSprite icon, bool isActive)
        {
            string name = (isActive) ? "Clock" : "Clockblank";
            icon.SetSprite(m_Atlas, m_Atlas.GetIndexByName(name), false);
        }

        private int GetIconCount(int hours)
        {
            // Each icon covers 12 hours, rounded up. For example, 24 hours gives ceil(2.0) = 2
            // icons and 25 hours gives ceil(2.08) = 3. Values above 72 hours give more than six,
            // and the callers' loops cap that at six. The product hours*6 is an int multiplication
            // done before the float division.
            return Mathf.CeilToInt((hours * MAX_COUNT) / MAX_HOUR);
        }
    }
}
