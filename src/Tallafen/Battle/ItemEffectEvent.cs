/*
 * Base for item effect behaviours. ItemEffect calls OnInit with the item data before the lifecycle
 * hooks; the hooks do nothing here and subclasses override them.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class ItemEffectEvent
    {
        public ItemEffectEvent()
        {
        }

        public ItemEffectEvent(ItemEffectEvent that)
        {
        }

        private BattleController m_battleController;
        /// <summary>
        /// The controller is found by the GameObject name "BattleController" on first use and then
        /// cached; the search runs again only while the cached value is null.
        /// </summary>
        public BattleController battleController
        {
            get
            {
                if (m_battleController == null)
                    m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
                return m_battleController;
            }
        }

        protected ItemData m_ItemData;

        public virtual void OnInit(ItemData itemData)
        {
            m_ItemData = itemData;
        }
        public virtual void OnEnter()
        {
        }

        public virtual void OnTurn()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void OnAdd(Unit unit)
        {
        }

        public virtual object Clone()
        {
            return new ItemEffectEvent(this);
        }
    }
}
