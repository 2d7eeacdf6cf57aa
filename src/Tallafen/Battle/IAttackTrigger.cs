using System.Collections.Generic;

namespace Tallafen.Battle
{
	/// <summary>
	/// 攻撃の弾. id は狙った相手の id で, それ以外に当たってもダメージにならない.
	/// </summary>
	public interface IAttackTrigger
	{
		int id { get; set; }
		void Init(IAttackEffect attackEffect);
		void OnStart(Dictionary<string, object> param);
		void OnEnd(Dictionary<string, object> param);
	}
}
