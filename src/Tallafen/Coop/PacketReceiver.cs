/*
 * A Unity component keeps received co-op packets in a list and removes used ones later. Callers
 * queue packets for deletion, and the next Update removes them. While deletions are pending,
 * packets returns an empty list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Tallafen.Coop
{
	[System.Serializable]
	public class PacketReceiver : MonoBehaviour {
		private bool m_EraseWaiting = false;

		[SerializeField]
		List<Coop_Model_Base> m_packets = new List<Coop_Model_Base> ();
		public List<Coop_Model_Base> packets{
			get{
				if (m_EraseWaiting) {
					return new List<Coop_Model_Base>();
				}
				return m_packets;
			}
		}

		[SerializeField]
		public Queue<Coop_Model_Base> m_reserved_delete = new Queue<Coop_Model_Base>();

		public void Set(Coop_Model_Base packet){
			m_packets.Add (packet);
		}

		public void AddDeleteQueue(Coop_Model_Base model){
			m_reserved_delete.Enqueue (model);
			m_EraseWaiting = true;
		}

		void Update(){
			EraseUsedPacket ();
		}

		void EraseUsedPacket(){
			// Remove drops only the first equal entry, so a packet added twice needs two
			// deletions.
			foreach (Coop_Model_Base model in m_reserved_delete) {
				m_packets.Remove (model);
			}
			m_reserved_delete.Clear ();

			m_EraseWaiting = false;
		}

		public void EraseAllPackets(){
			m_packets.Clear ();
			m_reserved_delete.Clear ();
		}
	}
}
