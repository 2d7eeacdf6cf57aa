namespace Tallafen.Battle
{
	/// <summary>
	/// ユニットに指示した行き先の種類.
	/// </summary>
	public enum BattleTargetPoint
	{
		None,
		Move,
		Battle,
	}
}
