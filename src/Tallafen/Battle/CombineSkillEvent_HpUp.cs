/*
 * Raises max HP of the skill side's living units (all of them, or only the type matching
 * ConditionGolem) while the event runs. OnEnter sets an Hp UP item and then rescales maxHp and hp
 * by the resulting Hp status multiplier, keeping the hp-to-max ratio. OnExit divides that
 * multiplier back out and removes the item. Only the list built in OnEnter is reverted.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tallafen.Battle
{
    public class CombineSkillEvent_HpUp : CombineSkillEvent
    {
        private List<Unit> m_TargetUnits;
        private UnitStatus.Item m_StatusItem;

        public override void OnEnter()
        {
            int id = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[0].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Hp, UnitStatus.EffectType.UP, m_Param, id, type, CombineSkill.EffectType.HP_UP);

            // The default branch compares the integer value of ConditionGolem with the integer
            // value of the unit type, so the two enums must share numbering.
            switch (m_TargetUnit.combineSkillData.ConditionGolem)
            {
                case CombineSkillData.ConditionGolemType.ALL:
                    m_TargetUnits = battleController.units
                        .Where(u => u.battleSide == m_TargetUnit.battleSide)
                        .Where(u => u.hp > 0)
                        .ToList();
                    break;
                default:
                    int golemType = (int)m_TargetUnit.combineSkillData.ConditionGolem;
                    m_TargetUnits = battleController.units
                        .Where(u => u.battleSide == m_TargetUnit.battleSide)
                        .Where(u => (int)u.type == golemType)
                        .Where(u => u.hp > 0)
                        .ToList();
                    break;
            }

            foreach (var target in m_TargetUnits)
            {
                // The Hp status value is read before and after SetStatus, and it is used below as
                // a multiplier on maxHp.
                float currentHp = target.GetUnitStatus().GetValue(UnitStatus.StatusType.Hp);
                float beforHp = currentHp;
                bool updateFlag = target.GetUnitStatus().DieUpdate;
                target.SetStatus(m_StatusItem);
                currentHp = target.GetUnitStatus().GetValue(UnitStatus.StatusType.Hp);
                // A non-positive multiplier is treated as 1, so maxHp is never scaled to zero or
                // below.
                if (currentHp <= 0)
                {
                    currentHp = 1f;
                }
                // HP is rescaled only if the multiplier grew or the DieUpdate flag was set.
                // Example: hp 50/100 with a multiplier of 1.2 gives maxHp 120 and hp 60.
                if (currentHp > beforHp || updateFlag)
                {
                    // 現在の現在HP／最大値
                    float currentRatio = (float)target.hp.value / (float)target.maxHp.value;
                    // 補正後の最大値
                    float curMaxHp = (int)target.maxHp * currentHp;
                    // 補正後の現在HPの数値で上下分
                    float curCurrentHp = curMaxHp * currentRatio;
                    target.maxHp = (int)curMaxHp;
                    target.hp = (int)curCurrentHp;
                }
            }
        }

        public override void OnExit()
        {
            foreach (var target in m_TargetUnits)
            {
                if (target == null)
                {
                    continue;
                }
                // This reverses OnEnter. The multiplier is read while the item is still applied,
                // and the hp-to-max ratio is kept. Example: 60/120 with 1.2 gives back 100 and 50.
                // Casting to int in both directions can leave values slightly different from those
                // before OnEnter.
                float currentRatio = (float)target.hp.value / (float)target.maxHp.value;
                float currentHp = target.GetUnitStatus().GetValue(UnitStatus.StatusType.Hp);
                float prevMaxHp = (int)target.maxHp / currentHp;
                float prevHp = prevMaxHp * currentRatio;
                target.maxHp = (int)prevMaxHp;
                target.hp = (int)prevHp;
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
