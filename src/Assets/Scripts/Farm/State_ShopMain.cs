/*
 * Entry dims the centre frame to 0.6 alpha, shows the main view and resets the challenge view's
 * flag; exit hides the main view unanimated.
 */
using UnityEngine;


namespace Tallafen.Farm
{
	public class State_ShopMain:State<ShopController>
	{
		public override void  OnEnter()
		{
			Owner.CenterFrame.SetFadeAlphaCollor(0.6f);
			Owner.ShopMainView.Show();
			Owner.ArugiraChallengeView.ResetFlag();
		}

		public override void OnExit()
		{
			Owner.ShopMainView.Hide(false, null);
		}
	}
}
