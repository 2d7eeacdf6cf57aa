/*
 * When UnitAI.Turn finds the unit auto or without a target, Auto only calls the inherited
 * AttackInNotMovable.
 */
namespace Tallafen.Battle
{
	/// <summary>
	/// ウェーブの敵 (留まる). 動かずに射程内の相手だけを攻撃する.
	/// </summary>
	public class UnitAi_Enemy_Wave_Stay : UnitAI_Enemy
	{
		public UnitAi_Enemy_Wave_Stay(Unit u) : base(u)
		{
		}

		public override void Auto()
		{
			AttackInNotMovable();
		}
	}
}
