/*
 * Packet tagged UNIT_HP that carries a single integer HP value.
 */
using UnityEngine;

namespace Tallafen.Coop
{
	/// <summary>
	/// ゴーレムのHP.
	/// </summary>
	public class Coop_Model_Unit_Hp : Coop_Model_Base
	{
		public int value;

		public Coop_Model_Unit_Hp()
		{
			packet_type = PACKET_TYPE.UNIT_HP;
		}
	}
}
