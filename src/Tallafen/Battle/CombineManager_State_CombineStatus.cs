/*
 * Shows the combined unit's status screen, and first builds that unit if a skipped earlier state
 * left combineUnit null. The CombineStatus view is loaded under CombineEffectField at x -1000 when
 * this state has none. Its end callback resets the view and advances. Leaving the state turns the
 * main battle camera back on and hides the skip UI.
 */
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineManager_State_CombineStatus : State<CombineManager>
  {
    private CombineStatus m_CombineStatus;
    public override void OnEnter()
    {
      if (Owner.combineUnit == null)
      {
        Owner.combineUnit = Singleton<UnitCombiner>.I.Combine(Owner.lotteryUnit);
      }
      if (m_CombineStatus == null)
      {
        var field = GameObject.Find("CombineEffectField");
        m_CombineStatus = Util.GetResourceObject<CombineStatus>(ref m_CombineStatus, "CombineEffect/FiveCombineShowStatus", field.transform);
        Common.TransformWrapper.SetLocalPositionX(m_CombineStatus.transform, -1000);
        m_CombineStatus.Init(Owner);

      }
      m_CombineStatus.Play(OnComplete);
    }

    public override void OnExit()
    {
      Singleton<BattleCameraMain>.I.camera.enabled = true;
      Owner.CombineUiView.Hide();
    }

    private void OnComplete()
    {
      if (m_CombineStatus != null)
      {
        m_CombineStatus.Reset();
      }
      Owner.NextState();
    }
  }
}
