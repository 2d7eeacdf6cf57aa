
/*
 * iOS Google authentication state, which shows and hides authGameView, the same view
 * State_AuthGame uses, on entry and exit.
 */
using ex2D;
using ex2D.Math;
using UnityEngine;

namespace Tallafen.Opening
{
  /// <summary>
  /// iOS用 グーグル認証
  /// </summary>
  public class State_AuthGoogleForiOS : State<OpeningController> {
    public State_AuthGoogleForiOS() : base() {
    }
    /// <summary>
    /// After entry, Owner.CurrentView refers to authGameView, so it matches what State_AuthGame
    /// would have set.
    /// </summary>
    public override void OnEnter() {
      // 現在表示されているViewをセットする
      Owner.CurrentView = Owner.authGameView;

      // Viewの表示
      Owner.authGameView.Show();
    }
    public override void OnExit() {
      // 表示終了時に表示物を隠す
      Owner.authGameView.Hide();
    }
  }
}
