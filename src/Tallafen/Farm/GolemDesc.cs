/*
 * Description box: a bordered frame with wrapping text inside it. Init must run before SetText or
 * SetAlphaColor. The alpha is applied to both parts while their RGB is kept.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class GolemDesc : MonoBehaviour
    {
        private exSpriteBorder            m_Frame;
        private AutoNewLineTextMesh m_Text;

        public void Init(float width, Camera camera)
        {
            m_Frame         = this.GetComponent<exSpriteBorder>();
            m_Frame.renderCamera = camera;

            m_Text          = this.transform.FindChild("Text").GetComponent<AutoNewLineTextMesh>();
            // The width is handed to the text component's Init; GalleryDetailView passes 400.
            m_Text.Init(width);
        }

        public void SetText(string str)
        {
            m_Text.SetText(str);
        }

        public void SetAlphaColor(float alpha)
        {
            m_Frame.color = new Color(m_Frame.color.r , m_Frame.color.g, m_Frame.color.b, alpha);
            m_Text.SetAlphaColor(alpha);
        }
        
    }
}
