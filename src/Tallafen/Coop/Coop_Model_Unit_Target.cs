/*
 * Packet tagged UNIT_TARGET that carries the attack target's ID.
 */
using UnityEngine;

namespace Tallafen.Coop
{
	/// <summary>
	/// ゴーレムの攻撃対象.
	/// </summary>
	public class Coop_Model_Unit_Target : Coop_Model_Base
	{
		public int targetId;

		public Coop_Model_Unit_Target()
		{
			packet_type = PACKET_TYPE.UNIT_TARGET;
		}
	}
}
