/*
 * Damage packet tagged UNIT_DAMAGE, carrying target and attacker IDs, the amount, start and end
 * positions, and a combine-skill flag.
 */
using UnityEngine;

namespace Tallafen.Coop
{
	/// <summary>
	/// ゴーレムが与えたダメージ. targetId は受けた側の id (ユニットか水晶).
	/// </summary>
	public class Coop_Model_Unit_Damage : Coop_Model_Base
	{
		public int targetId;
		public float damage;
		public Vector2 position_from;
		public Vector2 position_to;
		public int attackerId;
		public bool isCombineSkill;

		public Coop_Model_Unit_Damage()
		{
			packet_type = PACKET_TYPE.UNIT_DAMAGE;
		}
	}
}
