/*
 * Spawn rule for one enemy, filled from JSON by SetJsonData; the four enum-typed settings arrive
 * as integers and are cast after reading.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// 敵の出現データ. m_appearCond が満たされると m_appearPointCond の場所に m_appearType の敵が出る.
	/// </summary>
	[System.Serializable]
	public class EnemyAppearanceData
	{
		public int m_id;
		public int m_wave;
		public AppearCondition m_appearCond;
		public int m_appearCondParam;
		public AppearPointCondition m_appearPointCond;
		/// <summary>出現数 (DominateCrystals では状態の秒数).</summary>
		public int m_appearPointParam;
		public AppearType m_appearType;
		public Unit.Type m_golemType;
		/// <summary>
		/// SetJsonData never writes this flag.
		/// </summary>
		public bool m_appeard;

		public void SetJsonData(JSONInStream s)
		{
			// The raw integers for the four enum fields are read into these locals and cast below.
			int cond, pointCond, type, golemType;
			s.Content("id", out m_id)
			 .Content("wave", out m_wave)
			 .Content("appearCond", out cond)
			 .Content("appearCondParam", out m_appearCondParam)
			 .Content("appearPointCond", out pointCond)
			 .Content("appearPointParam", out m_appearPointParam)
			 .Content("appearType", out type)
			 .Content("golemType", out golemType);
			// The casts do not check range, so an integer with no named member is kept as that
			// value.
			m_appearCond = (AppearCondition)cond;
			m_appearPointCond = (AppearPointCondition)pointCond;
			m_appearType = (AppearType)type;
			m_golemType = (Unit.Type)golemType;
		}
	}
}
