/*
 * QuestController state wrapping QuestListView: entry makes it the current view, shows it, and
 * sets the header background, title and back button according to the view's inner state; exit
 * hides the view.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class State_QuestList : State<QuestController>{

		public State_QuestList()
		{

		}

		public override void OnEnter()
		{
			Owner.CurrentView = Owner.QuestListView;
			Owner.QuestListView.Show();
			Owner.UiController.SetHeaderBackgroundVisible(true);
			// The title is blanked first and then set only for the chapter list; for the other
			// inner states it stays blank here, and QuestState_Party.OnEnter sets the deck-select
			// title when that state is entered.
			Owner.UiController.SetTitle(string.Empty);

			switch( Owner.QuestListView.CurrentState() )
			{
				case QuestListView.State.CHAPTER_LIST:
					Owner.UiController.SetTitle(Util.Translate( "QUEST_HEADER_CHAPTER_SELECT" ));
					break;
			}

			Owner.UiController.SetBackButtonVisible(true);
		}

		public override void OnExit()
		{
			Owner.QuestListView.Hide();
		}
	}
}
