namespace Tallafen.Quest
{
	/// <summary>
	/// Names of the clips on the quest buttons' Animation; the press clip calls back
	/// CallBackAnimation when it ends.
	/// </summary>
	public enum ButtonAnimationName
	{
		Default,
	}
}
