/*
 * Label and value pair drawn on a frame. Init must run first. SetParam replaces only the value
 * text and leaves the label alone, and SetAlphaColor fades all three parts while keeping their
 * RGB.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    public class GolemParam : MonoBehaviour
    {

        private TextMesh         m_Label;
        private TextMesh         m_Count;
        private exSpriteBorder    m_Frame;

        public void Init()
        {
            m_Label = this.transform.FindChild("Label").GetComponent<TextMesh>();
            m_Count = this.transform.FindChild("Count").GetComponent<TextMesh>();
            m_Frame = this.transform.FindChild("Frame").GetComponent<exSpriteBorder>();
        }

        public void SetParam(string param)
        {
            // The caller formats the value; GalleryDetailView passes the obtained count as a
            // string.
            m_Count.text = param;
        }

        public void SetAlphaColor(float alpha)
        {
            m_Label.color = new Color(m_Label.color.r , m_Label.color.g , m_Label.color.b , alpha);
            m_Count.color = new Color(m_Count.color.r , m_Count.color.g , m_Count.color.b , alpha);
            m_Frame.color = new Color(m_Frame.color.r , m_Frame.color.g , m_Frame.color.b , alpha);
        }
        
    }
}
