/*
 * QuestController state for the event list: entry makes EventListView the current view, shows it
 * and sets the header background, event title and back button, and exit hides the view.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class State_EventList : State<QuestController>{

		public State_EventList()
		{

		}

		public override void OnEnter()
		{
			// イベントリスト
			Owner.CurrentView = Owner.EventListView;
			Owner.EventListView.Show();
			Owner.UiController.SetHeaderBackgroundVisible(true);
			Owner.UiController.SetTitle(Util.Translate( "QUEST_HEADER_EVENT" ));
			Owner.UiController.SetBackButtonVisible(true);
		}

		public override void OnExit()
		{
			Owner.EventListView.Hide();
		}
	}
}
