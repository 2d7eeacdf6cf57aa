/*
 * Draws the Google Play panel of the challenge view: a frame, a label, a button and a count of
 * completed items shown as current/max. Init must run first: it looks up the child sprites, hides
 * the Game Center label and records the resting position, and it leaves the panel hidden. Show and
 * Hide fade every part together through SetAlphaColor. When animated, they also slide the panel 40
 * units between its resting position and a point below it.
 */
using System;
using UnityEngine;

namespace Tallafen.Farm {
    public class GooglePlayFrame : MonoBehaviour
    {
        public void Init()
        {
            m_Label = transform.FindChild("Label_GooglePlay").GetComponent<exSprite>();
            transform.FindChild("Label_GooglePlay").gameObject.SetActive(true);

            transform.FindChild("Label_GameCenter").gameObject.SetActive(false);

            m_Frame = GetComponent<exSpriteBorder>();

            m_Button = transform.FindChild("Button").GetComponent<exSpriteBorder>();
            m_ButtonLabel = m_Button.transform.FindChild("Label").GetComponent<exSprite>();

            m_CountFrame = transform.FindChild("CountFrame").GetComponent<exSpriteBorder>();
            m_CountLabel = m_CountFrame.transform.FindChild("Label").GetComponent<exSprite>();
            m_CountText = m_CountFrame.transform.FindChild("Count").GetComponent<TextMesh>();

            // Resting position, used by Show and Hide as the end or the start of the animation.
            m_Origin = transform.localPosition;

            // m_MaxCount stays 0 until SetMaxCount is called, so until then the count reads, for
            // example, 3/0.
            m_MaxCount = 0;
            SetCount(0);
            Hide(false);
        }

        /// <summary>
        /// 表示.
        /// </summary>
        public void Show(bool isAnim)
        {
            // Animated: starts 40 units below the origin at alpha 0 and moves up to the origin
            // while fading in over 0.3 s. Not animated: only alpha is set to 1, and the position
            // stays where it is.
            gameObject.SetActive(true);
            if (isAnim) {
                Vector3 tmpPos = m_Origin + Vector3.down * 40;

                transform.localPosition = tmpPos;

	            iTween.ValueTo(base.gameObject, iTween.Hash(
	                "from", 0.0f,
	                "to", 1.0f,
	                "time", 0.3f,
	                "easetype", iTween.EaseType.easeOutQuad,
	                "onupdate", (System.Action<float>) ((nowValue) => {
	                    SetAlphaColor(nowValue);

	                    transform.localPosition = tmpPos * (1 - nowValue) + m_Origin * nowValue;
	                })
	            ));
	        } else {
	            SetAlphaColor(1);
	        }
        }

        /// <summary>
        /// 非表示.
        /// </summary>
        public void Hide(bool isAnim)
        {
            // Animated: starts at the origin and moves 40 units down while fading out over 0.25 s,
            // as nowValue runs from 1 to 0. The object is deactivated when the tween completes.
            if (isAnim)
            {
				Vector3 tmpPos = m_Origin + Vector3.down * 40;

				transform.localPosition = m_Origin;

	            iTween.ValueTo(base.gameObject, iTween.Hash(
	                "from", 1.0f,
	                "to", 0.0f,
	                "time", 0.25f,
	                "easetype", iTween.EaseType.easeOutQuad,
	                "onupdate", (System.Action<float>) ((nowValue) => {
	                    SetAlphaColor(nowValue);

						transform.localPosition = tmpPos * (1 - nowValue) + m_Origin * nowValue;

	                }),
	                "oncomplete", (System.Action)(() => {
	                	gameObject.SetActive(false);
	                })
	            ));
	        } else {
	            SetAlphaColor(0);
	            gameObject.SetActive(false);
	        }
        }

        public void SetMaxCount(int maxCount)
        {
            m_MaxCount = maxCount;
        }

        public void SetCount(int current)
        {
            // Example: SetMaxCount(20) followed by SetCount(3) shows 3/20.
            m_CountText.text = current.ToString() + "/" + m_MaxCount;
        }

        /// <summary>
        /// Keeps each part's RGB and replaces only alpha, so all seven parts fade together.
        /// </summary>
        private void SetAlphaColor(float alpha)
        {
            m_Frame.color = new Color(m_Frame.color.r, m_Frame.color.g, m_Frame.color.b, alpha);
            m_Label.color = new Color(m_Label.color.r, m_Label.color.g, m_Label.color.b, alpha);
            m_Button.color = new Color(m_Button.color.r, m_Button.color.g, m_Button.color.b, alpha);
            m_ButtonLabel.color = new Color(m_ButtonLabel.color.r, m_ButtonLabel.color.g, m_ButtonLabel.color.b, alpha);
            m_CountFrame.color = new Color(m_CountFrame.color.r, m_CountFrame.color.g, m_CountFrame.color.b, alpha);
            m_CountLabel.color = new Color(m_CountLabel.color.r, m_CountLabel.color.g, m_CountLabel.color.b, alpha);
            m_CountText.color = new Color(m_CountText.color.r, m_CountText.color.g, m_CountText.color.b, alpha);
        }
        
        private exSpriteBorder m_Frame;
        private exSprite m_Label;
        
        private exSpriteBorder m_Button;
        private exSprite m_ButtonLabel;

        private exSpriteBorder m_CountFrame;
        private exSprite m_CountLabel;
        private TextMesh m_CountText;

        private Vector3 m_Origin;

        private int m_MaxCount;
    }

}
