/*
 * Fades the shop page title, a frame sprite and a label sprite, in or out. The title rises from,
 * or sinks to, 40 units below its rest point at the local origin. Init must run first, and it
 * leaves the title hidden.
 */
namespace Tallafen.Farm
{
    using UnityEngine;

    public class ShopTitle : MonoBehaviour
    {
        private exSprite m_Frame;
        private exSprite m_Label;

        public void Init(Camera camera)
        {
            m_Frame = GetComponent<exSprite>();
            m_Frame.renderCamera = camera;
            m_Label = transform.FindChild("Label").GetComponent<exSprite>();
            m_Label.renderCamera = camera;
            transform.localPosition = Vector3.zero;

            Hide(isAnim: false);
        }

        /// <summary>
        /// Stops any running tween first so a Show can cut into a Hide. The position is tmpPos * (1
        /// - value), so at value 0.5 the title sits 20 units below the origin with alpha 0.5.
        /// </summary>
        public void Show(bool isAnim)
        {
            iTween.Stop(gameObject);
            if (isAnim == true)
            {
                Vector3 tmpPos = Vector3.down * 40f;
                transform.localPosition = tmpPos;
                iTween.ValueTo(gameObject,
                    iTween.Hash(
                        "from", 0f,
                        "to", 1f,
                        "time", 0.25f,
                        "easetype", iTween.EaseType.easeOutQuad,
                        "onupdate", (System.Action<float>)((nowValue) =>
                        {
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1f - nowValue);
                        })
                    )
                );
            }
            else
            {
                transform.localPosition = Vector3.zero;
                SetAlphaColor(1f);
            }
        }

        /// <summary>
        /// The animated path starts at the origin and ends 40 units below it at alpha 0. Without
        /// animation the title snaps to the origin, fully transparent.
        /// </summary>
        public void Hide(bool isAnim)
        {
            iTween.Stop(gameObject);
            if (isAnim == true)
            {
                Vector3 tmpPos = Vector3.down * 40f;
                transform.localPosition = Vector3.zero;
                iTween.ValueTo(gameObject,
                    iTween.Hash(
                        "from", 1f,
                        "to", 0f,
                        "time", 0.25f,
                        "easetype", iTween.EaseType.easeOutQuad,
                        "onupdate", (System.Action<float>)((nowValue) =>
                        {
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1f - nowValue);
                        })
                    )
                );
            }
            else
            {
                transform.localPosition = Vector3.zero;
                SetAlphaColor(0f);
            }
        }

        /// <summary>
        /// Only alpha is replaced, and each sprite's RGB is kept.
        /// </summary>
        private void SetAlphaColor(float alpha)
        {
            m_Frame.color = new Color(m_Frame.color.r, m_Frame.color.g, m_Frame.color.b, alpha);
            m_Label.color = new Color(m_Label.color.r, m_Label.color.g, m_Label.color.b, alpha);
        }
    }
}
