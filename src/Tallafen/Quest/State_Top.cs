/*
 * Mode-select top state of QuestController: entry makes TopView current, shows it, shows the
 * header and footer with the mode-select title, hides the back, clear-time and PvP help buttons,
 * and plays the page sound; exit does nothing.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class State_Top : State<QuestController>{

		public State_Top()
		{

		}

		public override void OnEnter()
		{
			Owner.CurrentView = Owner.TopView;
			Owner.TopView.Show();

			// ヘッダとフッター表示
			Owner.UiController.SetHeaderVisible(true);
			Owner.UiController.SetFooterVisible(true);
			Owner.UiController.SetHeaderBackgroundVisible(true);
			Owner.UiController.SetTitle(Util.Translate( "QUEST_HEADER_MODE_SELECT" ));
			// The back button is hidden here, and back from QuestListView's chapter list returns
			// to this state.
			Owner.UiController.SetBackButtonVisible(false);
			Owner.UiController.UiHeader.SetClearTimeButtonVisiBle(false);
			Owner.UiController.UiHeader.SetPVPHelpButton(false);

			App.PlaySound("PAGE", 1f, false);
		}

		public override void OnExit()
		{
		}
	}
}
