/*
 * Rebuilds two buff lists each turn from where the skill side's field units stand relative to
 * crystals. Units inside their own side's crystal range get an attack UP item from parameter 0,
 * and units inside an opposite-side crystal's range get an attack DOWN item from parameter 1. Each
 * turn first removes the previous items and clears the lists, then refills them. OnExit removes
 * whatever is still applied. OnEnter must run first, because it creates the lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle
{
    public class CombineSkillEvent_ImpregnableDefense : CombineSkillEvent
    {
        private List<Unit> m_TargetUnitsInOwn;
        private List<Unit> m_TargetUnitsInEnemy;

        protected float m_OwnParam;
        protected float m_OtherParam;

        private UnitStatus.Item m_StatusItem1;
        private UnitStatus.Item m_StatusItem2;

        public override void OnEnter()
        {
            int id = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;
            m_OwnParam = m_TargetUnit.combineSkillData.CombineNumParamaters[0].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem1 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Attack, UnitStatus.EffectType.UP, m_OwnParam, id, type, CombineSkill.EffectType.ATK_UP);
            m_OtherParam = m_TargetUnit.combineSkillData.CombineNumParamaters[1].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem2 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Attack, UnitStatus.EffectType.DOWN, m_OtherParam, id, type, CombineSkill.EffectType.ATK_DOWN);
            m_TargetUnitsInOwn = new List<Unit>();
            m_TargetUnitsInEnemy = new List<Unit>();
        }

        public override void OnTurn()
        {
            // 自分側
            OnTurnForOwn();
            // 相手側
            OnTurnForEnemy();
        }

        public override void OnExit()
        {
            m_TargetUnitsInOwn.ForEach(u => u.RemoveStatus(m_StatusItem1));
            m_TargetUnitsInEnemy.ForEach(u => u.RemoveStatus(m_StatusItem2));
            m_TargetUnitsInOwn.Clear();
            m_TargetUnitsInEnemy.Clear();
        }

        private void OnTurnForOwn()
        {
            m_TargetUnitsInOwn.ForEach(u => u.RemoveStatus(m_StatusItem1));
            m_TargetUnitsInOwn.Clear();
            // Own-side crystals are matched by equality of side, while the opposite side is
            // matched through BattleSideHelper.Contains.
            var crystals = battleController.crystals.Where(c => c.battleSide == m_TargetUnit.battleSide);
            if (crystals.Count() == 0)
            {
                return;
            }
            foreach (var crystal in crystals)
            {
                // A unit inside the range of several crystals is listed once per crystal.
                // SetStatus and RemoveStatus are called once per entry, so they stay paired. The
                // strict < means a unit exactly on the range edge is outside.
                var targetUnits = battleController.units
                    .Where(u => u.inField)
                    .Where(u => (u.battleSide == crystal.battleSide))
                    .Where(u => (u.pos - crystal.pos).sqrMagnitude < crystal.sqrRecoveryRange).ToList();
                if (targetUnits.Count() > 0)
                {
                    m_TargetUnitsInOwn.AddRange(targetUnits);
                }
            }
            m_TargetUnitsInOwn.ForEach(u => u.SetStatus(m_StatusItem1));
        }

        private void OnTurnForEnemy()
        {
            m_TargetUnitsInEnemy.ForEach(u => u.RemoveStatus(m_StatusItem2));
            m_TargetUnitsInEnemy.Clear();
            // Crystals must belong to the opposite side. The units checked are still the skill
            // unit's own side, so this catches allies standing near enemy crystals.
            var crystals = battleController.crystals.Where(c => BattleSideHelper.Contains(c.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide)));
            if (crystals.Count() == 0)
            {
                return;
            }
            foreach (var crystal in crystals)
            {
                var targetUnits = battleController.units
                    .Where(u => u.inField)
                    .Where(u => (u.battleSide == m_TargetUnit.battleSide))
                    .Where(u => (u.pos - crystal.pos).sqrMagnitude < crystal.sqrRecoveryRange).ToList();
                if (targetUnits.Count() > 0)
                {
                    m_TargetUnitsInEnemy.AddRange(targetUnits);
                }
            }
            m_TargetUnitsInEnemy.ForEach(u => u.SetStatus(m_StatusItem2));
        }
    }
}
