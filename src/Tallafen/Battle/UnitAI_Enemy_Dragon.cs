/*
 * Enemy dragon behaviour that tries crystal domination before any attack and only then attacks by
 * type.
 */
using UnityEngine ;

namespace Tallafen.Battle
{
	public class UnitAI_Enemy_Dragon : UnitAI_Enemy
	{
		public UnitAI_Enemy_Dragon(Unit u) : base(u)
		{
		}

		public override void Auto()
		{
			if (AttackInNotMovable())
			{
				return ;
			}
			if (DominateCrystal())
			{
				return ;
			}
			if (AttackTarget(AttackType.Advantage))
			{
				return ;
			}
			// Attack types are tried from most to least favourable, Advantage then Equal then
			// Disadvantage, before counterattacks.
			if (AttackTarget(AttackType.Equal))
			{
				return ;
			}
			if (AttackTarget(AttackType.Disadvantage))
			{
				return ;
			}
			if (CounterTarget())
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
