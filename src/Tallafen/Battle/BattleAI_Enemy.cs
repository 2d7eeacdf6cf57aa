/*
 * Drives enemy-side units and can be switched off. Turn does nothing while auto is off.
 * CreateUnitAI gives each unit a crystal-capture AI while the state timer runs, and otherwise an
 * AI picked by unit type and by whether the grade is Beginner.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// 敵陣営のAI. 駒の種類と難易度で UnitAI を選ぶ. 水晶制圧の状態中は水晶を狙う.
	/// </summary>
	public class BattleAI_Enemy : BattleAI
	{
		/// <summary>
		/// On by default, so single play runs the enemy AI without calling SetAuto.
		/// </summary>
		private bool m_auto = true;

		public BattleAI_Enemy(BattleSide side) : base(side)
		{
		}

		/// <summary>
		/// マルチでは部屋主だけが敵を動かす. 部屋主が抜けたら true にして引き継ぐ.
		/// </summary>
		public void SetAuto(bool auto)
		{
			m_auto = auto;
		}

		public override void Turn()
		{
			// The whole turn is skipped, including the base class's work.
			if (!m_auto)
			{
				return;
			}
			base.Turn();
		}

		protected override UnitAI CreateUnitAI(Unit unit, bool force)
		{
			// While the state timer is above 0, it takes priority over unit type and grade.
			if ((int)battleController.battleStats.remainingStateTime > 0)
			{
				return new UnitAi_Enemy_DominateCrystal(unit);
			}
			bool beginner = battleController.battleData.grade == Grade.Beginner;
			switch (unit.type)
			{
				case Unit.Type.Fencer:
					return beginner ? (UnitAI)new UnitAI_Enemy_Beginner_Fencer(unit) : new UnitAI_Enemy_Fencer(unit);
				case Unit.Type.Magician:
					return beginner ? (UnitAI)new UnitAI_Enemy_Beginner_Magician(unit) : new UnitAI_Enemy_Magician(unit);
				case Unit.Type.Angel:
					return beginner ? (UnitAI)new UnitAI_Enemy_Beginner_Angel(unit) : new UnitAI_Enemy_Angel(unit);
				case Unit.Type.Dragon:
					return beginner ? (UnitAI)new UnitAI_Enemy_Beginner_Dragon(unit) : new UnitAI_Enemy_Dragon(unit);
				// Types not listed, such as Devil, get the generic enemy AI at every grade.
				default:
					return new UnitAI_Enemy(unit);
			}
		}
	}
}
