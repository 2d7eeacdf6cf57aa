/*
 * Wave enemy AI that follows the base priority order minus the crystal-domination step, so it
 * falls back to the nearest target.
 */
namespace Tallafen.Battle
{
	/// <summary>
	/// ウェーブの敵. 一番近い相手に向かう.
	/// </summary>
	public class UnitAi_Enemy_Wave : UnitAI_Enemy
	{
		public UnitAi_Enemy_Wave(Unit u) : base(u)
		{
		}

		public override void Auto()
		{
			if (AttackInNotMovable()) return;
			if (CounterTarget()) return;
			AttackNearestTarget();
		}
	}
}
