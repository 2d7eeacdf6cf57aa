/*
 * Locks the footer while this tutorial episode plays, and unlocks it on exit.
 */
namespace Tallafen.Farm
{
	public class State_Tutorial_ArugiraChallenge:State<TutorialController>
	{
		public override void  OnEnter()
		{
			Owner.FooterLock(true);
			Owner.PlayEpisode();
		}

		public override void OnExit()
		{
			Owner.FooterLock(false);
		}
	}
}
