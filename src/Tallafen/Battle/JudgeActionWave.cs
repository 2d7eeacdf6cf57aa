/*
 * Checks only the defeat condition for wave battles. The own side loses when none of its units are
 * in the field and it either holds no crystals or has no unit with hp above zero. Otherwise the
 * result is None, since this judge never returns Win.
 */
using System.Linq;

namespace Tallafen.Battle
{

public class JudgeActionWave : JudgeActionBase
{
    public override JudgeResult Execute()
    {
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
