namespace Tallafen.Battle
{
	/// <summary>
	/// ウェーブの敵の行動パターン (JSON の enemyMoveType).
	/// </summary>
	public enum WaveEnemyAi
	{
		None = 0,
		Wave = 1,
		WaveStay = 2,
	}
}
