/*
 * Enemy targeting in which each Auto call tries rules in priority order, stops at the first that
 * finds a target, and records the winning rule in m_State. The rules share OtherUnits, the living
 * in-field units of the opposing side, and each picks by squared distance to the current unit.
 * Appear places a new unit near one of its own side's crystals, chosen by one of two placement
 * rules.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle
{
	/// <summary>
	/// 敵ユニットのAI. 派生クラスは Auto で下の行動を優先順に試し, 最初に決まったもので止める.
	/// </summary>
	public class UnitAI_Enemy : UnitAI
	{
		public enum State
		{
			None,
			AttackInNotMovable,
			AttackTarget,
			CounterTarget,
			DefenseCrystal,
			DominateCrystal,
			AttackNearestTarget,
		}

		protected State m_State = State.None;
		/// <summary>
		/// Overwritten on every DominateCrystal call, including with null when no opposing crystal
		/// is in the field.
		/// </summary>
		protected BattleCrystal m_CurrentDominationTargetCrystal;

		public UnitAI_Enemy(Unit u) : base(u)
		{
		}

		public override void Auto()
		{
			// Order matters: a unit already in range attacks before it counters, and the nearest
			// target is only the last fallback.
			if (AttackInNotMovable()) return;
			if (CounterTarget()) return;
			if (DominateCrystal()) return;
			AttackNearestTarget();
		}

		public override bool Appear()
		{
			return AppearNearestOtherSide();
		}

		protected BattleSide OtherSide
		{
			get { return BattleObject.OtherSide(CurrentUnit.battleSide); }
		}

		protected IEnumerable<Unit> OtherUnits
		{
			// A lazy query, evaluated again on each use, so it reflects units that died or left
			// the field since the last call.
			get { return battleController.units.Where(u => u.inField && u.hp > 0 && OtherSide.Contains(u.battleSide)); }
		}

		protected bool Target(BattleObject target, State state)
		{
			// A null target returns false so Auto moves on to the next rule, leaving the current
			// target and m_State unchanged.
			if (target == null)
			{
				return false;
			}
			UnitAIHelper.SetTargetObjectByAI(CurrentUnit, target);
			m_State = state;
			return true;
		}

		/// <summary>
		/// 射程内に相手がいればその中で一番近い相手を攻撃する.
		/// </summary>
		protected bool AttackInNotMovable()
		{
			var t = OtherUnits.Where(u => CurrentUnit.IsAttackable(u)).OrderBy(u => (u.pos - CurrentUnit.pos).sqrMagnitude).FirstOrDefault();
			return Target(t, State.AttackInNotMovable);
		}

		/// <summary>
		/// 探索範囲にいる, 相性が type の相手で一番近い相手を狙う. None は相性を問わない.
		/// </summary>
		protected bool AttackTarget(AttackType type)
		{
			var range = TargetSearchRange(type);
			// Squared distances avoid a square root; the bound is strict, so a unit at exactly the
			// search range is skipped.
			var t = OtherUnits
				.Where(u => (u.pos - CurrentUnit.pos).sqrMagnitude < range * range)
				.Where(u => Match(u, type))
				.OrderBy(u => (u.pos - CurrentUnit.pos).sqrMagnitude)
				.FirstOrDefault();
			return Target(t, State.AttackTarget);
		}

		/// <summary>
		/// AttackTarget で相手を探す距離. 射程に数ターン分の移動を足す.
		/// </summary>
		protected virtual float TargetSearchRange(AttackType at = AttackType.None)
		{
			// For example range 2 and speed 0.5 give 4.5, which AttackTarget compares against a
			// squared distance of 20.25.
			return CurrentUnit.range + CurrentUnit.speed * 5f;
		}

		/// <summary>
		/// 回復スキルを撃てて, 範囲に半分以下の HP の味方がいれば撃つ.
		/// </summary>
		protected bool Recovery()
		{
			if (CurrentUnit.skill == null || !CurrentUnit.CanSkill())
			{
				return false;
			}
			// Only skills whose target side includes this unit's own side count here.
			var side = BattleSkill.GetTargetSide(CurrentUnit.skill.type, CurrentUnit);
			if (!side.Contains(CurrentUnit.battleSide))
			{
				return false;
			}
			var targets = CurrentUnit.skill.GetTargets(CurrentUnit, battleController.FilterUnitForSkill(CurrentUnit));
			// Both values are cast to int first, so with float values a fraction is dropped: hp
			// 50.9 of maxHp 100 becomes 50 and qualifies as 100 <= 100.
			if (!targets.Any(u => (int)u.hp * 2 <= (int)u.maxHp))
			{
				return false;
			}
			battleController.ExecuteSkill(CurrentUnit);
			m_State = State.AttackTarget;
			return true;
		}

		/// <summary>
		/// 自分を狙っている相手に反撃する.
		/// </summary>
		protected bool CounterTarget()
		{
			var t = OtherUnits.Where(u => u.targetObject == CurrentUnit).OrderBy(u => (u.pos - CurrentUnit.pos).sqrMagnitude).FirstOrDefault();
			return Target(t, State.CounterTarget);
		}

		/// <summary>
		/// 自陣営の水晶の範囲に入った相手を狙う.
		/// </summary>
		protected bool DefenseCrystal()
		{
			var same = BattleObject.SameSide(CurrentUnit.battleSide);
			// A unit inside the ranges of several own crystals appears once per crystal, which
			// does not change the nearest pick.
			var t = battleController.crystals
				.Where(c => c.inField && same.Contains(c.battleSide))
				.SelectMany(c => c.TargetUnits(OtherSide))
				.OrderBy(u => (u.pos - CurrentUnit.pos).sqrMagnitude)
				.FirstOrDefault();
			return Target(t, State.DefenseCrystal);
		}

		/// <summary>
		/// 一番近い相手側の水晶を狙う.
		/// </summary>
		protected virtual bool DominateCrystal()
		{
			var c = battleController.crystals
				.Where(x => x.inField && OtherSide.Contains(x.battleSide))
				.OrderBy(x => (x.pos - CurrentUnit.pos).sqrMagnitude)
				.FirstOrDefault();
			m_CurrentDominationTargetCrystal = c;
			return Target(c, State.DominateCrystal);
		}

		/// <summary>
		/// 一番近い相手 (駒か水晶) を狙う.
		/// </summary>
		protected bool AttackNearestTarget()
		{
			// Crystals are considered only when no opposing unit is left.
			BattleObject t = OtherUnits.OrderBy(u => (u.pos - CurrentUnit.pos).sqrMagnitude).FirstOrDefault();
			if (t == null)
			{
				t = battleController.crystals.Where(x => x.inField && OtherSide.Contains(x.battleSide))
					.OrderBy(x => (x.pos - CurrentUnit.pos).sqrMagnitude).FirstOrDefault();
			}
			return Target(t, State.AttackNearestTarget);
		}

		/// <summary>
		/// 相手側の水晶に一番近い自陣営の水晶から出撃する.
		/// </summary>
		protected bool AppearNearestOtherSide()
		{
			var same = BattleObject.SameSide(CurrentUnit.battleSide);
			var others = battleController.crystals.Where(c => OtherSide.Contains(c.battleSide)).ToList();
			// Each own crystal is keyed by the squared distance to its closest opposing crystal;
			// with no opposing crystals every key is 0, so the first own crystal in list order
			// wins.
			var from = battleController.crystals.Where(c => same.Contains(c.battleSide))
				.OrderBy(c => others.Count == 0 ? 0f : others.Min(o => (o.pos - c.pos).sqrMagnitude))
				.FirstOrDefault();
			return AppearAt(from);
		}

		/// <summary>
		/// 相手が一番多く入り込んでいる自陣営の水晶から出撃する.
		/// </summary>
		protected bool AppearDefenseCrystal()
		{
			var same = BattleObject.SameSide(CurrentUnit.battleSide);
			var from = battleController.crystals.Where(c => same.Contains(c.battleSide))
				.OrderByDescending(c => c.TargetUnits(OtherSide).Count)
				.FirstOrDefault();
			return AppearAt(from);
		}

		private bool AppearAt(BattleCrystal crystal)
		{
			if (crystal == null)
			{
				return false;
			}
			// pos and nextPos are both set to the point FindAppearancePos returns for the
			// crystal's position.
			CurrentUnit.pos = CurrentUnit.nextPos = battleController.FindAppearancePos(crystal.pos);
			return true;
		}

		private bool Match(Unit enemy, AttackType type)
		{
			if (type == AttackType.None)
			{
				return true;
			}
			var helper = Singleton<UnitTypeHelper>.I;
			// Without a UnitTypeHelper instance every pair counts as Draw, so only None and Equal
			// can match.
			var m = helper != null ? helper.Compare(CurrentUnit, enemy) : Unit.TypeMatch.Draw;
			switch (type)
			{
				case AttackType.Advantage: return m == Unit.TypeMatch.Win;
				case AttackType.Equal: return m == Unit.TypeMatch.Draw;
				case AttackType.Disadvantage: return m == Unit.TypeMatch.Lose;
			}
			return false;
		}
	}
}
