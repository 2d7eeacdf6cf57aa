/*
 * Golem picture made of a shadow sprite, a character sprite and a "Hatena" overlay sprite, all
 * drawn with the gallery view's camera. SetImage looks up the atlas through the FarmController and
 * picks the sprite by name. SetVisible switches between full colour and a black silhouette with
 * the overlay active. SetAlphaColor changes only alpha and SetVisible keeps the current alpha, so
 * the two can be called in either order.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    public class GolemImg : MonoBehaviour
    {
        private exSprite          m_Shadow;
        private exSprite          m_CharaImg;
        private exAtlas           m_Atlas;
        private exSprite          m_Hatena;

        private GalleryView       m_View;

        public void Init(GalleryView view)
        {
            m_View = view;
            
            m_Shadow = this.GetComponent<exSprite>();
            m_Shadow.renderCamera = m_View.Camera;
            
            m_CharaImg = this.transform.FindChild("CharaImg").GetComponent<exSprite>();
            m_CharaImg.renderCamera = m_View.Camera;
            
            m_Hatena = m_CharaImg.transform.FindChild("Hatena").GetComponent<exSprite>();
            m_Hatena.renderCamera = m_View.Camera;
        }

        public void SetImage(int atlasId, string textureName)
        {
            // The atlas is fetched on every call, so consecutive golems can come from different
            // atlases.
            m_Atlas = m_View.FarmController.GetAtlas(Ast.FarmGolemAtlas, atlasId);
            
            m_CharaImg.SetSprite(m_Atlas, m_Atlas.GetIndexByName(textureName), false);
            
            // Places the overlay at x 0 and y equal to half the sprite height, keeping z. A
            // 200-unit-tall sprite gives y 100. It is recomputed for each image because heights
            // differ.
            m_Hatena.transform.localPosition = new Vector3(0 , m_CharaImg.height * 0.5f , m_Hatena.transform.localPosition.z);
        }

        public void SetAlphaColor(float alpha)
        {
            m_Shadow.color  = new Color(m_Shadow.color.r  , m_Shadow.color.g  , m_Shadow.color.b  , alpha);
            m_CharaImg.color = new Color(m_CharaImg.color.r , m_CharaImg.color.g , m_CharaImg.color.b , alpha);
            m_Hatena.color  = new Color(m_Hatena.color.r  , m_Hatena.color.g  , m_Hatena.color.b  , alpha);
        }

        public void SetVisible(bool isVisible)
        {
            if (isVisible)
            {
                m_CharaImg.color = new Color(1 , 1 , 1 , m_CharaImg.color.a);
                m_Hatena.gameObject.SetActive(false);
            }
            else
            {
                // RGB is set to zero while alpha is kept, which draws the golem as a black
                // silhouette.
                m_CharaImg.color = new Color(0 , 0 , 0 , m_CharaImg.color.a);
                m_Hatena.gameObject.SetActive(true);
                
            }
        }
    }
}
