/*
 * Idle state whose enter and exit hooks do nothing.
 */
namespace Tallafen.Battle
{
  public class CombineManager_State_None : State<CombineManager>
  {
    public override void OnEnter() { }

    public override void OnExit() { }
  }
}
