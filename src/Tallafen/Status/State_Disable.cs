/**
 * ステイタス > 無効状態
 */

using UnityEngine;

namespace Tallafen.Status {
	public class State_Disable : State<StatusController>
	{
		public override void OnEnter()
		{
			// Disable keeps no current view; entering it only clears CurrentView.
			this.Owner.CurrentView = null;
		}
		
		
		public override void OnExit()
		{
		}
	}
}
