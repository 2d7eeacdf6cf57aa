/**
 * ステイタス > プレゼント状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_Present : State<StatusController>
	{
		public override void OnEnter()
		{
			// Making this the current view routes Update's touch events and delayed back-button
			// presses to the present view.
			this.Owner.CurrentView = this.Owner.PresentView;

			// ビューを表示する
			this.Owner.PresentView.Show();
		}
		
		
		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.PresentView.Hide();
		}
	}

}
