/*
 * Status state that makes the message view current and shows it, hiding it on exit.
 */
using UnityEngine;

namespace Tallafen.Status {
	public class State_Message : State<StatusController>
	{
		public override void OnEnter()
		{
			this.Owner.CurrentView = this.Owner.MessageView;
			this.Owner.MessageView.Show();
		}
		
		
		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.MessageView.Hide();
		}
	}
}
