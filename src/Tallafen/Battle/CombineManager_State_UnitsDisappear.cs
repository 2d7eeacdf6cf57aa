/*
 * Makes the target unit disappear and resets its skills. It advances after 0.2 for each material
 * unit plus 0.2, so four materials give 1.0.
 */
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineManager_State_UnitsDisappear : State<CombineManager>
  {
    public override void OnEnter()
    {
      var lotteryUnit = Owner.lotteryUnit;
      var targetUnit = lotteryUnit.targetUnit;
      var materialUnits = lotteryUnit.materialUnits;

      targetUnit.CombineDisappear(true);
      targetUnit.ResetSkillParameter();

      float delay = 0f;
      foreach (var unit in materialUnits)
      {
        delay += 0.2f;
      }
      Util.SetTimeout(delay + 0.2f, () => Owner.NextState());
    }
  }
}
