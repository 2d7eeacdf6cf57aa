/*
 * Row of rarity stars plus a label. Init finds the children "Star1" to "Star5" and takes the atlas
 * from the first one. SetRarity then fills stars from the left with the filled or blank sprite,
 * and SetAlphaColor fades every star and the label.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    public class GolemRarity : MonoBehaviour
    {
        /// <summary>
        /// Fixes both the array size and how many "StarN" children Init expects.
        /// </summary>
        private readonly int    MAX_RARITY             = 5;
        private readonly string ACTIVE_TEXTURE_NAME    = "star";
        private readonly string DEACTIVE_TEXTURE_NAME  = "starBlank";

        private exSprite[]          m_StarList;
        private exAtlas             m_Atlas;
        private TextMesh      m_Label;

        public void Init(Camera camera)
        {
            m_StarList = new exSprite[MAX_RARITY];

            for (int i = 0; i < MAX_RARITY; i++)
            {
                m_StarList[i] = this.transform.FindChild("Star" + (i + 1).ToString()).GetComponent<exSprite>();
                m_StarList[i].renderCamera = camera;
            }

            // Every star is later set from this one atlas, so both sprite names must exist in it.
            m_Atlas = m_StarList[0].atlas;
            m_Label = this.transform.FindChild("Label").GetComponent<TextMesh>();
        }

        public void SetRarity(int rarity)
        {
            for (int i = 0; i < MAX_RARITY; i++)
            {
                // The first `rarity` stars are filled. For example, 3 gives filled, filled,
                // filled, blank, blank; 0 or a negative value gives all blank, and anything above
                // 5 gives all filled.
                if ( i < rarity)
                {
                    m_StarList[i].SetSprite(m_Atlas , m_Atlas.GetIndexByName(ACTIVE_TEXTURE_NAME) , false);
                }
                else
                {
                    m_StarList[i].SetSprite(m_Atlas , m_Atlas.GetIndexByName(DEACTIVE_TEXTURE_NAME) , false);
                }
            }
        }

        public void SetAlphaColor(float alpha)
        {
            for (int i = 0; i < MAX_RARITY; i++)
            {
                m_StarList[i].color = new Color(m_StarList[i].color.r , m_StarList[i].color.g , m_StarList[i].color.b , alpha);
            }

            m_Label.color = new Color(m_Label.color.r , m_Label.color.g , m_Label.color.b , alpha);
        }
    }
}
