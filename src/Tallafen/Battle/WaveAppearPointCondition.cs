namespace Tallafen.Battle
{
	/// <summary>
	/// ウェーブの出現位置 (JSON の placeId).
	/// </summary>
	public enum WaveAppearPointCondition
	{
		None = 0,
		Random = 1,
	}
}
