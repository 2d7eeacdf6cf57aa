/*
 * Picks the cut-in for a combine, queues the units into it, and advances only when the cut-in's
 * callback runs.
 */
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineManager_State_CutIn : State<CombineManager>
  {
    public override void OnEnter()
    {
      var num = Owner.lotteryUnit.combineNum;
      CutInManager.CutInState state;
      if (Owner.battleController.IsMulti)
      {
        state = CutInManager.CutInState.CombineMulti;
      }
      else
      {
        // Outside multiplayer the unit count picks the cut-in, so 3 gives Combine3. Any count
        // outside 2 to 5 falls back to Combine2.
        switch (num)
        {
          case 2:
            state = CutInManager.CutInState.Combine2; break;
          case 3:
            state = CutInManager.CutInState.Combine3; break;
          case 4:
            state = CutInManager.CutInState.Combine4; break;
          case 5:
            state = CutInManager.CutInState.Combine5; break;
          default:
            state = CutInManager.CutInState.Combine2; break;
        }
      }


      // The target unit is queued first, then each material unit in list order.
      Owner.CutInManager.AddUnit(Owner.lotteryUnit.targetUnit);
      foreach (var unit in Owner.lotteryUnit.materialUnits)
      {
        Owner.CutInManager.AddUnit(unit);
      }
      Owner.CutInManager.Play(state, ()=> Owner.NextState());
    }
  }
}
