/*
 * Fills the combine gauge on enter by queueing value separate increments of 1, so a value of 3
 * queues three additions. Nothing is taken back on exit.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class ItemEffectEvent_CombineGaugeUp : ItemEffectEvent
    {
        private List<Unit> m_TargetUnits;
        private UnitStatus.Item m_StatusItem;

        public ItemEffectEvent_CombineGaugeUp() { }

        public override void OnEnter()
        {
            for (int i = 0; i < m_ItemData.value; i++)
            {
                battleController.uiMain.BattleUICombineGauge.AddGaugeQueue(1);
            }
        }
    }
}
