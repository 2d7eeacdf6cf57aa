/*
 * Enemy unit focused on capturing crystals. Its DominateCrystal override keeps one chosen crystal
 * across calls, and Auto tries it before any attack.
 */
using UnityEngine ;
using System.Linq ;
using System;

namespace Tallafen.Battle
{
	public class UnitAi_Enemy_DominateCrystal : UnitAI_Enemy
	{
		public UnitAi_Enemy_DominateCrystal(Unit u) : base(u)
		{
		}

		public override void Auto()
		{
			if (DominateCrystal())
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
		
		protected override bool DominateCrystal ()
		{
			// Keeps crystals whose side includes the opposing side, ordered by how many units
			// TargetUnits reports for that side.
			var cs = battleController.crystals
				.Where (c => BattleSideHelper.Contains(c.battleSide, BattleObject.OtherSide(CurrentUnit.battleSide)))
					.OrderBy (c => c.TargetUnits(BattleObject.OtherSide(CurrentUnit.battleSide)).Count ())
					.ToList ();
			
			// With no candidates the stored target is cleared and false is returned, so Auto moves
			// on to attacking.
			if (cs.Count () == 0)
			{
				m_CurrentDominationTargetCrystal = null;
				return false;
			}
			
			// The stored crystal is kept while it is still a candidate; otherwise one is picked at
			// random, for example an index of 0 to 2 when three candidates remain.
			if(m_CurrentDominationTargetCrystal == null ||
			   !cs.Contains(m_CurrentDominationTargetCrystal))
			{
				int index = UnityEngine.Random.Range(0, cs.Count());
				m_CurrentDominationTargetCrystal = cs[index];
				UnitAIHelper.SetTargetObjectByAI(CurrentUnit, cs[index]);
			}

			// The state is set on every successful call, including when the earlier target is
			// kept.
			m_State = State.DominateCrystal;
			
			return true;
		}
	}
}
