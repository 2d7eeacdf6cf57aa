/*
 * Shows a time span as hours:minutes:seconds text beside an icon. It also provides fade and
 * show/hide helpers for the board that owns it.
 */
namespace Tallafen.Farm
{
    using UnityEngine;

    public class RemainingTime : MonoBehaviour
    {
        private exSprite m_Icon;
        private TextMesh m_Time;

        public void Init(Camera camera)
        {
            m_Icon = transform.FindChild("Icon").GetComponent<exSprite>();
            m_Icon.renderCamera = camera;
            m_Time = m_Icon.transform.FindChild("Time").GetComponent<TextMesh>();
        }

        public void SetTime(System.TimeSpan time)
        {
            // Days are folded into hours, so spans over a day keep counting up: 1 day 2 hours
            // reads "26". Spans of 100 hours or more print three digits.
            int hour = time.Days * 24 + time.Hours;
            m_Time.text = hour.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
        }

        public void SetAlphaColor(float alpha)
        {
            m_Icon.color = new Color(m_Icon.color.r, m_Icon.color.g, m_Icon.color.b, alpha);
            m_Time.color = new Color(m_Time.color.r, m_Time.color.g, m_Time.color.b, alpha);
        }

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
}
