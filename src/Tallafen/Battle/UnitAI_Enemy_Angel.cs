/*
 * Picks an enemy unit's action by trying behaviours in priority order until one succeeds. Crystal
 * domination runs after advantaged attacks and before equal ones, and it targets an opposing-side
 * crystal that is remembered across calls in m_CurrentDominationTargetCrystal.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Tallafen.Battle
{
	public class UnitAI_Enemy_Angel : UnitAI_Enemy
	{
		public UnitAI_Enemy_Angel(Unit u):base(u){}

		public override void Auto()
		{
			if(AttackInNotMovable()) return;
			if(AttackTarget(AttackType.Advantage)) return;
			if(DominateCrystal()) return;
			if(AttackTarget(AttackType.Equal)) return;
			if(CounterTarget()) return;
			if(DefenseCrystal()) return;
			if(AttackTarget(AttackType.Disadvantage)) return;
			if(AttackNearestTarget()) return;
		}

		public override bool Appear ()
		{
			if(AppearNearestOtherSide()) return true;

			return false;
		}

		protected override bool DominateCrystal()
		{
			// Crystals are sorted ascending by their TargetUnits count for the opposing side, so
			// First() is the crystal with the fewest such units.
			var crystals = battleController.crystals.Where(c => BattleSideHelper.Contains(c.battleSide, BattleObject.OtherSide(CurrentUnit.battleSide))).OrderBy(c => c.TargetUnits(BattleObject.OtherSide(CurrentUnit.battleSide)).Count()).ToList();

			if(crystals.Count() == 0)
			{
				m_CurrentDominationTargetCrystal = null;
				return false;
			}

			// The unit is retargeted only when no crystal is stored, the stored one has left the
			// list, or the unit's current target is not a crystal.
			if(m_CurrentDominationTargetCrystal == null || (crystals.Contains(m_CurrentDominationTargetCrystal) == false) || (CurrentUnit.targetObject is BattleCrystal) == false)
			{
				m_CurrentDominationTargetCrystal = crystals.First();
				UnitAIHelper.SetTargetObjectByAI(CurrentUnit, crystals.First());
			}

			m_State = State.DominateCrystal;
			return true;
		}
	}
}
