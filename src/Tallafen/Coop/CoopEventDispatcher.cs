using UnityEngine;

namespace Tallafen.Coop
{
	// 受信したPacketからイベント生成
	public class CoopEventDispatcher : MonoBehaviour {

		CoopObjectAbstract owner;

		void OnEnable()
		{
			owner = this.GetComponent<CoopObjectAbstract>( );
		}

		// Use this for initialization
		void Start () {
		}
	
		// Update is called once per frame
		void Update () {
			// Handled packets are queued for removal instead of removed here, so the collection is
			// not changed during the loop.
			foreach( Coop_Model_Base packet in owner.PacketReceiver.packets )
			{
				if( owner.HandleCoopEvent( packet ) )
				{
					owner.PacketReceiver.AddDeleteQueue( packet );
				}
			}
		}
	}
}
