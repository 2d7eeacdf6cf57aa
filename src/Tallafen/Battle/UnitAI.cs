using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// ユニットごとのAI. プレイヤーが指示していない (auto の) 間, 毎ターン Auto で行き先を決める.
	/// </summary>
	public class UnitAI
	{
		protected Unit m_CurrentUnit;

		public UnitAI(Unit u)
		{
			m_CurrentUnit = u;
		}

		public Unit CurrentUnit
		{
			get { return m_CurrentUnit; }
		}

		protected BattleController battleController
		{
			get { return Singleton<BattleController>.I; }
		}

		public void Turn()
		{
			if (m_CurrentUnit == null || !m_CurrentUnit.inField)
			{
				return;
			}
			if (m_CurrentUnit.auto || m_CurrentUnit.targetObject == null)
			{
				Auto();
			}
		}

		public virtual void Auto()
		{
		}

		/// <summary>
		/// 出撃位置を決める. 決めたら true.
		/// </summary>
		public virtual bool Appear()
		{
			return false;
		}
	}
}
