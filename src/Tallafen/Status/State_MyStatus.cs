/**
 * ステイタス > Myステイタス状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_MyStatus : State<StatusController>
	{
		public override void OnEnter()
		{
			// Making this the current view routes Update's touch events and delayed back-button
			// presses to the my-status view.
			this.Owner.CurrentView = this.Owner.MyStatusView;

			// ビューを表示する
			this.Owner.MyStatusView.Show();
		}

		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.MyStatusView.Hide();
		}
	}

}
