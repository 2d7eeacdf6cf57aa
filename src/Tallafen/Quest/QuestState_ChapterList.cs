/*
 * Chapter-list state of QuestListView: entry activates and shows the chapter list manager, and
 * exit calls SetSlideNonActive on it.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class QuestState_ChapterList : State<QuestListView>{

		public QuestState_ChapterList()
		{

		}

		public override void OnEnter()
		{
			// チャプターリスト
			Owner.GetChapterListController().gameObject.SetActive(true);
			Owner.GetChapterListController().Show();
		}
		public override void OnExit()
		{
			Owner.GetChapterListController().SetSlideNonActive();
		}

		
	}
}
