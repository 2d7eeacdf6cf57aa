/*
 * Name tag showing a golem's name and number on a tag sprite drawn with the given camera. Init
 * must run before the setters. SetAlphaColor fades the sprite and both texts while keeping their
 * RGB.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    public class GolemTag : MonoBehaviour
    {
        
        private exSprite         m_TagImage;
        private TextMesh   m_GolemName;
        private TextMesh   m_GolemId;

        public void Init(Camera camera)
        {
            m_TagImage = this.GetComponent<exSprite>();
            m_TagImage.renderCamera = camera;
            m_GolemName = this.transform.FindChild("Name").GetComponent<TextMesh>();
            m_GolemId   = this.transform.FindChild("Id")  .GetComponent<TextMesh>();
        }

        public void SetName(string name)
        {
            m_GolemName.text = name;
        }

        public void SetId(int id)
        {
            // The "000" format pads to at least three digits: 7 gives "007", 1234 stays "1234",
            // and -5 gives "-005".
            m_GolemId.text = id.ToString("000");
        }

        public void SetAlphaColor(float alpha)
        {
            m_TagImage.color = new Color(m_TagImage.color.r, m_TagImage.color.g, m_TagImage.color.b, alpha);
            m_GolemName.color = new Color(m_GolemName.color.r,m_GolemName.color.g,m_GolemName.color.b,alpha);
            m_GolemId.color = new Color(m_GolemId.color.r,m_GolemId.color.g,m_GolemId.color.b,alpha);
        }
        
    }
}
