/*
 * Base component for battle-end checks. Subclasses override Execute to return Win, Lose or None,
 * and all share a battle controller that is found by object name and cached.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class JudgeActionBase : MonoBehaviour
    {
        private BattleController m_battleController;
        public BattleController battleController
        {
            get
            {
                if (m_battleController == null)
                    m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
                return m_battleController;
            }
        }
        public virtual JudgeResult Execute()
        {
            return JudgeResult.None;
        }
    }
}
