/*
 * Builds and drives a scrolling list of mole items inside a SlideFrame. Init creates the frame,
 * registers this view for slide events with the UI controller (OnDestroy removes it) and hides
 * everything. SetItemList and SetItem create one row per item id the first time that id appears,
 * stacked 200 units apart, and refresh its texts plus either the remaining time or the cost. Show
 * sizes the scroll range and restores the saved position. The touch callbacks and OnMove together
 * tell a tap from a drag, and a tap selects the item through the ShopController after a short
 * delay.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class SelectMoleItemView : MonoBehaviour, ISlideEventReceiver
    {

        [SerializeField]
        private GameObject m_SlideFramePrefab;
        private SlideFrame m_SlideFrame;

        [SerializeField]
        private GameObject m_SelectMoleItemPrefab;

        /// <summary>
        /// Keyed by item id. The number of entries at insertion time sets each row's vertical slot,
        /// and nothing here removes or reorders rows.
        /// </summary>
        private Dictionary<int, SelectMoleItem> m_SelectMoleItemDict = new Dictionary<int, SelectMoleItem>();

        private readonly float ITEM_HEIGHT = 200f;
        private readonly float SLIDE_ORIGIN = -300f;
        private readonly int DEFAULT_TOUCH_ID = -1;

        /// <summary>
        /// Scroll position saved when an item is tapped or recomputed by ResetSlidePos; the next
        /// Show applies it.
        /// </summary>
        private float m_SlidePos;
        /// <summary>
        /// Id of the row under the current touch, or DEFAULT_TOUCH_ID when no row touch is in
        /// progress.
        /// </summary>
        private int m_TouchItemId;
        /// <summary>
        /// Accumulated absolute movement during the current row touch, compared against a threshold
        /// to tell a tap from a drag.
        /// </summary>
        private Vector2 m_TouchMove = Vector2.zero;

        private ShopController m_Controller;

        public ShopController ShopController { get { return m_Controller; } }

        public void Init(ShopController controller)
        {
            m_Controller = controller;

            GameObject slideFrame = Instantiate(m_SlideFramePrefab) as GameObject;
            slideFrame.transform.parent = transform;
            slideFrame.transform.localPosition = Vector3.zero;
            m_SlideFrame = slideFrame.GetComponent<SlideFrame>();
            m_SlideFrame.Init(SLIDE_ORIGIN);
            m_SlideFrame.SetEnable(false);
            m_SlideFrame.setArrowUpPosition(-200f);
            m_SlideFrame.setArrowDownPosition(-1095f);

            m_Controller.ShopView.FarmController.UiController.AddSlideEventReceiver(this);

            // On first Init the dictionary is empty, so this only disables the frame.
            Hide(false);
            m_SlidePos = SLIDE_ORIGIN;
            m_TouchItemId = DEFAULT_TOUCH_ID;
        }

        void OnDestroy()
        {
            // Every link in the chain is checked, so teardown skips unregistering if any part is
            // null or, for Unity objects, already destroyed.
            if (m_Controller != null && m_Controller.ShopView != null && m_Controller.ShopView.FarmController != null && m_Controller.ShopView.FarmController.UiController != null) {
                m_Controller.ShopView.FarmController.UiController.RemoveSlideEventReceiver(this);
            }
        }

        public void SetItemList(Dictionary<int, MoleItem> itemDict)
        {
            // The flag is cleared first and set again if any item is in use, so after the call it
            // reflects only this list.
            m_Controller.MoleItemInUse = false;
            foreach (MoleItem item in itemDict.Values)
            {
                SetItem(item);
                if(item.IsInUse) {
                    m_Controller.MoleItemInUse = true;
                }
            }
        }

        public void SetItem(MoleItem item)
        {
            MoleItem.ItemType type = item.MoleItemType;
            int id = item.ItemId;

            if (!m_SelectMoleItemDict.ContainsKey(id))
            {
                // The new row's slot is the count before adding. For example, the fourth new item
                // (num 3) is placed at y = -600.
                int num = m_SelectMoleItemDict.Count;
                GameObject obj = Instantiate(m_SelectMoleItemPrefab) as GameObject;
                obj.transform.parent = m_SlideFrame.OriginTrans;
                obj.name = "MOLE_WEAPON_" + id;
                SelectMoleItem moleItem = obj.GetComponent<SelectMoleItem>();
                moleItem.Init(this, id, type, item.LifeTimeHour, Vector3.down * num * ITEM_HEIGHT);
                m_SelectMoleItemDict.Add(id, moleItem);
            }

            // Texts are refreshed for both new and existing rows.
            m_SelectMoleItemDict[id].SetItem(item.ItemName, item.AtlasId, item.TextureName, item.ShortDesc);
            if (item.IsInUse)
            {
                // In-use items show the time left until expiry, measured against the server clock.
                // Other items show a cost: mana for FREE items and cookies for the rest.
                m_SelectMoleItemDict[id].SetTime(item.ExpirationDate.Subtract(m_Controller.ShopView.FarmController.UiController.ServerNow));
            }
            else if (type == MoleItem.ItemType.FREE)
            {
                m_SelectMoleItemDict[id].SetManaCost(item.ManaCost);
            }
            else
            {
                m_SelectMoleItemDict[id].SetManaCost(item.CookieCost);
            }
        }

        public void ResetSlidePos()
        {
            MoleItem item = m_Controller.ShopView.FarmController.GetInUseMoleItem();
            if (item == null)
            {
                m_SlidePos = SLIDE_ORIGIN;
            }
            else
            {
                SelectMoleItem moleItem = m_SelectMoleItemDict[item.ItemId];
                // Rows sit at negative y, so subtracting scrolls further down. A row at y -600
                // gives a slide position of -300 - (-600) = 300. This throws if the in-use item
                // has no row.
                m_SlidePos = SLIDE_ORIGIN - moleItem.transform.localPosition.y;
            }
        }

        public void Show()
        {
            int num = m_SelectMoleItemDict.Count;
            // Up to four rows show without scrolling. With six items the range is (6-4)*200-100 =
            // 300, and any saved position above -300+300 = 0 is clamped to 0.
            if (num > 4)
            {
                float range = (num - 4) * ITEM_HEIGHT - 100f;
                m_SlideFrame.SetSlideRange(range);
                if (SLIDE_ORIGIN + range < m_SlidePos)
                {
                    m_SlideFrame.SetPosition(SLIDE_ORIGIN + range);
                }
                else
                {
                    m_SlideFrame.SetPosition(m_SlidePos);
                }
            }
            else
            {
                m_SlideFrame.SetSlideRange(0);
                m_SlideFrame.ResetPosition();
            }

            m_SlideFrame.SetEnable(true);
            App.PlaySound("PAGE", 1, false);

            foreach (SelectMoleItem item in m_SelectMoleItemDict.Values)
            {
                item.Show(true);
            }
        }

        public void Hide(bool isAnim)
        {

            m_SlideFrame.SetEnable(false);

            foreach (SelectMoleItem item in m_SelectMoleItemDict.Values)
            {
                item.Hide(isAnim);
            }
        }


        public void OnTouchItemStart(int id)
        {
            m_TouchItemId = id;
            m_TouchMove = Vector2.zero;
        }

        public void OnTouchItemEnd(int id)
        {
            // A release on a different row from the one pressed cancels the tap.
            if (m_TouchItemId != id)
            {
                m_TouchItemId = DEFAULT_TOUCH_ID;
                m_TouchMove = Vector2.zero;
                return;
            }

            m_TouchItemId = DEFAULT_TOUCH_ID;

            // If the accumulated |x| plus |y| movement exceeds 50, the touch counts as a drag and
            // selects nothing.
            if (m_TouchMove.x + m_TouchMove.y > 50f)
            {
                m_TouchMove = Vector2.zero;
                return;
            }

            m_TouchMove = Vector2.zero;

            m_SelectMoleItemDict[id].PlayTouchAnim();
            // After 0.1 s the current scroll position is saved for the next Show, and the
            // controller switches to the mole change screen.
            Util.SetTimeout(() =>
            {
                m_SlidePos = m_SlideFrame.GetPosition();
                m_Controller.SelectMoleItem(id);
            }, 0.1f);
        }

        public void OnMove(Vector2 move)
        {
            // Every move scrolls the frame vertically, whether or not a row is being touched.
            m_SlideFrame.Move(move.y);

            if (m_TouchItemId != DEFAULT_TOUCH_ID)
            {
                m_TouchMove += new Vector2(Mathf.Abs(move.x), Mathf.Abs(move.y));
            }
        }

        public UnityEngine.Object GetObject()
        {
            return this;
        }
    }
}
