/*
 * State whose entry sets the owner's IsVictory motion trigger; exit and Update do nothing.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	//
	public class UnitModel_State_Victory : State<UnitModel>
	{
		public override void OnEnter()
		{
			Owner.SetTrigger(UnitModelMotionFlags.IsVictory);
		}
		
		public override void OnExit()
		{
			
		}
		
		void Update()
		{
			
		}
	}
}
