using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// AI からユニットを操作する.
	/// </summary>
	public static class UnitAIHelper
	{
		/// <summary>
		/// AI の指示として攻撃対象を決める. プレイヤーの指示と違い auto のまま.
		/// </summary>
		public static void SetTargetObjectByAI(Unit unit, BattleObject target)
		{
			if (unit.targetObject == target)
			{
				return;
			}
			unit.SetTargetObjectSimple(target);
		}
	}
}
