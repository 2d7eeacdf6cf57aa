namespace Tallafen.Quest
{
	/// <summary>
	/// The guerrilla list as its buttons see it.
	/// </summary>
	public interface IGuerrillaList
	{
		GuerrillaListManager GetGuerrillaListController();
		LevelListManager GetLevelListController();
		void ChangeStateToLevelList(int gId, string title);
	}
}
