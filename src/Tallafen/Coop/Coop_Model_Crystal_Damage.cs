/*
 * Packet model tagged CRYSTAL_DAMAGE in its constructor; it carries no fields of its own.
 */
using UnityEngine;

namespace Tallafen.Coop
{
	/// <summary>
	/// 水晶へのダメージ. 種別だけで中身は持たない.
	/// </summary>
	public class Coop_Model_Crystal_Damage : Coop_Model_Base
	{
		public Coop_Model_Crystal_Damage()
		{
			packet_type = PACKET_TYPE.CRYSTAL_DAMAGE;
		}
	}
}
