/**
 * ステイタス > リーダー一覧状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_LeaderList : State<StatusController>
	{
		public override void OnEnter()
		{
			// Making this the current view routes Update's touch events and delayed back-button
			// presses to the leader list view.
			this.Owner.CurrentView = this.Owner.LeaderListView;

			// ビューを表示する
			this.Owner.LeaderListView.Show();
		}
		
		
		public override void OnExit()
		{		
			// ビューを隠す
			this.Owner.LeaderListView.Hide();
		}

	}

}
