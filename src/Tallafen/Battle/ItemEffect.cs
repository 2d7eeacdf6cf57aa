/*
 * Wraps one item's ItemData as a battle effect. OnInit looks up the item id in m_Events, creates
 * that event type and hands it the ItemData. The OnEnter, OnTurn, OnExit and OnAdd hooks are
 * forwarded to that event. CurrentParamater must be set before OnInit. For an id with no entry the
 * event stays null, and every hook does nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class ItemEffect : IProduct
    {
        /// <summary>
        /// Maps an item id to the ItemEffectEvent subclass that implements it;
        /// Activator.CreateInstance needs each type to have a public parameterless constructor.
        /// </summary>
        protected Dictionary<int, Type> m_Events = new Dictionary<int, Type>()
        {
            {  1, typeof(ItemEffectEvent_HpUp) },
            {  2, typeof(ItemEffectEvent_AtkUp) },
            {  3, typeof(ItemEffectEvent_SpdUp) },
            {  4, typeof(ItemEffectEvent_StickAtkUp) },
            {  5, typeof(ItemEffectEvent_AllStatusUp) },
            {  6, typeof(ItemEffectEvent_CombineGaugeUp) },
            {  7, typeof(ItemEffectEvent_AtkDown) },
        };

        public IParamater CurrentParamater
        {
            get
            {
                return m_Paramater;
            }
            set
            {
                // The value must be a Paramater; any other IParamater makes the cast throw
                // InvalidCastException.
                m_Paramater = (Paramater)value;
            }
        }

        Paramater m_Paramater;
        ItemEffectEvent m_Event;

        public void OnInit()
        {
            if(m_Events.ContainsKey(m_Paramater.Id))
            {
                m_Event = (ItemEffectEvent)Activator.CreateInstance(m_Events[m_Paramater.Id]);
                m_Event.OnInit(m_Paramater.ItemData);
            }
        }
        
        public void OnEnter()
        {
            if (m_Event != null)
            {
                m_Event.OnEnter();
            }
        }

        public void OnTurn()
        {
            if (m_Event != null)
            {
                m_Event.OnTurn();
            }
        }

        public void OnExit()
        {
            if (m_Event != null)
            {
                m_Event.OnExit();
            }
        }

        public void OnAdd(Unit u)
        {
            if (m_Event != null)
            {
                m_Event.OnAdd(u);
            }
        }

        /// <summary>
        /// The argument must be a Paramater. Only ItemData is compared, not Id.
        /// </summary>
        public bool EqualToParamater(IParamater paramater)
        {
            Paramater p = (Paramater)paramater;
            return p.ItemData == m_Paramater.ItemData;
        }

        public class Paramater : IParamater
        {
            /// <summary>
            /// Id is the item id, which OnInit uses as the key into m_Events.
            /// </summary>
            public Paramater(ItemData itemData)
            {
                Id       = itemData.id;
                ItemData = itemData;
            }

            public int Id
            {
                get;
                private set;
            }
            
            public ItemData ItemData
            {
                get;
                private set;
            }
        }

        public ItemEffectEvent GetEvent()
        {
            return m_Event;
        }
    }
}
