/*
 * Chooses an enemy unit's action by trying behaviours in priority order until one succeeds.
 * Crystal domination comes right after AttackInNotMovable, ahead of a single
 * AttackTarget(AttackType.None).
 */
using UnityEngine;
using System;
using System.Linq;

namespace Tallafen.Battle
{
	public class UnitAI_Enemy_Beginner_Angel : UnitAI_Enemy
	{
		public UnitAI_Enemy_Beginner_Angel(Unit u):base(u){}

		public override void Auto()
		{
			if(AttackInNotMovable()) return;
			if(DominateCrystal()) return;
			if(AttackTarget(AttackType.None)) return;
			if(CounterTarget()) return;
			if(DefenseCrystal()) return;
			if(AttackNearestTarget()) return;
		}

		public override bool Appear ()
		{
			if(AppearNearestOtherSide()) return true;

			return false;
		}

		protected override bool DominateCrystal()
		{
			var crystals = battleController.crystals.Where(c => BattleSideHelper.Contains(c.battleSide, BattleObject.OtherSide(CurrentUnit.battleSide))).OrderBy(c => c.TargetUnits(BattleObject.OtherSide(CurrentUnit.battleSide)).Count()).ToList();

			// An empty list clears the stored crystal, so a later call picks a fresh one.
			if(crystals.Count() == 0)
			{
				m_CurrentDominationTargetCrystal = null;
				return false;
			}

			if(m_CurrentDominationTargetCrystal == null || (crystals.Contains(m_CurrentDominationTargetCrystal) == false) || (CurrentUnit.targetObject is BattleCrystal) == false)
			{
				m_CurrentDominationTargetCrystal = crystals.First();
				UnitAIHelper.SetTargetObjectByAI(CurrentUnit, crystals.First());
			}

			// State is set and true is returned even when the existing crystal target is kept, so
			// Auto stops here on every call while any qualifying crystal exists.
			m_State = State.DominateCrystal;
			return true;
		}
	}
}
