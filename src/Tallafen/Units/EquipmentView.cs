/*
 * A unit-screen view with empty init, show and hide hooks. Its back button returns the
 * UnitController to the TOP state.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	public class EquipmentView : ViewBase<UnitController>
	{

		protected override void OnInit ()
		{
		}

		public override void OnShow ()
		{
		}
		
		public override void OnHide ()
		{
		}

		public override void OnTouchBackButton ()
		{
			Controller.ChangeState(UnitController.UnitState.TOP);
		}
	}
}
