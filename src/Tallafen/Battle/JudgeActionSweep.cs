/*
 * Decides a sweep battle's outcome from crystal and unit counts. With no enemy-side crystals and
 * no enemy-side units in the field, it returns Win once no bosses remain, and BossRemain
 * otherwise. The own side loses when it has no units in the field and either holds no crystals or
 * has no living units. None means the battle continues.
 */
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Battle
{

public class JudgeActionSweep : JudgeActionBase
{
    public override JudgeResult Execute()
    {
        int crystalEnemyCount = battleController.crystals
			.Where(s => BattleSideHelper.Contains(s.side, BattleSide.Enemy_And_Opponent))
			.Count();
        // Victory is checked first, so a cleared enemy side returns Win or BossRemain even if the
        // own side has also been wiped out.
        if (crystalEnemyCount == 0)
        {
			int enemyOnFieldCount = battleController.units
				.Where(u => BattleSideHelper.Contains(u.side, BattleSide.Enemy_And_Opponent))
				.Where(u => u.inField)
				.Count();
            if (enemyOnFieldCount == 0)
            {
                if (battleController.battleStats.remainBossCount <= 0)
                {
                    return JudgeResult.Win;
                }
                return JudgeResult.BossRemain;
            }
        }

		int crystalOwnCount = battleController.crystals
			.Where(s => BattleSideHelper.Contains(s.side, BattleSide.Own_And_Partner))
			.Count();
		int ownOnFieldCount = battleController.units
			.Where(u => BattleSideHelper.Contains(u.side, BattleSide.Own_And_Partner))
			.Where(u => u.inField)
			.Count();
		int ownMemberCount = battleController.units
			.Where(u => BattleSideHelper.Contains(u.side, BattleSide.Own_And_Partner))
			.Where(u => u.hp > 0)
			.Count();
        if (ownOnFieldCount == 0)
        {
            if (crystalOwnCount == 0)
            {
                return JudgeResult.Lose;
            }

            if (ownMemberCount == 0)
            {
                return JudgeResult.Lose;
            }
        }
        return JudgeResult.None;
    }
}

}
