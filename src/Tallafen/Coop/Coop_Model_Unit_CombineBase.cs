/*
 * Co-op packet model for a combine base, tagged with its packet type when constructed.
 */
namespace Tallafen.Coop { 
public class Coop_Model_Unit_CombineBase : Coop_Model_Base{

	public string combineId;
	//合成後のキャラクターの関連ID
	public int[] relationUnitIds;

	public Coop_Model_Unit_CombineBase(){
		packet_type = PACKET_TYPE.UNIT_COMBAINE_BASE;
	}

}

}
