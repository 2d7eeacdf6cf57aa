/*
 * State whose entry sets the owner's IsWalk motion trigger; exit and Update do nothing.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	//
	public class UnitModel_State_Walk : State<UnitModel>
	{
		public override void OnEnter()
		{
			Owner.SetTrigger(UnitModelMotionFlags.IsWalk);
		}
		
		public override void OnExit()
		{
			
		}
		
		void Update()
		{
			
		}
	}
}
