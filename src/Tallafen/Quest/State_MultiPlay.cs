/*
 * QuestController state that makes MultiPlayView current and shows it on entry and hides it on
 * exit, leaving header settings unchanged.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class State_MultiPlay : State<QuestController>{

		public State_MultiPlay()
		{

		}

		public override void OnEnter()
		{
			Owner.CurrentView = Owner.MultiPlayView;
			Owner.MultiPlayView.Show();
		}

		public override void OnExit()
		{
			Owner.MultiPlayView.Hide();
		}
	}
}
