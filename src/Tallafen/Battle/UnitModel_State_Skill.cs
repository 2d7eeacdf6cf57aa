/*
 * State whose entry sets the owner's IsSkill motion trigger; exit and Update do nothing.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	//
	public class UnitModel_State_Skill : State<UnitModel>
	{
		public override void OnEnter()
		{
			Owner.SetTrigger(UnitModelMotionFlags.IsSkill);
		}
		
		public override void OnExit()
		{
			
		}
		
		void Update()
		{
			
		}
	}
}
