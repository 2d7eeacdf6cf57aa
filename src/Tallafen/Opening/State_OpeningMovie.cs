
/*
 * Opening movie state of OpeningController: entering shows OpeningMovieView as the owner's current
 * view, and exiting hides it.
 */
using ex2D;
using ex2D.Math;
using UnityEngine;

namespace Tallafen.Opening
{
  /// <summary>
  /// オープニングのムービー
  /// </summary>
  public class State_OpeningMovie : State<OpeningController> {
    public State_OpeningMovie() : base() {
    }
    public override void OnEnter() {
      // 現在表示されているViewをセットする
      Owner.CurrentView = Owner.OpeningMovieView;

      // ムービー再生の表示
      Owner.OpeningMovieView.Show();
    }
    /// <summary>
    /// Only Hide is called on exit, and Owner.CurrentView is left for the following state to
    /// replace.
    /// </summary>
    public override void OnExit() {
      // 表示終了時に表示物を隠す
      Owner.OpeningMovieView.Hide();
    }
  }
}
