namespace Tallafen.Battle
{
	/// <summary>
	/// 勝利条件 (battleData.winType の値).
	/// </summary>
	public enum WinType
	{
		None = 0,
		Sweep = 1,
		DefeatBoss = 2,
		Wave = 3,
		Domination = 4,
	}
}
