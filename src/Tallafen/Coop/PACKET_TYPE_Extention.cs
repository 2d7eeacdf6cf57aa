/*
 * Maps a PACKET_TYPE to the Coop_Model_* class that carries it, as a Type object, for code that
 * must pick the concrete class from a packet's type code. REGISTER maps to Coop_Model_Base through
 * its own case. Every type with no case, CANCEL_BATTLE_PREPARE among them, reaches the default and
 * also gets Coop_Model_Base, which holds only header fields. The extension class is internal, so
 * only its own assembly can call it.
 */
using System;
namespace Tallafen.Coop
{
    internal static class PACKET_TYPE_Extention
    {
        /* PACKET_TYPEから、型を探すExtention */
        public static Type GetModelType(this PACKET_TYPE type)
        {
            switch (type)
            {
                // ACK has a case even though Coop_Model_ACK's constructor does not set this type;
                // the mapping goes by type code, not by what the class sets.
                case PACKET_TYPE.ACK:
                    return typeof(Coop_Model_ACK);

                case PACKET_TYPE.DISCONNECT:
                    return typeof(Coop_Model_Disconnect);

                // Maps to the base class itself, so a REGISTER packet is read with only the header
                // fields.
                case PACKET_TYPE.REGISTER:
                    return typeof(Coop_Model_Base);

                case PACKET_TYPE.ROOM_JOIN:
                    return typeof(Coop_Model_Room_Join);

                case PACKET_TYPE.ROOM_LEAVE:
                    return typeof(Coop_Model_Room_Leave);

                case PACKET_TYPE.ROOM_DECK:
                    return typeof(Coop_Model_Room_Deck);

                case PACKET_TYPE.START_STAGE_SELECT:
                    return typeof(Coop_Model_Start_Stage_Select);

                case PACKET_TYPE.STAGE_SELECTED:
                    return typeof(Coop_Model_Stage_Selected);

                case PACKET_TYPE.SEND_REMAIN_TIME:
                    return typeof(Coop_Model_Send_Remain_Time);

                case PACKET_TYPE.MOVE_PREPARE_BATTLE:
                    return typeof(Coop_Model_Move_Prepare_Battle);

                case PACKET_TYPE.UPDATE_POSITION:
                    return typeof(Coop_Model_Update_Position);

                case PACKET_TYPE.BATTLE_PREPARE:
                    return typeof(Coop_Model_Battle_Prepare);

                case PACKET_TYPE.BATTLE_START:
                    return typeof(Coop_Model_Battle_Start);

                case PACKET_TYPE.BATTLE_SORTIE_PREPARE:
                    return typeof(Coop_Model_Battle_Sortie_Prepare);

                case PACKET_TYPE.BATTLE_SORTIE:
                    return typeof(Coop_Model_Battle_Sortie);

                case PACKET_TYPE.BATTLE_TURN_SYNC:
                    return typeof(Coop_Model_Battle_Turn_Sync);

                case PACKET_TYPE.ENEMY_APPEARANCE:
                    return typeof(Coop_Model_Enemy_Appearance);

                case PACKET_TYPE.UNITS_MOVE_TO:
                    return typeof(Coop_Model_Units_MoveTo);

                case PACKET_TYPE.BATTLE_INFO_SYNC:
                    return typeof(Coop_Model_Battle_Info_Sync);

                case PACKET_TYPE.UNIT_TARGET:
                    return typeof(Coop_Model_Unit_Target);

                case PACKET_TYPE.UNIT_MOVE_TO:
                    return typeof(Coop_Model_Unit_MoveTo);

                case PACKET_TYPE.UNIT_APPEAR:
                    return typeof(Coop_Model_Unit_Appear);

                case PACKET_TYPE.UNIT_DEAD:
                    return typeof(Coop_Model_Unit_Dead);

                case PACKET_TYPE.UNIT_HP:
                    return typeof(Coop_Model_Unit_Hp);

                case PACKET_TYPE.UNIT_DAMAGE:
                    return typeof(Coop_Model_Unit_Damage);

                case PACKET_TYPE.UNIT_RECOVERY:
                    return typeof(Coop_Model_Unit_Recovery);

                case PACKET_TYPE.UNIT_SKILL:
                    return typeof(Coop_Model_Unit_Skill);

                case PACKET_TYPE.UNIT_SKILL_MOTION:
                    return typeof(Coop_Model_Unit_Skill_Motion);

                case PACKET_TYPE.UNIT_COMBAINE:
                    return typeof(Coop_Model_Unit_Combine);

                case PACKET_TYPE.UNIT_COMBAINE_BASE:
                    return typeof(Coop_Model_Unit_CombineBase);

                case PACKET_TYPE.CRYSTAL_DAMAGE:
                    return typeof(Coop_Model_Crystal_Damage);

                case PACKET_TYPE.CRYSTAL_DOMINATION:
                    return typeof(Coop_Model_Crystal_Domination);

                // Also reached by ints with no named member, since packet_type casts any int: a
                // code of 9999 maps to Coop_Model_Base. A new payload class needs its own case
                // above, or its code lands here.
                default:
                    return typeof(Coop_Model_Base);
            }
        }
    }
}
