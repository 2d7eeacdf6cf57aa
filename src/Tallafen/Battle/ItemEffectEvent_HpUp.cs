/*
 * Raises the maximum and current HP of the item side's living units on enter and lowers the
 * maximum again on exit. Each unit carries one HP status item for the duration.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class ItemEffectEvent_HpUp : ItemEffectEvent
    {
        private List<Unit> m_TargetUnits;
        private UnitStatus.Item m_StatusItem;
        
        public ItemEffectEvent_HpUp() { }

        public override void OnEnter()
        {
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.ITEM, UnitStatus.StatusType.Hp, UnitStatus.EffectType.UP, m_ItemData.value, m_ItemData.id, CombineSkill.CombineSkillType.Other, CombineSkill.EffectType.NONE);
            m_TargetUnits = battleController.units.Where(u => u.battleSide == m_ItemData.battleSide).Where(u => u.hp > 0).ToList();
            foreach (Unit u in m_TargetUnits)
            {
                // Example: maxHpBase 800, combineMaterialNum 2 and value 2 give a ratio of 0.25
                // and addHp floor(800 × 0.25 × 1) = 200.
                float combineRatio = (float)Math.Pow(.5f, u.combineMaterialNum);
                int addHp = Mathf.FloorToInt(u.maxHpBase * combineRatio * (m_ItemData.value - 1));

                u.maxHp += addHp;
                u.hp    += addHp;

                u.SetStatus(m_StatusItem);
            }
        }

        public override void OnExit()
        {
            foreach (Unit u in m_TargetUnits)
            {
                float combineRatio = (float)Math.Pow(.5f, u.combineMaterialNum);
                // Recomputed from the same inputs, so it matches the OnEnter amount only if those
                // are unchanged. HP above the new maximum is clamped down.
                int addHp = Mathf.FloorToInt(u.maxHpBase * combineRatio * (m_ItemData.value - 1));

                u.maxHp -= addHp;
                if (u.hp > u.maxHp) u.hp = u.maxHp;
                
                u.RemoveStatus(m_StatusItem);
            }
        }
    }
}
