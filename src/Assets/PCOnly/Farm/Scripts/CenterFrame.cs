/*
 * Slides a frame between a stored origin and a stored center position with a 0.35-second cubic
 * ease, and fades a child border sprite by changing only its alpha. Init must run first. It
 * records both positions, snaps the frame to the origin and finds the child named Fade, which
 * SetFadeAlphaCollor needs. Show, Hide and MoveTo all start from the current local position, so a
 * move started midway continues smoothly from where the frame is.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    /// <summary>
    /// CenterFrame.cs
    /// 真ん中のフレーム制御
    ///
    /// </summary>
    public class CenterFrame : MonoBehaviour
    {
        private Vector3 m_Origin;
        private Vector3 m_CenterPos;
        private exSpriteBorder m_Fade;

        public void Init(Vector3 origin, Vector3 center)
        {
            m_Origin = origin;
            m_CenterPos = center;
            this.transform.localPosition = m_Origin;
            m_Fade = this.transform.FindChild("Fade").GetComponent<exSpriteBorder>();
        }

        public void Show(System.Action callback)
        {
            StartAnim(this.transform.localPosition, m_CenterPos, callback);
        }

        public void Hide(System.Action callback)
        {
            StartAnim(this.transform.localPosition, m_Origin, callback);
        }

        public void MoveTo(float posY, System.Action callback)
        {
            // Keeps the origin's x and z and changes only the height.
            StartAnim(this.transform.localPosition, new Vector3(m_Origin.x, posY, m_Origin.z), callback);
        }

        public void ResetPos()
        {
            this.transform.localPosition = m_Origin;
        }

        public void SetFadeAlphaCollor(float alpha)
        {
            m_Fade.color = new Color(m_Fade.color.r, m_Fade.color.g, m_Fade.color.b, alpha);
        }

        private void StartAnim(Vector3 from, Vector3 to, System.Action callback)
        {
            // Stops any running tween on this object first, so two tweens never write the position
            // at the same time.
            iTween.Stop(this.gameObject);
            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", from,
                "to", to,
                "time", 0.35F,
                "easetype", iTween.EaseType.easeInOutCubic,
                "onupdate", (System.Action<Vector3>)(nowPos =>
                {
                    transform.localPosition = nowPos;
                }),
                "oncomplete", (System.Action)(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                })
            ));
        }
    }
}
