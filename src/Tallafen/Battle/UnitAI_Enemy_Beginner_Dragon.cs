/*
 * Enemy dragon behaviour: each Auto call tries base-class actions in a fixed priority order and
 * stops at the first that returns true, and Appear places the unit on the nearest other side.
 */
using UnityEngine ;

namespace Tallafen.Battle
{
	public class UnitAI_Enemy_Beginner_Dragon : UnitAI_Enemy
	{
		public UnitAI_Enemy_Beginner_Dragon(Unit u) : base(u)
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
			if (DominateCrystal())
			{
				return ;
			}
			if (DefenseCrystal())
			{
				return ;
			}

			if (CounterTarget())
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
