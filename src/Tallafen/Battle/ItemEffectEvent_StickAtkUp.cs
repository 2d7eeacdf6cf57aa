/*
 * On enter, registers the item value as a stick attack rate for the item's side on every crystal
 * the battle controller holds.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class ItemEffectEvent_StickAtkUp : ItemEffectEvent
    {
        public ItemEffectEvent_StickAtkUp() { }

        public override void OnEnter()
        {
            foreach (var crystal in battleController.crystals)
            {
                crystal.AddStickAttackRateMap(m_ItemData.battleSide, m_ItemData.value);
            }
        }

        public override void OnExit()
        {
        }
    }
}
