/*
 * Raises HP, attack and speed for the item's side while active. OnEnter picks the living units of
 * that side, adds a computed HP bonus and sets three status items on each. OnExit undoes both for
 * those same units.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class ItemEffectEvent_AllStatusUp : ItemEffectEvent
    {
        /// <summary>
        /// Units are chosen once at OnEnter; units that join later are not affected, since OnAdd is
        /// not overridden.
        /// </summary>
        private List<Unit> m_TargetUnits;
        private UnitStatus.Item m_StatusItemForHp;
        private UnitStatus.Item m_StatusItemForAtk;
        private UnitStatus.Item m_StatusItemForSpd;

        public ItemEffectEvent_AllStatusUp() { }

        public override void OnEnter()
        {
            m_StatusItemForHp  = new UnitStatus.Item(UnitStatus.ActionType.ITEM, UnitStatus.StatusType.Hp,     UnitStatus.EffectType.UP, m_ItemData.value, m_ItemData.id, CombineSkill.CombineSkillType.Other, CombineSkill.EffectType.NONE);
            m_StatusItemForAtk = new UnitStatus.Item(UnitStatus.ActionType.ITEM, UnitStatus.StatusType.Attack, UnitStatus.EffectType.UP, m_ItemData.value, m_ItemData.id, CombineSkill.CombineSkillType.Other, CombineSkill.EffectType.NONE);
            m_StatusItemForSpd = new UnitStatus.Item(UnitStatus.ActionType.ITEM, UnitStatus.StatusType.Speed,  UnitStatus.EffectType.UP, m_ItemData.value, m_ItemData.id, CombineSkill.CombineSkillType.Other, CombineSkill.EffectType.NONE);

            m_TargetUnits = battleController.units.Where(u => u.battleSide == m_ItemData.battleSide && u.hp > 0).ToList();
            foreach (Unit u in m_TargetUnits)
            {
                // The bonus halves for each combine material. With maxHpBase 1000,
                // combineMaterialNum 1 and value 1.5, the ratio is 0.5 and addHp is floor(1000 ×
                // 0.5 × 0.5) = 250, added to both maxHp and hp.
                float combineRatio = (float)Math.Pow(.5f, u.combineMaterialNum);
                int addHp = Mathf.FloorToInt(u.maxHpBase * combineRatio * (m_ItemData.value - 1));

                u.maxHp += addHp;
                u.hp    += addHp;

                u.SetStatus(m_StatusItemForHp);
                u.SetStatus(m_StatusItemForAtk);
                u.SetStatus(m_StatusItemForSpd);
            }
        }

        public override void OnExit()
        {
            foreach (Unit u in m_TargetUnits)
            {
                float combineRatio = (float)Math.Pow(.5f, u.combineMaterialNum);
                // addHp is recomputed rather than stored, so it equals the OnEnter amount only
                // while maxHpBase, combineMaterialNum and value are unchanged. Current HP is not
                // reduced, only clamped to the lowered maximum.
                int addHp = Mathf.FloorToInt(u.maxHpBase * combineRatio * (m_ItemData.value - 1));

                u.maxHp -= addHp;
                if (u.hp > u.maxHp) u.hp = u.maxHp;
                
                u.RemoveStatus(m_StatusItemForHp);
                u.RemoveStatus(m_StatusItemForAtk);
                u.RemoveStatus(m_StatusItemForSpd);
            }
        }
    }
}
