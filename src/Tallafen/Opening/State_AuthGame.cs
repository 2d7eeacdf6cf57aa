
/*
 * Game authentication state of OpeningController: entering shows authGameView as the owner's
 * current view, and exiting hides it.
 */
using ex2D;
using ex2D.Math;
using UnityEngine;

namespace Tallafen.Opening
{
  /// <summary>
  /// ゲーム認証
  /// </summary>
  public class State_AuthGame : State<OpeningController> {
    public State_AuthGame() : base() {
    }
    public override void OnEnter() {
      // 現在表示されているViewをセットする
      Owner.CurrentView = Owner.authGameView;

      // Viewの表示
      Owner.authGameView.Show();
    }
    /// <summary>
    /// Owner.CurrentView keeps pointing at authGameView after Hide until another state's OnEnter
    /// reassigns it.
    /// </summary>
    public override void OnExit() {
      // 表示終了時に表示物を隠す
      Owner.authGameView.Hide();
    }
  }
}
