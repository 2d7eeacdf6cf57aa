/*
 * State whose entry sets the owner's IsAppear motion trigger; exit and Update do nothing.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	//
	public class UnitModel_State_Appear : State<UnitModel>
	{
		public override void OnEnter()
		{
			Owner.SetTrigger(UnitModelMotionFlags.IsAppear);
		}
		
		public override void OnExit()
		{
			
		}
		
		void Update()
		{
			
		}
	}
}
