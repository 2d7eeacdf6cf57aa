/**
 * ステイタス > クッキーについての詳細表示状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_Cookie : State<StatusController>
	{
		public override void OnEnter()
		{
			// Making this the current view routes Update's touch events and delayed back-button
			// presses to the cookie view.
			this.Owner.CurrentView = this.Owner.CookieView;

			// ビューを表示する
			this.Owner.CookieView.Show();
		}
		
		
		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.CookieView.Hide();
		}
	}
}
