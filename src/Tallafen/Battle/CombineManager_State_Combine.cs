/*
 * Builds the combined unit from the lottery unit, stores it on the manager and advances.
 */
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineManager_State_Combine : State<CombineManager>
  {
    public override void OnEnter()
    {
      Owner.combineUnit = Singleton<UnitCombiner>.I.Combine(Owner.lotteryUnit);
      Owner.NextState();
    }
  }
}
