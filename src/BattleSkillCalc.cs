/*
 * Turns the caster's skill effectLevel into range sizes. Coefficient grows 1.2 per level above 1,
 * capped at 1.6. It scales a base length of 5 and a width of 1. Across is the full length and
 * Radius is half of it. Both are shrunk by 0.92 for skills needing no target at effectLevel 3.
 */
using UnityEngine;


public class BattleSkillCalc
{
	public const float SKILL_RANGE_COEF = 1.2f;
	public const float SKILL_RANGE_MAX = 1.6f;
	public const float BASE_RANGE = 5;
	public const float BASE_WIDE = 1;

	public const float SKILL_RANGE_DOWN_COEF = 0.92f;


	const float STRIKE_DAMAGE_DISTANCE_BASE = 0.65f;
	const float STRIKE_DAMAGE_DISTANCE_COEF = 1.26f;



	public static float calc()
	{
		return 0;
	}

	public static float StraightDistance(Unit me)    //直線の距離らしい
	{
		BattleSkill skill = me.skill;
		if (skill == null) { return 0; }

		//強化値＝初期値a×increaseのb-1乗
		return skill.straightDistanceBase * Mathf.Pow(skill.straightDistanceCoef, skill.effectLevel - 1);
	}

	/// <summary>
	/// With the default base of 6, this gives 3.9 at level 1, growing ×1.26 per level.
	/// </summary>
	public static float StrikeDistance(Unit me)    //破剣の距離らしい
	{
		BattleSkill skill = me.skill;
		if (skill == null) { return 0; }

		//強化値＝初期値a×increaseのb-1乗
		return skill.straightDistanceBase * STRIKE_DAMAGE_DISTANCE_BASE * Mathf.Pow(STRIKE_DAMAGE_DISTANCE_COEF, skill.effectLevel - 1);
	}

    public static float Across(Unit me)
    {
		// At effectLevel 3 with no required target: 5 × 1.44 × 0.92 = 6.624.
		if (me.skill.requiredTargetNum == 0 && me.skill.effectLevel == 3)
		{
			return BASE_RANGE * Coefficient(me) * SKILL_RANGE_DOWN_COEF;
		}
        return BASE_RANGE * Coefficient(me);
    }

    public static float Radius(Unit me)
    {
		if (me.skill.requiredTargetNum == 0 && me.skill.effectLevel == 3)
		{
			return BASE_RANGE * Coefficient(me) * SKILL_RANGE_DOWN_COEF / 2;
		}
        return BASE_RANGE * Coefficient(me) / 2;
    }

    public static float Wide(Unit me)
    {
        return BASE_WIDE * Coefficient(me);
    }

    public static float Coefficient(Unit me)	//レンジに対する倍率
    {
        int level = me.skill.effectLevel;
        // Level 2 gives 1.2, level 3 gives 1.44, and level 4 gives 1.728, which is capped to 1.6.
        float value = Mathf.Pow(SKILL_RANGE_COEF, (float)level - 1);
        if (value > SKILL_RANGE_MAX)
        {
            return SKILL_RANGE_MAX;
        }

        return value;
    }
}
