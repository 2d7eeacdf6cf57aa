/*
 * Decides a boss battle. It is a win once no bosses remain, and this is checked before any loss.
 * It is a loss only when the own and partner side has no crystals left and none of its units is in
 * the field; otherwise the result is None.
 */
using UnityEngine;
using System.Linq;

namespace Tallafen.Battle
{
    public class JudgeActionBossDefeat : JudgeActionBase
    {
        public override JudgeResult Execute()
        {
            if (battleController.battleStats.remainBossCount <= 0)
            {
                return JudgeResult.Win;
            }
            else
            {
                int crystalsCount = battleController.crystals.Where(s => BattleSideHelper.Contains(s.side, BattleSide.Own_And_Partner)).Count();
                if (crystalsCount == 0)
                {
                    int unitCount = battleController.units.Where(u => BattleSideHelper.Contains(u.side, BattleSide.Own_And_Partner)).Where(u => u.inField).Count();
                    if (unitCount == 0)
                    {
                        return JudgeResult.Lose;
                    }
                }
                return JudgeResult.None;
            }
        }
    }
}
