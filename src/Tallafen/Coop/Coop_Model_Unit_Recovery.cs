/*
 * Packet tagged UNIT_RECOVERY that carries the recovered amount and the resulting HP.
 */
using UnityEngine;

namespace Tallafen.Coop
{
	/// <summary>
	/// ゴーレムの回復量と回復後のHP.
	/// </summary>
	public class Coop_Model_Unit_Recovery : Coop_Model_Base
	{
		public int value;
		public int hp;

		public Coop_Model_Unit_Recovery()
		{
			packet_type = PACKET_TYPE.UNIT_RECOVERY;
		}
	}
}
