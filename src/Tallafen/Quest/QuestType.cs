namespace Tallafen.Battle
{
	/// <summary>
	/// The kind of quest a battle came from, as UiController.PrevQuestType keeps it: the value of
	/// the QuestController.State the player chose on the quest top.
	/// </summary>
	public enum QuestType
	{
		GUERRILLA = 6, // QuestController.State.GUERRILLA_LIST
	}
}
