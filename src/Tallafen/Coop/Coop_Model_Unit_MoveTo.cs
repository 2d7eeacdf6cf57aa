/*
 * Packet tagged UNIT_MOVE_TO that carries a 2D destination.
 */
using UnityEngine;

namespace Tallafen.Coop
{
	/// <summary>
	/// ゴーレムの移動先.
	/// </summary>
	public class Coop_Model_Unit_MoveTo : Coop_Model_Base
	{
		public Vector2 to;

		public Coop_Model_Unit_MoveTo()
		{
			packet_type = PACKET_TYPE.UNIT_MOVE_TO;
		}
	}
}
