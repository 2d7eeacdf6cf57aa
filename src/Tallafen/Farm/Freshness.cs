/*
 * Shows a row of heart sprites as a gauge. Init binds the six child sprites to the given camera,
 * keeps their shared atlas and starts them full. SetHeartCount then paints the first count hearts
 * and blanks the rest. The alpha and activity setters act on every heart or on the whole object.
 * Init must run before the other methods, since they use the heart array it fills.
 */
using Tallafen;
using UnityEngine;

namespace Tallafen.Farm 
{
    public class Freshness : MonoBehaviour
    {

        public static readonly int MAX_HEART_COUNT = 6;
        private readonly int BLUE_HEART_LIMIT = 2;

        private exSprite[] m_Heart;
        private exAtlas m_Atlas;

        public void Init(Camera camera)
        {
            m_Heart = new exSprite[MAX_HEART_COUNT];
            for (int i = 0; i < m_Heart.Length; i++)
            {
                // Child names run from "Heart1" to "Heart6". If a child is missing, FindChild
                // returns null and the GetComponent call throws.
                m_Heart[i] = transform.FindChild("Heart" + (i + 1)).GetComponent<exSprite>();
                m_Heart[i].renderCamera = camera;
            }
            m_Atlas = m_Heart[0].atlas;
            SetHeartCount(MAX_HEART_COUNT);
        }

        public void SetHeartCount(int count)
        {
            // The colour depends on the total. A count of 3 gives three pink hearts, and a count
            // of 2 gives two blue ones. A count of 0 or less blanks every heart, and counts above
            // six fill all six.
            string name = (count > BLUE_HEART_LIMIT) ? "HeartPink" : "HeartBlue";
            for (int i = 0; i < m_Heart.Length; i++)
            {
                if (i < count)
                {
                    m_Heart[i].SetSprite(m_Atlas, m_Atlas.GetIndexByName(name), false);
                }
                else
                {
                    m_Heart[i].SetSprite(m_Atlas, m_Atlas.GetIndexByName("HeartBlank"), false);
                }
            }
        }

        public void SetAlphaColor(float alpha)
        {
            for (int i = 0; i < m_Heart.Length; i++)
            {
                m_Heart[i].color = new Color(m_Heart[i].color.r, m_Heart[i].color.g, m_Heart[i].color.b, alpha);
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
    }
}
