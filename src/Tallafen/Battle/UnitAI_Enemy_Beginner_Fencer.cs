/*
 * Enemy fencer behaviour: Auto tries attacks on advantaged targets first, then on any target,
 * before crystal goals. The unit also supplies its own target search radius for each attack type.
 */
using UnityEngine ;


namespace Tallafen.Battle
{
	public class UnitAI_Enemy_Beginner_Fencer : UnitAI_Enemy
	{
		public UnitAI_Enemy_Beginner_Fencer(Unit u) : base(u)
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
			if (AttackTarget(AttackType.None))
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
		
		protected override float TargetSearchRange (AttackType at = AttackType.None)
		{
			float speedRate;
			switch(at)
			{
			case AttackType.Advantage:
				speedRate = 0.5f;
				break;
			case AttackType.None:
			case AttackType.Equal:
			case AttackType.Disadvantage:
			default:
				speedRate = 20f;
				break;
			}
			
			// Radius is range plus speed × 5 × speedRate; with range 2 and speed 4, Advantage
			// gives 2 + 4×5×0.5 = 12, while other types give 2 + 4×5×20 = 402.
			return m_CurrentUnit.range + CurrentUnit.speed * 5f * speedRate;
		}
	}
}
