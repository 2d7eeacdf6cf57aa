/*
 * Locks the footer, plays the episode, and unlocks the footer on exit.
 */
namespace Tallafen.Farm
{
	public class State_Tutorial_StrengthGolemHarvest:State<TutorialController>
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
