/*
 * Heals nearby allies every turn. OnEnter reads one parameter, scaled by combineUnitNum, and
 * starts the range visual. Each OnTurn then restores the floored parameter as HP to each same-side
 * field unit in range, leaving out the skill unit itself and units still appearing.
 */
using System.Linq;
using UnityEngine;

namespace Tallafen.Battle
{
    public class CombineSkillEvent_HpRecovery : CombineSkillEvent
    {
        /// <summary>
        /// Distances are compared squared, so the reach is sqrt(7.5), about 2.74, and OnEnter
        /// scales the visual to twice that, about 5.48 across.
        /// </summary>
        const float RECOVERY_RANGE = 7.5f;

        public override void OnEnter()
        {
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[0].GetValue(m_TargetUnit.combineUnitNum);
            m_TargetUnit.recoveryRange.transform.localScale = Vector3.zero;
            m_TargetUnit.recoveryRange.scale = Mathf.Sqrt(RECOVERY_RANGE) * 2f * Vector2.one;
            m_TargetUnit.recoveryRange.gameObject.SetActive(true);
            m_TargetUnit.recoveryRange.animation.Play();
        }

        public override void OnTurn()
        {
            var targetUnits = battleController.units.Where(u =>
                u.inField &&
                (u.state != Unit.State.Appear) &&
                (u.battleSide == m_TargetUnit.battleSide) &&
                (u.id != m_TargetUnit.id) &&
                (u.hp <= u.maxHp) &&
                ((m_TargetUnit.pos - u.pos).sqrMagnitude <= RECOVERY_RANGE));
            if (targetUnits.Count() == 0)
            {
                return;
            }
            foreach (var target in targetUnits)
            {
                target.Recovery(Mathf.FloorToInt(m_Param));
            }
        }
    }
}
