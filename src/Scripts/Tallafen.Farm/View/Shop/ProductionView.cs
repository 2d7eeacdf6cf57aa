/*
 * Wraps the farm's event dispatcher and rank-up effect. Init hides the effect, DispatchEvent runs
 * the dispatcher only while its object is active, and ShowRankUpEffect sets the levels before
 * showing the effect.
 */
using UnityEngine;

namespace Tallafen.Farm {
    public class ProductionView : MonoBehaviour {
        [SerializeField] private Tallafen.Common.EventDispatcher m_EventDispatcher;
        [SerializeField] private RankUp m_RankUp;

        private FarmController m_FarmController;

        public void Init(FarmController controller)
        {
            m_FarmController = controller;

            m_RankUp.Hide();
        }

        public bool DispatchEvent() {
            // activeSelf checks only the dispatcher's own flag, not whether its parents are
            // active.
            if(m_EventDispatcher.gameObject.activeSelf == false) return false;

            return m_EventDispatcher.DispatchEvent();
        }

        public void ShowRankUpEffect(int beforeLv, int afterLv) {
            m_RankUp.Init(beforeLv, afterLv);
            m_RankUp.Show();
        }

        public void HideRankUpEffect() {
            m_RankUp.Hide();
        }

        public bool IsActive() { return m_EventDispatcher.gameObject.activeSelf;}
    }
}
