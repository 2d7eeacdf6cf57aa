/*
 * Runs the five-golem combine with a skip button. Init stores the lottery unit and target
 * position, creates the skip UI when none exists, queues all units for cut-ins and registers the
 * five-combine states. Execute subscribes to skips and shows the button; Complete unsubscribes and
 * destroys it. A skip sets isSkipping, which the states check to cut their effects short.
 */
namespace Tallafen.Battle
{
  public class FiveCombineManager : CombineManager
  {
    public override CombineManager Init(UnitCombiner.LotteryUnit lotteryUnit, UnityEngine.Vector2 pos)
    {
      this.lotteryUnit = lotteryUnit;
      this.targetPos = pos;
      isSkipping = false;
      if (CombineUiView == null)
      {
        CombineUiView = Instantiate(UnityEngine.Resources.Load<CombineUiView>("CombineEffect/CombineUIView")) as CombineUiView;
        CombineUiView.Init(battleController.UiController);
      }
      CutInManager.AddUnit(lotteryUnit.targetUnit);
      foreach (var unit in lotteryUnit.materialUnits)
      {
        CutInManager.AddUnit(unit);
      }

      m_StateManager.AddState(CombineState.FifthCombineStart, typeof(CombineManager_State_FiveGolemCombineReady), this);
      m_StateManager.AddState(CombineState.FifthCombined, typeof(CombineManager_State_FiveCombine), this);
      m_StateManager.AddState(CombineState.CombineStatus, typeof(CombineManager_State_CombineStatus), this);
      m_StateManager.AddState(CombineState.UnitAppear, typeof(CombineManager_State_UnitAppear), this);
      m_StateManager.AddState(CombineState.End, typeof(CombineManager_State_End), this);
      return this;
    }

    public override void Execute()
    {
      base.Execute();
      CombineUiView.OnSkip += OnSkipRecieved;
      CombineUiView.Show();
    }

    public override void Complete()
    { 
      isSkipping = false;
      CombineUiView.OnSkip -= OnSkipRecieved;
      UnityEngine.Object.Destroy(CombineUiView.gameObject);
    }

    private void OnSkipRecieved()
    {
      isSkipping = true;
      CombineUiView.Hide();
      App.PlaySound("BATTLE_COMBINE_FINISH", 1f, false);
      // During the status state the manager calls Repeat instead of advancing; in any other state
      // a skip advances to the next state.
      switch (CurrentState)
      {
        case CombineState.CombineStatus:
          Repeat();
          break;

        default:
          NextState();
          break;
      }
    }
  }
}
