/*
 * Plays the opening movie when the view is shown, but only on the first run, tracked through a
 * PlayerPrefs key. Whether or not the movie played, it then switches the controller to TITLE one
 * frame later.
 */
using ex2D;
using ex2D.Detail;
using UnityEngine;
using System.Collections;

namespace Tallafen.Opening
{
	public class OpeningMovieView : ViewBase
	{
		protected override void OnInit()
		{
			
		}
		
		public override void OnShow()
		{
			Play();
		}
		
		public override void OnHide()
		{
			Stop();
		}
		
		public void Update()
		{
			
		}
		
		public void Play()
		{
			if ( !PlayerPrefs.HasKey("opening.alreadyPlayMovie") ) {
                PlayerPrefs.SetInt ("opening.alreadyPlayMovie", 1);
                Handheld.PlayFullScreenMovie("opening_movie.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
			}
			StartCoroutine(ChangeStateToTitle());
		}
		
		private IEnumerator ChangeStateToTitle()
		{
			// Waits one frame so the switch to TITLE does not happen inside OnShow.
			yield return 0;
			OpeningController.ChangeState( OpeningController.ViewState.TITLE );
		}
		
		public void Stop()
		{
			
		}
	}
}
