/*
 * Enemy magician behaviour that puts counterattacks and crystal defence ahead of domination and
 * attacks.
 */
using UnityEngine ;

namespace Tallafen.Battle
{
	public class UnitAI_Enemy_Beginner_Magician : UnitAI_Enemy
	{
		public UnitAI_Enemy_Beginner_Magician(Unit u) : base(u)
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
			if (DominateCrystal())
			{
				return ;
			}
			if (AttackTarget(AttackType.Advantage))
			{
				return ;
			}
			if (AttackNearestTarget())
			{
				return ;
			}
		}
		
		/// <summary>
		/// Crystal-defence placement is tried first; the nearest-other-side placement is used only
		/// when that returns false.
		/// </summary>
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
