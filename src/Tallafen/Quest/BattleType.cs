namespace Tallafen.Quest
{
	/// <summary>
	/// バトルの種類
	/// </summary>
	public enum BattleType
	{
		SINGLE,
		EVENT,
		COOPERATION,
		PVP,
	}
}
