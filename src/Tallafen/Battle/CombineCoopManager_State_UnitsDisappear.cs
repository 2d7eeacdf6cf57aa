/*
 * Calls CombineDisappear(false) on the target unit and resets its skill parameters, then advances
 * immediately.
 */
namespace Tallafen.Battle
{
  public class CombineCoopManager_State_UnitsDisappear : State<CombineCoopManager>
  {
    public override void OnEnter()
    {
      var lotteryUnit = Owner.lotteryUnit;
      var targetUnit = lotteryUnit.targetUnit;
      var materialUnits = lotteryUnit.materialUnits;

      targetUnit.CombineDisappear(false);
      targetUnit.ResetSkillParameter();

      Owner.NextState();
    }
  }
}
