namespace Tallafen.Battle
{
	/// <summary>
	/// Raycast に渡すレイヤーマスク.
	/// </summary>
	[System.Flags]
	public enum GameLayer
	{
		BattleCamera = 1 << 17,
	}
}
