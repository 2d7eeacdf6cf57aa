/*
 * Sends co-op packets to a handler registered for each packet type. HandleCoopEvent returns true
 * only when a non-null handler exists and ran, so callers can tell whether this object handled the
 * packet.
 */
using System;
using System.Collections.Generic;
using Tallafen.Battle;
using Tallafen.Coop;

namespace Tallafen.Battle.Coop
{
    public class CoopObject_Unit : CoopObjectAbstract
    {
        private Dictionary<PACKET_TYPE, Action<Coop_Model_Base>> m_EventMap = new Dictionary<PACKET_TYPE, Action<Coop_Model_Base>>();
        public override bool HandleCoopEvent(Coop_Model_Base model)
        {
            if (!m_EventMap.ContainsKey(model.packet_type)) return false;
            var e = m_EventMap[model.packet_type];
            if (e == null) return false;
            e(model);
            return true;
        }

        public void AddEvent(PACKET_TYPE type, Action<Coop_Model_Base> action)
        {
            // The first handler for a type is kept. Replacing it needs RemoveEvent first, since a
            // second AddEvent is ignored.
            if (!m_EventMap.ContainsKey(type)) m_EventMap.Add(type, action);
        }

        public void RemoveEvent(PACKET_TYPE type)
        {
            if (m_EventMap.ContainsKey(type)) m_EventMap.Remove(type);
        }
    }
}
