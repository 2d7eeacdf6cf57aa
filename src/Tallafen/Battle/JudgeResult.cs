namespace Tallafen.Battle
{
	/// <summary>
	/// 勝敗判定の結果.
	/// </summary>
	public enum JudgeResult
	{
		None,
		Win,
		Lose,
		Draw,
		BossRemain,
		TimeUp_Lose,
	}
}
