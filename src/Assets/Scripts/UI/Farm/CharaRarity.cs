/*
 * Shows a rarity as up to four star sprites laid out from right to left. Init must run first to
 * spawn the stars. SetRarity turns on the first stars and sets how many of them Show and Hide
 * touch. Show fades and shrinks the stars in one after another, while Hide fades them out
 * together. Both stop any running tweens first, so each call can interrupt the other.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    public class CharaRarity : MonoBehaviour
    {
        private exSprite[] m_StarList;
        [SerializeField]
        private GameObject m_RarityStarPrefab;

        private Vector2 m_DefaultScale;
        private int m_Rarity;
        private readonly int MAX_RARITY = 4;
        private readonly float STAR_WIDTH = 44f;

        public void Init(Camera camera)
        {
            m_StarList = new exSprite[MAX_RARITY];
            for (var i = 0; i < MAX_RARITY; ++i)
            {
                GameObject starObj = (GameObject)Instantiate(m_RarityStarPrefab);
                starObj.transform.parent = transform;
                // Stars step leftward from the origin: star 0 sits at x 0, star 1 at -44 and star
                // 3 at -132.
                starObj.transform.localPosition = Vector3.left * (i * STAR_WIDTH);
                m_StarList[i] = starObj.GetComponent<exSprite>();
                m_StarList[i].renderCamera = camera;
            }

            // Until SetRarity is called, Show and Hide act on all four stars.
            m_Rarity = MAX_RARITY;
            // Every star comes from the same prefab, so the first star's scale serves as the
            // resting scale.
            m_DefaultScale = m_StarList[0].scale;
        }

        /// <summary>
        /// 星数を設定する
        /// </summary>
        public void SetRarity(int rarity)
        {
            // Values above 4 are clamped to 4, and zero or negative values hide every star.
            m_Rarity = Mathf.Min(rarity, MAX_RARITY);

            for (var i = 0; i < MAX_RARITY; ++i)
            {
                if (i < m_Rarity)
                {
                    m_StarList[i].gameObject.SetActive(true);
                } else
                {
                    m_StarList[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 星を徐々に表示する
        /// </summary>
        public void Show()
        {
            // Stops a running Hide fade, which tweens this object, so it cannot keep lowering
            // alpha during the fade-in.
            iTween.Stop(gameObject);

            for (var i = 0; i < m_Rarity; ++i)
            {
                // For a rarity of 4 the delays are 0, 0.2, 0.4 and 0.6 seconds.
                ShowStar(m_StarList[i], 0.2f * i);
            }
        }

        private void ShowStar(exSprite sprite, float delay)
        {
            iTween.Stop(sprite.gameObject);

            iTween.ValueTo(sprite.gameObject, iTween.Hash(
                              "from", 0f,
                              "to", 1.0f,
                              "time", 0.3f,
                              "delay", delay,
                              "easetype", iTween.EaseType.linear,
                              "onupdate", (System.Action<float>)((float nowValue) =>
            {
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, nowValue);
                // Scale goes from twice the resting scale at 0 down to the resting scale at 1,
                // while alpha goes from 0 to 1.
                sprite.scale = m_DefaultScale * (2.0f - nowValue);
            })));
        }

        /// <summary>
        /// 星を徐々に消す
        /// </summary>
        public void Hide()
        {
            for (var i = 0; i < m_Rarity; ++i)
            {
                iTween.Stop(m_StarList[i].gameObject);
            }
            iTween.Stop(gameObject);

            // The fade starts from star 0's current alpha, so hiding a half-shown row does not
            // jump to full opacity first.
            float beforeShowValue = m_StarList[0].color.a;
            iTween.ValueTo(gameObject, iTween.Hash(
                              "from", beforeShowValue,
                              "to", 0f,
                              "time", 0.2f,
                              "easetype", iTween.EaseType.easeOutCubic,
                              "onupdate", (System.Action<float>)((float nowValue) =>
            {

                SetAlphaColor(nowValue);
            })));
        }

        public void SetAlphaColor(float alpha)
        {
            // Only the first m_Rarity stars change; after SetRarity the stars beyond them are
            // inactive.
            for (var i = 0; i < m_Rarity; ++i)
            {
                m_StarList[i].color = new Color(m_StarList[i].color.r, m_StarList[i].color.g, m_StarList[i].color.b, alpha);
            }
        }
    }
}
