/*
 * State whose entry sets the owner's IsIdle motion trigger; exit and Update do nothing.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	//
	public class UnitModel_State_Idle : State<UnitModel>
	{
		public override void OnEnter()
		{
			Owner.SetTrigger(UnitModelMotionFlags.IsIdle);
		}
		
		public override void OnExit()
		{
			
		}
		
		void Update()
		{
			
		}
	}
}
