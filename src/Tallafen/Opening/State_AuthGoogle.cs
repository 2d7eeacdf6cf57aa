
/*
 * Google authentication state of OpeningController: entering shows authGoogleView as the owner's
 * current view, and exiting hides it.
 */
using ex2D;
using ex2D.Math;
using UnityEngine;

namespace Tallafen.Opening
{
  /// <summary>
  /// グーグル認証
  /// </summary>
  public class State_AuthGoogle : State<OpeningController> {
    public State_AuthGoogle() : base() {
    }
    public override void OnEnter() {
      // 現在表示されているViewをセットする
      Owner.CurrentView = Owner.authGoogleView;

      // Viewの表示
      Owner.authGoogleView.Show();
    }
    /// <summary>
    /// Only the view is hidden here, and Owner.CurrentView is not cleared until the next state sets
    /// it.
    /// </summary>
    public override void OnExit() {
      // 表示終了時に表示物を隠す
      Owner.authGoogleView.Hide();
    }
  }
}
