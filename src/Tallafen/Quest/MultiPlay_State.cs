/*
 * A MultiPlayView state that shows the owner's current view on enter and hides it on exit.
 */
using UnityEngine;

namespace Tallafen.Quest
{
  public class MultiPlay_State : State<MultiPlayView>
  {
    public override void OnEnter()
    {
      Owner.CurrentView.Show();
    }

    public override void OnExit()
    {
      Owner.CurrentView.Hide();
    }

    void Update()
    {

    }
  }
}
