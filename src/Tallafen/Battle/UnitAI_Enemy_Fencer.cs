/*
 * Enemy fencer behaviour: Auto works through a priority list of actions, and Appear uses
 * nearest-other-side placement.
 */
using UnityEngine ;

namespace Tallafen.Battle
{
	public class UnitAI_Enemy_Fencer : UnitAI_Enemy
	{
		public UnitAI_Enemy_Fencer(Unit u) : base(u)
		{
		}

		public override void Auto()
		{
			if (AttackInNotMovable())
			{
				return ;
			}
			if (AttackTarget(AttackType.Advantage))
			{
				return ;
			}
			if (AttackTarget(AttackType.Equal))
			{
				return ;
			}
			if (CounterTarget())
			{
				return ;
			}
			if (DominateCrystal())
			{
				return ;
			}

			// Disadvantaged attacks come only after counterattacks and crystal domination have
			// both returned false.
			if (AttackTarget(AttackType.Disadvantage))
			{
				return ;
			}
			if (DefenseCrystal())
			{
				return ;
			}
			if (AttackNearestTarget())
			{
				return ;
			}
		}
		
		public override bool Appear()
		{
			
			if (AppearNearestOtherSide())
			{
				return true;
			}

			return false;
		}
	}
}
