/*
 * Tears down a normal combine. It restores InBattle unless the battle came from a tutorial state,
 * and spends combineNum gauge for an own-side unit. It then turns the UI and minimap cameras back
 * on, hides all character images and completes the manager.
 */
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineManager_State_End : State<CombineManager>
  {
    public override void OnEnter()
    {
      Owner.battleController.BackMotionToChecked();

      if (!(
                Owner.battleController.beforeState == BattleController.State.InTutorial ||
                Owner.battleController.beforeState == BattleController.State.InTutorialPause
            ))
      {
          Owner.battleController.state = BattleController.State.InBattle;
      }
      if (Owner.combineUnit.battleSide == BattleSide.Own)
      {
        Owner.battleController.uiMain.BattleUICombineGauge.DecrementGauge(Owner.lotteryUnit.combineNum);
      }
      // CameraUI is looked up by name and checked for null, because the scene may not contain it.
      GameObject camorig = GameObject.Find("CameraUI");
      if (camorig != null)
      {
        camorig.camera.enabled = true;
      }
      if (Owner.battleController != null)
      {
        Owner.battleController.uiMain.MiniMapCamera.enabled = true;
      }
      foreach (var e in Owner.battleController.units)
      {
        e.ShowCharaImage(false);
      }
      Owner.Complete();
    }
  }
}
