/*
 * Raises speed for all units on the item's side, dead ones included. For items with a nonzero
 * time, it asks the controller to remove the effect once time minus 0.2 per elapsed turn reaches
 * zero.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class ItemEffectEvent_SpdUp : ItemEffectEvent
    {
        private List<Unit> m_TargetUnits;
        private int        m_StartTurn;
        private UnitStatus.Item m_StatusItem;
        private bool m_IsFirst = true;

        public ItemEffectEvent_SpdUp() { }
        
        public override void OnEnter()
        {
            m_StatusItem  = new UnitStatus.Item(UnitStatus.ActionType.ITEM, UnitStatus.StatusType.Speed, UnitStatus.EffectType.UP, m_ItemData.value, m_ItemData.id, CombineSkill.CombineSkillType.Other, CombineSkill.EffectType.NONE);

            // Units joining after OnEnter are not affected.
            m_TargetUnits = battleController.units.Where(u => u.battleSide == m_ItemData.battleSide).ToList();
            foreach (Unit u in m_TargetUnits)
            {
                u.SetStatus(m_StatusItem);
            }
        }

        public override void OnTurn()
        {
            if (m_ItemData.time == 0) return;
            // The first OnTurn call only records the starting turn and counting begins from it, so
            // with time 2 removal is requested about 10 turns later.
            if(m_IsFirst)
            {
                m_StartTurn = battleController.turn;
                m_IsFirst   = false;
                return;
            }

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
