
/*
 * Device change state of OpeningController: entering shows deviceChangeView as the owner's current
 * view, and exiting hides it.
 */
using ex2D;
using ex2D.Math;
using UnityEngine;

namespace Tallafen.Opening
{
  /// <summary>
  /// 機種変更
  /// </summary>
  public class State_DeviceChange : State<OpeningController> {
    public State_DeviceChange() : base() {
    }
    public override void OnEnter() {
      // 現在表示されているViewをセットする
      Owner.CurrentView = Owner.deviceChangeView;

      // 機種変更用のViewの表示
      Owner.deviceChangeView.Show();
    }
    /// <summary>
    /// Hide leaves Owner.CurrentView set to deviceChangeView until the following state's OnEnter
    /// overwrites it.
    /// </summary>
    public override void OnExit() {
      // 表示終了時に表示物を隠す
      Owner.deviceChangeView.Hide();
    }
  }
}
