/*
 * Grants an attack UP item to allied attackers based on how many of them are attacking the same
 * enemy. Each OnTurn first removes last turn's items. Then, for every opposite-side field unit and
 * every opposite-side crystal, it gathers the allied field units in the Attack state that target
 * it, either as targetObject or through currentBattleTargets. A group of 2, 3, 4 or 5 gets the
 * item built from parameter 0, 1, 2 or 3; other sizes get nothing. Per-size lists record who got
 * which item, so ResetTarget can undo it.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Battle
{
    public class CombineSkillEvent_MultipleAttack : CombineSkillEvent
    {
        /// <summary>
        /// The number matches the group size: m_TargetUnits2 holds units buffed as part of a group
        /// of two, and so on up to five.
        /// </summary>
        private List<Unit> m_TargetUnits2;
        private List<Unit> m_TargetUnits3;
        private List<Unit> m_TargetUnits4;
        private List<Unit> m_TargetUnits5;

        protected float m_Param2;
        protected float m_Param3;
        protected float m_Param4;
        protected float m_Param5;

        private UnitStatus.Item m_StatusItem2;
        private UnitStatus.Item m_StatusItem3;
        private UnitStatus.Item m_StatusItem4;
        private UnitStatus.Item m_StatusItem5;

        public override void OnEnter()
        {
            int id = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;
            m_Param2 = m_TargetUnit.combineSkillData.CombineNumParamaters[0].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem2 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Attack, UnitStatus.EffectType.UP, m_Param2, id, type, CombineSkill.EffectType.ATK_UP);

            m_Param3 = m_TargetUnit.combineSkillData.CombineNumParamaters[1].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem3 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Attack, UnitStatus.EffectType.UP, m_Param3, id, type, CombineSkill.EffectType.ATK_UP);

            m_Param4 = m_TargetUnit.combineSkillData.CombineNumParamaters[2].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem4 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Attack, UnitStatus.EffectType.UP, m_Param4, id, type, CombineSkill.EffectType.ATK_UP);

            m_Param5 = m_TargetUnit.combineSkillData.CombineNumParamaters[3].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem5 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Attack, UnitStatus.EffectType.UP, m_Param5, id, type, CombineSkill.EffectType.ATK_UP);

            m_TargetUnits2 = new List<Unit>();
            m_TargetUnits3 = new List<Unit>();
            m_TargetUnits4 = new List<Unit>();
            m_TargetUnits5 = new List<Unit>();
        }

        public override void OnTurn()
        {
            // リセット
            ResetTarget();

            // バフがかかる対象を決める
            // 相手陣地にいるユニット
            var unitsInStage = battleController.units.Where(u => u.inField).Where(u => BattleSideHelper.Contains(u.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide))).ToList();
            // 相手陣地にいるクリスタル
            var crystalInStage = battleController.crystals.Where(c => BattleSideHelper.Contains(c.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide))).ToList();

            // ユニット、クリスタルそれぞれに対して、攻撃中の味方ユニットを確認
            foreach (var stageUnit in unitsInStage)
            {
                // The query is lazy. SetStatus enumerates it again through both the foreach and
                // Count(), so it is re-evaluated against the current state each time.
                var targetUnits = battleController.units.Where(u => u.inField).Where(u => u.battleSide == m_TargetUnit.battleSide).Where(u => (u.targetObject == stageUnit) || (u.currentBattleTargets.Contains(stageUnit))).Where(u => u.unitModel.CurrentState() == UnitModel.State.Attack);
                // An attacker whose targets include two different enemies can fall into two groups
                // in the same turn. It then gets two items, and each is recorded for removal.
                SetStatus(targetUnits.Cast<BattleObject>());
            }
            foreach (var stageCrystal in crystalInStage)
            {
                var targetUnits = battleController.units.Where(u => u.inField).Where(u => u.battleSide == m_TargetUnit.battleSide).Where(u => (u.targetObject == stageCrystal) || (u.currentBattleTargets.Contains(stageCrystal))).Where(u => u.unitModel.CurrentState() == UnitModel.State.Attack);
                SetStatus(targetUnits.Cast<BattleObject>());
            }
        }

        private void SetStatus(IEnumerable<BattleObject> targetObject)
        {
            // Count() is taken for each unit. Example: three attackers on one crystal each get
            // m_StatusItem3 and go into m_TargetUnits3, while a lone attacker matches no case and
            // gets nothing.
            foreach (Unit unit in targetObject)
            {
                switch (targetObject.Count())
                {
                    case 2:
                        unit.SetStatus(m_StatusItem2);
                        m_TargetUnits2.Add(unit);
                        break;
                    case 3:
                        unit.SetStatus(m_StatusItem3);
                        m_TargetUnits3.Add(unit);
                        break;
                    case 4:
                        unit.SetStatus(m_StatusItem4);
                        m_TargetUnits4.Add(unit);
                        break;
                    case 5:
                        unit.SetStatus(m_StatusItem5);
                        m_TargetUnits5.Add(unit);
                        break;
                    default:
                        break;
                }
            }
        }

        public override void OnExit()
        {
            ResetTarget();
        }

        /// <summary>
        /// This must run before new items are set; otherwise last turn's items would stay on units
        /// that no longer qualify.
        /// </summary>
        private void ResetTarget()
        {
            m_TargetUnits2.ForEach(u => u.RemoveStatus(m_StatusItem2));
            m_TargetUnits3.ForEach(u => u.RemoveStatus(m_StatusItem3));
            m_TargetUnits4.ForEach(u => u.RemoveStatus(m_StatusItem4));
            m_TargetUnits5.ForEach(u => u.RemoveStatus(m_StatusItem5));

            m_TargetUnits2.Clear();
            m_TargetUnits3.Clear();
            m_TargetUnits4.Clear();
            m_TargetUnits5.Clear();
        }
    }
}
