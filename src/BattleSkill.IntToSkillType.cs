using UnityEngine;

public partial class BattleSkill
{
	/// <summary>
	/// サーバーの effectType の値をスキルの種類にする (SkillTypeToInt の逆).
	/// </summary>
	public static Type IntToSkillType(int i)
	{
		return (Type)i;
	}
}
