/*
 * Story-list state: entry activates the story list manager and shows the header background and
 * back button; exit force-hides the list and calls SetSlideNonActive on it. Loading the data is
 * left to ChangeStateToStoryList.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class QuestState_StoryList : State<QuestListView>{

		public QuestState_StoryList()
		{

		}

		public override void OnEnter()
		{
			// ストーリーリスト
			Owner.GetStoryListController().gameObject.SetActive(true);
			// ウインドウ表示
			Owner.Controller.UiController.SetHeaderBackgroundVisible(true);

			Owner.Controller.UiController.SetBackButtonVisible(true);
		}

		public override void OnExit()
		{
			// ストーリー一覧を消す
			Owner.GetStoryListController().HideForce();
			Owner.GetStoryListController().SetSlideNonActive();
			
		}
	}
}
