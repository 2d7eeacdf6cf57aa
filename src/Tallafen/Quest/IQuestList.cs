namespace Tallafen.Quest
{
	/// <summary>
	/// The quest list as its buttons see it: its list managers and its screen changes.
	/// </summary>
	public interface IQuestList
	{
		ChapterListManager GetChapterListController();
		StoryListManager GetStoryListController();
		StageListManager GetStageListController();
		void ChangeStateToChapterList();
		void ChangeStateToStoryList(int cId, bool reload);
		void ChangeStateToStageList(int sId, bool isShowPopup, bool isPointAnim, bool isStoryClear);
	}
}
