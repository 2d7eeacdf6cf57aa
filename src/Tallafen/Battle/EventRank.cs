namespace Tallafen.Battle
{
	/// <summary>
	/// イベントの評価ランク (結果の rank の値).
	/// </summary>
	public enum EventRank
	{
		S = 1,
		A = 2,
		B = 3,
		C = 4,
		D = 5,
	}
}
