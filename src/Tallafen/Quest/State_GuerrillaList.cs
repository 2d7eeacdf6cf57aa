/*
 * QuestController state for the guerrilla list: entry makes it the current view, shows it and
 * turns on the header background and back button without setting a title; exit hides it.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class State_GuerrillaList : State<QuestController>{

		public State_GuerrillaList()
		{

		}

		public override void OnEnter()
		{
			Owner.CurrentView = Owner.GuerrillaListView;
			Owner.GuerrillaListView.Show();
			Owner.UiController.SetHeaderBackgroundVisible(true);
			Owner.UiController.SetBackButtonVisible(true);
		}

		public override void OnExit()
		{
			Owner.GuerrillaListView.Hide();
		}
	}
}
