/*
 * Plays the tutorial episode on entry; the footer stays unlocked.
 */
namespace Tallafen.Farm
{
	public class State_Tutorial_Harvest:State<TutorialController>
	{
		public override void  OnEnter()
		{
			Owner.PlayEpisode();
		}

		public override void OnExit()
		{
		}
	}
}
