/*
 * Drives a ring shader and a frame colour that show how far a crystal has been dominated. Each
 * setter writes a property on the ring's material, which Unity instantiates per renderer on first
 * access.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class DominateRing : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_Ring;
        [SerializeField]
        private SpriteRenderer m_Frame;
        private Material m_RingMaterial;

        public void SetRingValue(float value)
        {
            // Maps value 0..1 onto 0.5..0; for example, 0.4 gives 0.3.
            float v = 0.5f - (value * 0.5f);
            m_Ring.renderer.material.SetFloat("_DominationRatio", v);
        }

        public void SetRingValue(BattleSide crystalSide, float ownValue, float enemyValue)
        {
            // The crystal's side chooses which values feed the two ratios. Own values map down
            // from 0.5 and enemy values up from 0, so an input of 1 gives 0 and 0.5 respectively.
            if (BattleSideHelper.Contains(crystalSide, BattleSide.Own_And_Partner))
            {
                m_Ring.renderer.material.SetFloat("_OwnDominationRatio", 0.5f - (ownValue * 0.5f));
                m_Ring.renderer.material.SetFloat("_EnemyDominationRatio", 0.5f - (ownValue * 0.5f));
            }
            else if (BattleSideHelper.Contains(crystalSide, BattleSide.Enemy_And_Opponent))
            {
                m_Ring.renderer.material.SetFloat("_OwnDominationRatio", enemyValue * 0.5f);
                m_Ring.renderer.material.SetFloat("_EnemyDominationRatio", enemyValue * 0.5f);
            }
            else
            {
                // A crystal on neither side shows both values: the own ratio from ownValue and the
                // enemy ratio from enemyValue.
                m_Ring.renderer.material.SetFloat("_OwnDominationRatio", 0.5f - (ownValue * 0.5f));
                m_Ring.renderer.material.SetFloat("_EnemyDominationRatio", enemyValue * 0.5f);
            }
        }

        public void SetRingMainColor(Color color)
        {
            m_Ring.renderer.material.SetColor("_Color", color);
        }

        public void SetRingSubColor(Color color)
        {
            m_Ring.renderer.material.SetColor("_SubColor", color);
        }

        public void SetFrameColor(Color color)
        {
            m_Frame.color = color;
        }
    }
}
