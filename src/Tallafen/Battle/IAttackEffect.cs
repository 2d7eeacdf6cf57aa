using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// ユニットの攻撃エフェクト. 弾 (IAttackTrigger) を撃ち, 当たった相手にダメージを与える.
	/// </summary>
	public interface IAttackEffect
	{
		IUnit CurrentUnit { get; }
		Transform Parent { get; }
		void Init(IUnit u);
		void Attack(int type);
		void StopAttack();
		bool Damage(GameObject target, IAttackTrigger trigger);
	}
}
