namespace Tallafen.Quest
{
	/// <summary>
	/// Marks the buttons placed on the quest screens.
	/// </summary>
	public interface IQuestButton
	{
	}
}
