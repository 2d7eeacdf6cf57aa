/*
 * Dispatches received co-op packets to handlers registered per packet type. Registration keeps the
 * first handler for a type until RemoveEvent clears it. HandleCoopEvent returns true only when a
 * non-null handler ran, so the caller can fall back otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Tallafen.Coop;

namespace Tallafen.Battle.Coop
{
    public class CoopObject_Crystal : CoopObjectAbstract
    {
        Dictionary<PACKET_TYPE, Action<Coop_Model_Base>> m_EventMap = new Dictionary<PACKET_TYPE, Action<Coop_Model_Base>>();

        public CoopObject_Crystal()
        {
        }

        // 受け取りパケットのイベント登録
        public void AddEvent(PACKET_TYPE type, Action<Coop_Model_Base> action)
        {
            // A second AddEvent for the same type is silently dropped, so to replace a handler,
            // remove it first.
            if (m_EventMap.ContainsKey(type) == false)
            {
                m_EventMap.Add(type, action);
            }
        }

        // 受け取りパケットのイベント削除
        public void RemoveEvent(PACKET_TYPE type)
        {
            if (m_EventMap.ContainsKey(type))
            {
                m_EventMap.Remove(type);
            }
        }

        // 受け取ったイベントの処理
        public override bool HandleCoopEvent(Coop_Model_Base model)
        {
            if (m_EventMap.ContainsKey(model.packet_type))
            {
                Action<Coop_Model_Base> action = m_EventMap[model.packet_type];
                if (action != null)
                {
                    action(model);
                    return true;
                }
            }

            return false;
        }
    }
}
