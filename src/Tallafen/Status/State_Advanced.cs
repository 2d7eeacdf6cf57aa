/**
 * ステイタス > 詳細設定状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_Advanced : State<StatusController>
	{
		public override void OnEnter()
		{
			// Making this the current view routes Update's touch events and delayed back-button
			// presses to the advanced view.
			this.Owner.CurrentView = this.Owner.AdvancedView;

			// ビューを表示する
			this.Owner.AdvancedView.Show();
		}
		
		
		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.AdvancedView.Hide();
		}

	}

}
