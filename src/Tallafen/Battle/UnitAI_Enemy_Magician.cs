/*
 * Enemy magician behaviour that adds a Recovery step near the end of Auto's priority list.
 */
using UnityEngine ;

namespace Tallafen.Battle
{
	public class UnitAI_Enemy_Magician : UnitAI_Enemy
	{
		public UnitAI_Enemy_Magician(Unit u) : base(u)
		{
		}

		public override void Auto()
		{
			if (AttackInNotMovable())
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
			if (AttackTarget(AttackType.Advantage))
			{
				return ;
			}
			if (AttackTarget(AttackType.Equal))
			{
				return ;
			}
			if (DominateCrystal())
			{
				return ;
			}
			if (AttackTarget(AttackType.Disadvantage))
			{
				return ;
			}
			// Recovery is reached only when every attack type and crystal domination return false,
			// just before the nearest-target fallback.
			if (Recovery())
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
			if (AppearDefenseCrystal())
			{
				return true;
			}
			if (AppearNearestOtherSide())
			{
				return true;
			}

			return false;
		}
	}
}
