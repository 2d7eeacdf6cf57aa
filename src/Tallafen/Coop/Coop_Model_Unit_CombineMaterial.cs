/*
 * Co-op packet model for combine material; it only sets its packet type.
 */
namespace Tallafen.Coop { 
public class Coop_Model_Unit_CombineMaterial : Coop_Model_Base{

	public Coop_Model_Unit_CombineMaterial(){
		packet_type = PACKET_TYPE.UNIT_COMBAINE_MATERIAL;
	}

}

}
