/*
 * Status state that makes the serial view current and shows it, hiding it on exit.
 */
using UnityEngine;

namespace Tallafen.Status
{
	public class State_Serial : State<StatusController>
	{
		public override void OnEnter()
		{
			this.Owner.CurrentView = this.Owner.SerialView;
			// ビューを表示する
			this.Owner.SerialView.Show();
		}
		
		
		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.SerialView.Hide();
		}
	}
}
