/*
 * Slows opposite-side units while the event runs. OnEnter picks the opposing units (all of them,
 * or those whose type integer equals ConditionGolem) and sets a Speed DOWN item from parameter 0
 * on each. OnAdd applies the same filter to units that appear later and adds matches to the list.
 * OnExit removes the item from every listed unit. No hp or inField filter is applied, unlike the
 * HP events.
 */
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class CombineSkillEvent_SpdDown : CombineSkillEvent
    {
        private List<Unit> m_TargetUnits;
        private UnitStatus.Item m_StatusItem;

        public override void OnEnter()
        {
            int id = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[0].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Speed, UnitStatus.EffectType.DOWN, m_Param, id, type, CombineSkill.EffectType.SPEED_DOWN);

            switch (m_TargetUnit.combineSkillData.ConditionGolem)
            {
                case CombineSkillData.ConditionGolemType.ALL:
                    m_TargetUnits = battleController.units.Where(u => BattleSideHelper.Contains(u.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide))).ToList();
                    break;
                default:
                    int golemType = (int)m_TargetUnit.combineSkillData.ConditionGolem;
                    m_TargetUnits = battleController.units
                        .Where(u => BattleSideHelper.Contains(u.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide)))
                        .Where(u => (int)u.type == golemType)
                        .ToList();
                    break;
            }

            foreach (var target in m_TargetUnits)
            {
                target.SetStatus(m_StatusItem);
            }
        }

        // フィールドにユニットが登場した時点で呼ばれる関数
        public override void OnAdd(Unit unit)
        {
            // m_StatusItem is set only in OnEnter, so an OnAdd that arrives earlier does nothing
            // and does not touch m_TargetUnits, which would still be null.
            if (m_StatusItem != null)
            {
                bool isRequiredUnit = false;

                switch (m_TargetUnit.combineSkillData.ConditionGolem)
                {
                    case CombineSkillData.ConditionGolemType.ALL:
                        // With ALL only the side is checked, matching OnEnter.
                        isRequiredUnit = BattleSideHelper.Contains(unit.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide));
                        break;
                    default:
                        int golemType = (int)m_TargetUnit.combineSkillData.ConditionGolem;
                        isRequiredUnit = BattleSideHelper.Contains(unit.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide)) && (int)unit.type == golemType;
                        break;
                }

                if (isRequiredUnit)
                {
                    // Late arrivals are added to the list so that OnExit removes the item from
                    // them too.
                    m_TargetUnits.Add(unit);
                    unit.SetStatus(m_StatusItem);
                }
            }
        }

        public override void OnExit()
        {
            // Null entries are skipped. A MissingReferenceException from RemoveStatus is
            // swallowed, so the remaining units are still processed.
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
