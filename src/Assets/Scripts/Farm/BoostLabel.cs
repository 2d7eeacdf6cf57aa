/*
 * Pulses a TextMesh's alpha while animation is enabled: Init caches the TextMesh and starts with
 * the pulse off, SetEnableAnim turns it on or off, and Update drives SetAlphaColor each frame,
 * which rewrites only the alpha channel.
 */
using UnityEngine;


namespace Tallafen.Farm
{
    public class BoostLabel : MonoBehaviour
    {
        private TextMesh m_Label;
        private float m_Timer;
        private bool m_EnableAnim;

        public void Init()
        {
            m_Label = GetComponent<TextMesh>();
            m_EnableAnim = false;
        }

        public void SetEnableAnim(bool enableAnim)
        {
            m_EnableAnim = enableAnim;
        }

        void Update()
        {
            if (!m_EnableAnim)
            {
                return;
            }

            // The phase advances 1.5 radians per second and wraps at pi, where |sin| is back to
            // zero, so one pulse lasts about 2.1 seconds and alpha swings between 0.1 and 1.
            m_Timer += Time.deltaTime * 1.5f;
            if (m_Timer > Mathf.PI)
            {
                m_Timer = 0.0f;
            }
            SetAlphaColor(Mathf.Lerp(0.1f, 1f, Mathf.Abs(Mathf.Sin(m_Timer))));
        }

        public void SetAlphaColor(float alpha)
        {
            m_Label.color = new Color(
                    m_Label.color.r,
                    m_Label.color.g,
                    m_Label.color.b,
                    alpha
            );
        }

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
}
