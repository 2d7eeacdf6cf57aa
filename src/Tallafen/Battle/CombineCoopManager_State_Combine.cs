/*
 * Builds the combined unit from the lottery unit, stores it on the owner, then advances.
 */
namespace Tallafen.Battle
{
  public class CombineCoopManager_State_Combine : State<CombineCoopManager>
  {
    public override void OnEnter()
    {
      Owner.combineUnit = Singleton<UnitCombiner>.I.Combine(Owner.lotteryUnit);
      Owner.NextState();
    }
  }
}
