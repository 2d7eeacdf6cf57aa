namespace Tallafen.Battle
{
	/// <summary>
	/// 勝敗判定の種類.
	/// </summary>
	public enum JudgeAction
	{
		Sweep,
		Domination,
		Wave,
		TimeUp,
	}
}
