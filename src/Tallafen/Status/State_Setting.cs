/**
 * ステイタス > セッティング状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_Setting : State<StatusController>
	{
		public override void OnEnter()
		{
			// Making this the current view routes Update's touch events and delayed back-button
			// presses to the setting view.
			this.Owner.CurrentView = this.Owner.SettingView;

			// ビューを表示する
			this.Owner.SettingView.Show();
		}
		
		
		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.SettingView.Hide();
		}
	}
}
