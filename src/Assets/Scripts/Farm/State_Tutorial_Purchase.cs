/*
 * Starts the tutorial episode on entry, without locking the footer.
 */
namespace Tallafen.Farm
{
	public class State_Tutorial_Purchase:State<TutorialController>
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
