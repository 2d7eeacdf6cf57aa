/*
 * Lowers the attack of the opposing side by the item value, including opposing units added later
 * through OnAdd. When the item has a nonzero time, the effect asks the battle controller to remove
 * it once that time has run out at 0.2 per turn.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class ItemEffectEvent_AtkDown : ItemEffectEvent
    {
        private List<Unit> m_TargetUnits;
        /// <summary>
        /// Turn seen at the first OnTurn call; m_IsFirst tells whether it has been recorded yet.
        /// </summary>
        private int        m_StartTurn;
        private UnitStatus.Item m_StatusItem;
        private bool m_IsFirst = true;

        public ItemEffectEvent_AtkDown() { }
        
        public override void OnEnter()
        {
            m_StatusItem  = new UnitStatus.Item(UnitStatus.ActionType.ITEM, UnitStatus.StatusType.Attack, UnitStatus.EffectType.DOWN, m_ItemData.value, m_ItemData.id, CombineSkill.CombineSkillType.Other, CombineSkill.EffectType.NONE);
            // Dead opposing units are included, since only the side is checked.
            m_TargetUnits = battleController.units.Where(u => BattleSideHelper.Contains(u.battleSide, BattleObject.OtherSide(m_ItemData.battleSide))).ToList();
            foreach (Unit u in m_TargetUnits)
            {
                u.SetStatus(m_StatusItem);
            }
        }

        /// <summary>
        /// Opposing units added after OnEnter get the debuff too; before OnEnter m_StatusItem is
        /// null and nothing happens.
        /// </summary>
        public override void OnAdd(Unit unit)
        {
            if (m_StatusItem != null && BattleSideHelper.Contains(unit.battleSide, BattleObject.OtherSide(m_ItemData.battleSide)))
            {
                unit.SetStatus(m_StatusItem);
                m_TargetUnits.Add(unit);
            }
        }
        
        public override void OnTurn()
        {
            // A time of 0 means the effect never expires by turns.
            if (m_ItemData.time == 0) return;
            if(m_IsFirst)
            {
                m_StartTurn = battleController.turn;
                m_IsFirst   = false;
                return;
            }

            // With time 3, secs is 1 after 10 turns past the first OnTurn call and reaches about 0
            // after 15, when removal is requested.
            float secs = m_ItemData.time - 0.2f *(battleController.turn - m_StartTurn);

            if (secs <= 0)
            {
                battleController.RemoveItemEffect(m_ItemData);
            }
        }

        public override void OnExit()
        {
            foreach (Unit u in m_TargetUnits)
            {
                u.RemoveStatus(m_StatusItem);
            }
        }

    }
}
