namespace Tallafen.Battle
{
	/// <summary>
	/// 攻撃対象の相性.
	/// </summary>
	public enum AttackType
	{
		None,
		Advantage,
		Equal,
		Disadvantage,
	}
}
