/*
 * Plays the five-golem combine effect chosen by the lottery unit's bone parameter. When the effect
 * ends, its callback builds the combined unit and advances. When skipping, entry advances at once
 * and the callback does nothing, leaving combineUnit null for later states to build.
 */
using Tallafen.Battle;
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineManager_State_FiveCombine : State<CombineManager>
  {
    private CombineEffectBase m_FiveCombine;

    public override void OnEnter()
    {
      if (Owner.isSkipping)
      {
        Owner.NextState();
        return;
      }
      var field = GameObject.Find("CombineEffectField");
      m_FiveCombine = Util.GetResourceObject<CombineEffectBase>(ref m_FiveCombine, "CombineEffect/FiveGolemCombine_" + Owner.lotteryUnit.parameter.bone, GameObject.Find("CombineEffectField").transform);
      Common.TransformWrapper.SetLocalPositionX(m_FiveCombine.transform, -500);
      m_FiveCombine.Init(Owner.lotteryUnit.parameter, () =>
      {
        if (Owner.isSkipping) { return; }
        Owner.combineUnit = Singleton<UnitCombiner>.I.Combine(Owner.lotteryUnit);
        Owner.NextState();
      });
      m_FiveCombine.Play();
    }

    public override void OnExit()
    {
      // The effect's camera is turned off at once, but the reset is scheduled after a delay of 1.
      if (m_FiveCombine != null)
      {
        m_FiveCombine.CurrentCamera.enabled = false;
        Util.SetTimeout(() => m_FiveCombine.Reset(), 1);
      }
    }
  }
}
