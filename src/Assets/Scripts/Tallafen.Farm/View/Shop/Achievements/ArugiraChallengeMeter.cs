/*
 * Draws a progress bar with a "current/max" caption, and the bar's width grows linearly between 20
 * and 196 units. Init must run first to cache the frame, bar and caption and bind them to the
 * camera.
 */
using UnityEngine;

namespace Tallafen.Farm {
    public class ArugiraChallengeMeter : MonoBehaviour {
        private exSpriteBorder m_Frame;
        private exSpriteBorder m_Meter;
        private exSpriteFont m_Text;

        readonly int MIN_WIDTH = 20;
        readonly int MAX_WIDTH = 196;

        public void Init(Camera camera) {
            m_Frame = GetComponent<exSpriteBorder>();
            m_Frame.renderCamera = camera;

            m_Meter = transform.FindChild("Meter").GetComponent<exSpriteBorder>();
            m_Meter.renderCamera = camera;

            m_Text = m_Meter.transform.FindChild("Text").GetComponent<exSpriteFont>();
            m_Text.renderCamera = camera;
            m_Text.text = string.Empty;
        }

        public void SetActive(bool isActive) { gameObject.SetActive(isActive); }

        public void SetValue(int current, int max) {
            // Clamping keeps the caption and the bar from going past full: 12 of 10 shows "10/10"
            // at width 196.
            if(current > max) current = max;

            m_Text.text = current + "/" + max; 
            if(current == 0) {
                m_Meter.enabled = false;
            }else{
                m_Meter.enabled = true;
                // Uses integer math: 5 of 10 gives (176 * 5) / 10 + 20 = 108. A current of 0 hides
                // the bar instead of drawing the 20-unit minimum.
                m_Meter.width = (((MAX_WIDTH - MIN_WIDTH) * current) / max) + MIN_WIDTH; 
            }
        }

        public void SetAlphaColor(float alpha) {
            m_Frame.color = new Color(m_Frame.color.r, m_Frame.color.g, m_Frame.color.b, alpha);
            m_Meter.color = new Color(m_Meter.color.r, m_Meter.color.g, m_Meter.color.b, alpha);
            // The caption's top and bottom colours both take the alpha.
            m_Text.botColor = new Color(m_Text.botColor.r, m_Text.botColor.g, m_Text.botColor.b, alpha);
            m_Text.topColor = new Color(m_Text.topColor.r, m_Text.topColor.g, m_Text.topColor.b, alpha);
        }
    }
}
