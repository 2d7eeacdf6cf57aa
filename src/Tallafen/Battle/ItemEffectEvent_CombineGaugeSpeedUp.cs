/*
 * Sets the combine gauge rate to the item value on enter, and sets it back to 1 on exit rather
 * than to the rate in place before.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class ItemEffectEvent_CombineGaugeSpeedUp : ItemEffectEvent
    {

        public ItemEffectEvent_CombineGaugeSpeedUp() { }

        public override void OnEnter()
        {
            battleController.uiMain.BattleUICombineGauge.GaugeRate = m_ItemData.value;
        }

        public override void OnExit()
        {
            battleController.uiMain.BattleUICombineGauge.GaugeRate = 1f;
        }
    }
}
