/*
 * State that sets the owner's IsAttack trigger on entry and stops its AttackEffect on exit.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	//
	public class UnitModel_State_Attack : State<UnitModel>
	{
		public override void OnEnter()
		{
			Owner.SetTrigger(UnitModelMotionFlags.IsAttack);
		}
		
		public override void OnExit()
		{
			Owner.AttackEffect.StopAttack();
		}
		
		void Update()
		{
			
		}
	}
}
