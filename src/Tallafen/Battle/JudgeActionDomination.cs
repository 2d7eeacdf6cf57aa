/*
 * Decides a domination battle by checking the enemy side before the own side, so if both sides are
 * beaten in the same check the result is Win.
 */
using UnityEngine;
using System.Linq;

namespace Tallafen.Battle
{
    public class JudgeActionDomination : JudgeActionBase
    {
        public override JudgeResult Execute()
        {
            int EnemyUnitCount = battleController.units.Where(u => BattleSideHelper.Contains(u.side, BattleSide.Enemy_And_Opponent)).Where(u => u.inField).Count();
            int EnemyUnitLiveCount = battleController.units.Where(u => BattleSideHelper.Contains(u.side, BattleSide.Enemy_And_Opponent)).Where(u => u.hp > 0).Count();
            int EnemyCrystalCount = battleController.crystals.Where(s => BattleSideHelper.Contains(s.side, BattleSide.Enemy_And_Opponent)).Count();
            // A side is beaten when it has no crystals, or when none of its units is in the field
            // and none has HP above zero. Both unit counts must be zero, so a dead unit still in
            // the field, or a living unit outside it, keeps the side in play.
            if ((EnemyUnitCount == 0 && EnemyUnitLiveCount == 0))
            {
                return JudgeResult.Win;
            }
            else if (EnemyCrystalCount == 0)
            {
                return JudgeResult.Win;
            }
            int unitCount = battleController.units.Where(u => BattleSideHelper.Contains(u.side, BattleSide.Own_And_Partner)).Where(u => u.inField).Count();
            int unitLiveCount = battleController.units.Where(u => BattleSideHelper.Contains(u.side, BattleSide.Own_And_Partner)).Where(u => u.hp > 0).Count();
            int crystalsCount = battleController.crystals.Where(s => BattleSideHelper.Contains(s.side, BattleSide.Own_And_Partner)).Count();
            if (unitCount == 0 && unitLiveCount == 0)
            {
                return JudgeResult.Lose;
            }
            else if (crystalsCount == 0)
            {
                return JudgeResult.Lose;
            }
            return JudgeResult.None;
        }
    }
}
