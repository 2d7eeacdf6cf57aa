/*
 * State whose entry sets the owner's IsDead trigger; exit and Update do nothing.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	//
	public class UnitModel_State_Dead : State<UnitModel>
	{
		public override void OnEnter()
		{
			Owner.SetTrigger(UnitModelMotionFlags.IsDead);
		}

		public override void OnExit()
		{

		}

		void Update()
		{

		}
	}
}
