
/*
 * State holding the opening buttons, which shows OpeningView as the owner's current view on entry
 * and hides it on exit.
 */
using ex2D;
using ex2D.Math;
using UnityEngine;

namespace Tallafen.Opening
{
  /// <summary>
  /// オープニングのボタンが表示されるステート（最初に1回だけ）
  /// </summary>
  public class State_Opening : State<OpeningController> {
    public State_Opening() : base() {
    }
    /// <summary>
    /// The class keeps no state of its own, so each entry reassigns Owner.CurrentView and calls
    /// Show again.
    /// </summary>
    public override void OnEnter() {
      // 現在表示されているViewをセットする
      Owner.CurrentView = Owner.OpeningView;

      // オープニングViewの表示
      Owner.OpeningView.Show();
    }
    public override void OnExit() {
      // 表示終了時に表示物を隠す
      Owner.OpeningView.Hide();
    }
  }
}
