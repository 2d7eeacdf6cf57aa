/*
 * Stores the character particle that SingleGacha chooses for the result's rarity and activates it
 * when FireCharaParticle is called; if no particle has been set, firing does nothing.
 */
using UnityEngine;

namespace Tallafen.Gacha {
    public class SingleGachaCameraAnimation : MonoBehaviour {

        private GameObject m_CharaParticle; //!< キャラパーティクル

        /// <summary>
        /// キャラパーティクルを設定
        /// </summary>
        /// <param name="particle">キャラパーティクル.</param>
        public void SetCharaParticle(GameObject particle)
        {
            m_CharaParticle = particle;
        }

        /// <summary>
        /// キャラパーティクルを発火
        /// </summary>
        public void FireCharaParticle()
        {
            if (m_CharaParticle != null)
            {
                m_CharaParticle.SetActive(true);
            }
        }
    }
}
