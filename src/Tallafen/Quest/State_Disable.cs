/*
 * QuestController state that clears CurrentView on entry and does nothing on exit.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class State_Disable : State<QuestController>{

		public State_Disable()
		{

		}

		public override void OnEnter()
		{
			Owner.CurrentView = null;
		}

		public override void OnExit()
		{
		}
	}
}
