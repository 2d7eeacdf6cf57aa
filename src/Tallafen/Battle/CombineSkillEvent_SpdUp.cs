/*
 * Speeds up the skill unit's own side while the event runs. OnEnter builds a Speed UP item from
 * parameter 0 and sets it on every same-side unit, or only those whose type integer equals
 * ConditionGolem. OnExit removes it from that same list. No OnAdd is overridden, so units
 * appearing later are not buffed.
 */
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class CombineSkillEvent_SpdUp : CombineSkillEvent
    {
        // 対象ユニット
        private List<Unit> m_TargetUnits;
        // バフ
        private UnitStatus.Item m_StatusItem;

        public override void OnEnter()
        {
            int id = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[0].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Speed, UnitStatus.EffectType.UP, m_Param, id, type, CombineSkill.EffectType.SPEED_UP);

            switch (m_TargetUnit.combineSkillData.ConditionGolem)
            {
                case CombineSkillData.ConditionGolemType.ALL:
                    // Only the side is compared, so the skill unit itself is included, and there
                    // is no hp or inField filter.
                    m_TargetUnits = battleController.units.Where(u => u.battleSide == m_TargetUnit.battleSide).ToList();
                    break;
                default:
                    int golemType = (int)m_TargetUnit.combineSkillData.ConditionGolem;
                    m_TargetUnits = battleController.units
                        .Where(u => u.battleSide == m_TargetUnit.battleSide)
                        .Where(u => (int)u.type == golemType)
                        .ToList();
                    break;
            }

            foreach (var target in m_TargetUnits)
            {
                target.SetStatus(m_StatusItem);
            }
        }

        public override void OnExit()
        {
            // This relies on OnEnter having run; otherwise m_TargetUnits is null and the foreach
            // throws. Swallowing MissingReferenceException lets the loop continue past units that
            // fail.
            foreach (var target in m_TargetUnits)
            {
                if (target == null)
                {
                    continue;
                }
                try
                {
                    target.RemoveStatus(m_StatusItem);
                }
                catch (UnityEngine.MissingReferenceException)
                {
                    // Exit時に、戦闘から戻ると存在しているが、戦闘終了後に呼ばれたEventは、存在していないので、
                    // エラーが帰ってきて止まる。
                }
            }
        }
    }
}
