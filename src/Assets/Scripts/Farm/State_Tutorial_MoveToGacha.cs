/*
 * Starts the tutorial episode on entry; exit does nothing.
 */
namespace Tallafen.Farm
{
	public class State_Tutorial_MoveToGacha:State<TutorialController>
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
