/*
 * Plays the tutorial episode with the footer locked for the whole state; exit releases the lock.
 */
namespace Tallafen.Farm
{
	public class State_Tutorial_GolemUpgrade:State<TutorialController>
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
