namespace Tallafen.Quest
{
	/// <summary>
	/// 協力プレイの人数
	/// </summary>
	public enum CoopPlayerNum
	{
		TWO = 2,
		THREE = 3,
	}
}
