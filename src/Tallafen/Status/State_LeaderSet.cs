/**
 * ステイタス > リーダー設定状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_LeaderSet : State<StatusController>
	{
		public override void OnEnter()
		{
			// Making this the current view routes Update's touch events and delayed back-button
			// presses to the leader set view.
			this.Owner.CurrentView = this.Owner.LeaderSetView;

			// ビューを表示する
			this.Owner.LeaderSetView.Show();
		}
		
		
		public override void OnExit()
		{		
			// ビューを隠す
			this.Owner.LeaderSetView.Hide();
		}

	}
}
