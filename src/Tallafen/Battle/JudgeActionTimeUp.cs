/*
 * Judges the result when time runs out: a domination battle compares own-side and enemy-side
 * crystal counts, and every other battle returns TimeUp_Lose.
 */
using System.Linq;


namespace Tallafen.Battle
{

public class JudgeActionTimeUp : JudgeActionBase
{
    public override JudgeResult Execute()
    {
        if (battleController.IsDominationBattle())
		{
			int crystalOwnCount = battleController.crystals
				.Where(s => BattleSideHelper.Contains(s.side, BattleSide.Own_And_Partner))
				.Count();
			int crystalEnemyCount = battleController.crystals
				.Where(s => BattleSideHelper.Contains(s.side, BattleSide.Enemy_And_Opponent))
				.Count();

			// Example: 3 own against 2 enemy crystals gives Win, and 2 against 2 gives Draw.
			if (crystalOwnCount > crystalEnemyCount)
			{
				return JudgeResult.Win;
			}
			else if (crystalOwnCount == crystalEnemyCount)
			{
				return JudgeResult.Draw;
			}
			else
			{
				return JudgeResult.Lose;
			}
		}
		else
		{
			return JudgeResult.TimeUp_Lose;
		}
    }
}

}
