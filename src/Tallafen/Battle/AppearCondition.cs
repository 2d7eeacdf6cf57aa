namespace Tallafen.Battle
{
	/// <summary>
	/// 敵の出現条件 (JSON の値).
	/// </summary>
	public enum AppearCondition
	{
		None = 0,
		ConquerCrystals,
		RemainingEnemyCount,
		RemainingTime,
		EnemyDown,
		CrystalHp,
		RemainingCrystals,
	}
}
