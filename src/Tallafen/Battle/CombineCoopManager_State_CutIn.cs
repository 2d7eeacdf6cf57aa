/*
 * Queues the target and material units and plays the multi-combine cut-in, but only in PvP. The
 * state advances at once without waiting for the cut-in to finish.
 */
namespace Tallafen.Battle
{
  public class CombineCoopManager_State_CutIn : State<CombineCoopManager>
  {
    public override void OnEnter()
    {
      var state = CutInManager.CutInState.CombineMulti;
      if (Owner.battleController.IsPvp)
      {
        Owner.CutInManager.AddUnit(Owner.lotteryUnit.targetUnit);
        foreach (var unit in Owner.lotteryUnit.materialUnits)
        {
          Owner.CutInManager.AddUnit(unit);
        }
        Owner.CutInManager.Play(state, null);
      }
      Owner.NextState();
    }
  }
}
