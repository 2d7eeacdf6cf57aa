/*
 * Title screen state: entering makes the title view the owner's current view and shows it, and
 * leaving hides it again.
 */
using UnityEngine;

namespace Tallafen.Opening
{
  /// <summary>
  /// タイトル画面のステート
  /// </summary>
  public class State_Title : State<OpeningController> {
    public State_Title() : base() {
    }
    public override void OnEnter() {
      // 現在表示されているViewをセットする
      Owner.CurrentView = Owner.TitleView;

      // タイトルViewの表示
      Owner.TitleView.Show();
    }
    public override void OnExit() {
      // 表示終了時に表示物を隠す
      Owner.TitleView.Hide();
    }
  }
}
