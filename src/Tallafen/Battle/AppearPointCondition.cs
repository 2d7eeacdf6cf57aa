namespace Tallafen.Battle
{
	/// <summary>
	/// 敵の出現後の行動条件 (JSON の値).
	/// </summary>
	public enum AppearPointCondition
	{
		None = 0,
		HinshiCrystals,
		HinshiMember,
		FineCrystals,
		FineCounterCrystals,
		DominateCrystals,
	}
}
