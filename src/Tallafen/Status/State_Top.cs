/**
 * ステイタス > トップ状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_Top : State<StatusController>
	{
		public override void OnEnter()
		{
			this.Owner.CurrentView = this.Owner.TopView;

			// ステイタス初期化からのみ、もしくはシーンリロードが発生した場合は
			// フェードインさせる
			if((this.Owner.PrevState == StatusController.StatusState.Disable) ||
				(this.Owner.RestartScene == true))
			{
				// Init and OnRestartScene both enter TOP without ChangeState, so on first entry
				// PrevState is still Disable. OnRestartScene sets RestartScene after fading out,
				// and clearing it here limits the fade-in to that one entry.
				this.Owner.UiController.FadeIn(null);
				this.Owner.RestartScene = false;
			}
			
			// ビューを表示する
			this.Owner.TopView.Show();
		}
		
		
		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.TopView.Hide();
		}
	}
}
