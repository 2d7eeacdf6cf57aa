/*
 * Ends a coop combine by resetting motions. For an own-side unit it restores InBattle and spends
 * gauge equal to combineNum; then it hides every unit's character image and completes the owner.
 */
namespace Tallafen.Battle
{
  public class CombineCoopManager_State_End : State<CombineCoopManager>
  {
    public override void OnEnter()
    {
      Owner.battleController.BackMotionToChecked();
      if (Owner.combineUnit.battleSide == BattleSide.Own)
      {
        Owner.battleController.state = BattleController.State.InBattle;
        Owner.battleController.uiMain.BattleUICombineGauge.DecrementGauge(Owner.lotteryUnit.combineNum);
      }
      foreach (var e in Owner.battleController.units)
      {
        e.ShowCharaImage(false);
      }
      Owner.Complete();
    }
  }
}
