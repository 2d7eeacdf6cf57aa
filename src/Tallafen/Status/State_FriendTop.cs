/**
 * ステイタス > フレンドトップ状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_FriendTop : State<StatusController>
	{
		public override void OnEnter()
		{
			this.Owner.CurrentView = this.Owner.FriendTopView;

			// フレンド検索へ来たのがステイタス初期化からのみ、
			// もしくはシーンリロードが発生した場合はフェードインさせる
			if((this.Owner.PrevState == StatusController.StatusState.Disable) ||
				(this.Owner.RestartScene == true))
			{
				// PrevState is still Disable when Init enters this state directly rather than
				// through ChangeState. Clearing RestartScene limits the fade-in to a single entry
				// after a restart.
				this.Owner.UiController.FadeIn(null);
				this.Owner.RestartScene = false;
			}
			
			// ビューを表示する
			this.Owner.FriendTopView.Show();
		}
		
		public override void OnExit()
		{
			// ビューを隠す
			this.Owner.FriendTopView.Hide();
		}
	}

}
