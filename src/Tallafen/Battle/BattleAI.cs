using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle
{
	/// <summary>
	/// 陣営ごとのAI. 陣営の駒ごとに UnitAI を持ち, 毎ターン動かす.
	/// 既定では AI を持たない (プレイヤーが操作する) 駒が多い陣営用.
	/// </summary>
	public class BattleAI
	{
		protected BattleSide m_side;
		/// <summary>駒ごとの AI. null を登録した駒は AI で動かさない.</summary>
		protected Dictionary<Unit, UnitAI> m_unitAIs = new Dictionary<Unit, UnitAI>();

		public BattleAI(BattleSide side)
		{
			m_side = side;
		}

		public BattleSide Side
		{
			get { return m_side; }
		}

		protected BattleController battleController
		{
			get { return Singleton<BattleController>.I; }
		}

		/// <summary>
		/// 登録した AI を捨てる. 次のターンで作り直す.
		/// </summary>
		public virtual void Reset()
		{
			m_unitAIs.Clear();
		}

		public void SetUnitAI(Unit unit, UnitAI unitAI)
		{
			m_unitAIs[unit] = unitAI;
		}

		/// <summary>
		/// プレイヤーの駒でも AI に任せる (切断時など).
		/// </summary>
		public void ChangeUnitForceAI(Unit unit)
		{
			m_unitAIs[unit] = CreateUnitAI(unit, true);
		}

		public virtual void Turn()
		{
			foreach (var u in battleController.units.Where(u => u.inField && u.battleSide == m_side).ToList())
			{
				UnitAI ai;
				if (!m_unitAIs.TryGetValue(u, out ai))
				{
					ai = CreateUnitAI(u, false);
					m_unitAIs[u] = ai;
				}
				if (ai != null)
				{
					ai.Turn();
				}
			}
		}

		/// <summary>
		/// 駒に付ける AI. force でなければプレイヤーが動かすので持たない.
		/// </summary>
		protected virtual UnitAI CreateUnitAI(Unit unit, bool force)
		{
			return force ? new UnitAI_Enemy(unit) : null;
		}
	}
}
