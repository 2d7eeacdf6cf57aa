/*
 * Raises attack by the item value for every unit on the item's side, dead ones included, from
 * OnEnter until OnExit. The same status item and unit list are used to undo it, and units added
 * later are not affected.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class ItemEffectEvent_AtkUp : ItemEffectEvent
    {
        private List<Unit> m_TargetUnits;
        private UnitStatus.Item m_StatusItem;

        public ItemEffectEvent_AtkUp() { }

        public override void OnEnter()
        {
            m_StatusItem  = new UnitStatus.Item(UnitStatus.ActionType.ITEM, UnitStatus.StatusType.Attack, UnitStatus.EffectType.UP, m_ItemData.value, m_ItemData.id, CombineSkill.CombineSkillType.Other, CombineSkill.EffectType.NONE);
            m_TargetUnits = battleController.units.Where(u => u.battleSide == m_ItemData.battleSide).ToList();
            foreach (Unit u in m_TargetUnits)
            {
                u.SetStatus(m_StatusItem);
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
