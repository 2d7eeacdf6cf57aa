/*
 * Opens the five-combine sequence by turning off the main battle camera. It puts the target and
 * material units into the start effect and plays it. When the effect ends, it plays the Combine5
 * cut-in and advances after that, unless skipping. CombineManager_State_CombineStatus turns the
 * main camera back on when it exits.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineManager_State_FiveGolemCombineReady : State<CombineManager>
  {
    private CombineEffectBase m_FiveCombineStart;

    public CombineEffectBase FiveCombineStart
    {
      get
      {
        return Util.GetResourceObject<CombineEffectBase>(ref m_FiveCombineStart, "CombineEffect/FiveGolemCombineStart", GameObject.Find("CombineEffectField").transform);
      }
    }

    public override void OnEnter()
    {
      if (Singleton<BattleCameraMain>.I != null)
      {
        Singleton<BattleCameraMain>.I.camera.enabled = false;
      }

      var units = new List<Unit>();
      units.Add(Owner.lotteryUnit.targetUnit);
      units.AddRange(Owner.lotteryUnit.materialUnits);
      FiveCombineStart.Init(units, () =>
      {
        if (!Owner.isSkipping)
        {
          Owner.CutInManager.Play(CutInManager.CutInState.Combine5, () => Owner.NextState());
        }
      });
      FiveCombineStart.Play();
    }

    public override void OnExit()
    {
      if (m_FiveCombineStart != null)
      {
        // A skip can arrive during the cut-in, so the cut-in is cancelled before the effect camera
        // is turned off and the reset is scheduled.
        if (Owner.CutInManager.isPlaying)
        {
          Owner.CutInManager.Cancel();
        }
        FiveCombineStart.CurrentCamera.enabled = false;
        Util.SetTimeout(() => FiveCombineStart.Reset(), 1);
      }
    }
  }
}
