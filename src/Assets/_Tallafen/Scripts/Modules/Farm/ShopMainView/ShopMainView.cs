/*
 * Runs the shop's main page: a scrolling slide frame holding one board per farm item type plus the
 * mole weapon board, a title and a challenge board. Init builds everything hidden and registers
 * the view for slide events. The controller then fills the boards with SetItem and the mole
 * methods, and calls Show or Hide. Boards report touch start and end, while OnMove adds up finger
 * travel. OnTouchEnd treats the pair as a tap only when both name the same board and the travel
 * stays small. It then applies the tutorial limits and hands the selection to ShopController after
 * a short delay.
 */
namespace Tallafen.Farm
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ShopMainView : MonoBehaviour, Tallafen.Common.ISlideEventReceiver
    {
        [SerializeField]
        private GameObject m_MainItemPrefab;
        /// <summary>
        /// Filled in Init with one board per key of m_MainItemPosDict. Looking up any other type
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<FarmItem.ItemType, MainItem> m_MainItemDict;
        private Dictionary<FarmItem.ItemType, Vector3> m_MainItemPosDict;

        [SerializeField]
        private GameObject m_MainItemMoleWeaponPrefab;
        private MainItemMoleWeapon m_MoleWeapon;

        [SerializeField]
        private GameObject m_SlideFramePrefab;
        private Tallafen.Common.SlideFrame m_SlideFrame;

        private ShopController m_Controller;
        /// <summary>
        /// Local offset passed to the slide frame, and also used to work out the slide range.
        /// </summary>
        private readonly float SLIDE_ORIGIN = -490f;
        private readonly Vector3 MOLE_WEAPON_POS = new Vector3(0, -750f, 0);

        /// <summary>
        /// SOIL, FERTILIZER and WATER are cast to and from FarmItem.ItemType by number, so they
        /// must keep that enum's values. MOLE_WEAPON and NONE exist only here.
        /// </summary>
        private enum MainItemType
        {
            SOIL = 1,
            FERTILIZER = 2,
            WATER = 3,
            MOLE_WEAPON = 4,
            NONE,
        }
        /// <summary>
        /// The board whose touch began, or NONE. m_TouchMove is the finger travel since that start,
        /// with each axis summed as an absolute value.
        /// </summary>
        private MainItemType m_TouchItemType = MainItemType.NONE;
        private Vector2 m_TouchMove = Vector2.zero;

        [SerializeField]
        private GameObject m_TitlePrefab;
        private ShopTitle m_Title;


        private ArugiraChallenge m_ArugiraChallenge;

        public ShopController ShopController
        {
            get { return m_Controller; }
        }

        public Transform ArugiraChallengeTrans
        {
            get { return m_ArugiraChallenge.transform; }
        }

        public Transform MainItemTrans(FarmItem.ItemType type)
        {
            return m_MainItemDict[type].transform;
        }

        /// <summary>
        /// Runs when the component is created, so both dictionaries exist before Init. The three
        /// positions sit 200 units apart.
        /// </summary>
        public ShopMainView()
        {
            m_MainItemDict = new Dictionary<FarmItem.ItemType, MainItem>();
            m_MainItemPosDict = new Dictionary<FarmItem.ItemType, Vector3>()
            {
                { FarmItem.ItemType.SOIL, new Vector3(0, -150f, 0) },
                { FarmItem.ItemType.FERTILIZER, new Vector3(0, -350f, 0) },
                { FarmItem.ItemType.WATER, new Vector3(0, -550f, 0) }
            };
        }

        /// <summary>
        /// Builds the boards on the slide frame, soil to water at their fixed positions and the
        /// mole weapon 200 units below water, then the title and the challenge board. Everything
        /// starts hidden until Show.
        /// </summary>
        public void Init(ShopController controller)
        {
            m_Controller = controller;

            GameObject slideFrame = Instantiate(m_SlideFramePrefab) as GameObject;
            slideFrame.transform.parent = transform;
            slideFrame.transform.localPosition = Vector3.zero;
            m_SlideFrame = slideFrame.GetComponent<Tallafen.Common.SlideFrame>();
            m_SlideFrame.Init(SLIDE_ORIGIN);
            m_SlideFrame.setArrowUpPosition(-200f);
            m_SlideFrame.setArrowDownPosition(-1095f);
            // The frame scrolls until the bottom edge of the mole board (100 below its centre)
            // reaches the lower arrow, as in the other shop lists.
            m_SlideFrame.SetSlideRange(-1095f - (SLIDE_ORIGIN + MOLE_WEAPON_POS.y - 100f));
            // With the numbers above, the range is -1095 - (-490 - 750 - 100) = 245. Sliding stays
            // off until Show.
            m_SlideFrame.SetEnable(false);

            foreach (KeyValuePair<FarmItem.ItemType, Vector3> pair in m_MainItemPosDict)
            {
                GameObject obj = Instantiate(m_MainItemPrefab) as GameObject;
                obj.transform.parent = m_SlideFrame.OriginTrans;
                obj.name = pair.Key.ToString();
                MainItem item = obj.GetComponent<MainItem>();
                item.Init(this, pair.Key, pair.Value);
                m_MainItemDict.Add(pair.Key, item);
            }

            GameObject moleWeapon = Instantiate(m_MainItemMoleWeaponPrefab) as GameObject;
            moleWeapon.transform.parent = m_SlideFrame.OriginTrans;
            moleWeapon.name = "MOLE_WEAPON";
            m_MoleWeapon = moleWeapon.GetComponent<MainItemMoleWeapon>();
            m_MoleWeapon.Init(this, MOLE_WEAPON_POS);

            GameObject title = Instantiate(m_TitlePrefab) as GameObject;
            title.transform.parent = transform;
            m_Title = title.GetComponent<ShopTitle>();
            m_Title.Init(m_Controller.ShopView.Camera);

            m_ArugiraChallenge = transform.FindChild("ArugiraChallenge").GetComponent<ArugiraChallenge>();
            m_ArugiraChallenge.Init(this);

            m_Controller.ShopView.FarmController.UiController.AddSlideEventReceiver(this);
        }

        /// <summary>
        /// The UI controller may already be gone when this view is destroyed, so the receiver is
        /// removed only if an instance still exists.
        /// </summary>
        private void OnDestroy()
        {
            var ctr = Tallafen.Common.UiController.GetInstanceIfPossible();
            if (ctr != null) { ctr.RemoveSlideEventReceiver(this); }
        }

        /// <summary>
        /// The price goes in before freshness, because SetFreshness decides the refresh button's
        /// state from the stored price and the player's mana.
        /// </summary>
        public void SetItem(FarmItem item)
        {
            m_MainItemDict[item.HomeItemType].SetIcon(item.AtlasId, item.TextureName);
            m_MainItemDict[item.HomeItemType].SetItemName(item.ItemName);
            m_MainItemDict[item.HomeItemType].SetRefreshPrice(item.RefreshPrice);
            m_MainItemDict[item.HomeItemType].SetFreshness(item.Condition);
        }

        public void SetMoleItem(MoleItem item)
        {
            m_MoleWeapon.SetWeapon(item);
        }

        public void RemoveMoleItem()
        {
            m_MoleWeapon.RemoveWeapon();
        }

        /// <summary>
        /// Resets the scroll, then staggers the entries 0.08 seconds apart. The title shows at
        /// once, soil at 0.08 with the page sound, then fertilizer, water, and the mole board at
        /// 0.32. The challenge board waits for the centre frame's MoveTo(120) callback.
        /// </summary>
        public void Show()
        {
            m_SlideFrame.SetEnable(true);
            m_SlideFrame.ResetPosition();

            m_Controller.CenterFrame.MoveTo(120f, () =>
            {
                m_ArugiraChallenge.Show(isAnim: true);
            });
            m_Title.Show(isAnim: true);

            Util.SetTimeout(() =>
            {
                App.PlaySound("PAGE");
                m_MainItemDict[FarmItem.ItemType.SOIL].Show(true);
            }, 0.08f);

            Util.SetTimeout(() =>
            {
                m_MainItemDict[FarmItem.ItemType.FERTILIZER].Show(true);
            }, 0.16f);

            Util.SetTimeout(() =>
            {
                m_MainItemDict[FarmItem.ItemType.WATER].Show(true);
            }, 0.24f);

            Util.SetTimeout(() =>
            {
                m_MoleWeapon.Show(isAnim: true);
            }, 0.32f);
        }

        /// <summary>
        /// The callback runs only after the challenge board hides without animation and the centre
        /// frame finishes hiding. The other parts hide with isAnim at the same time.
        /// </summary>
        public void Hide(bool isAnim, System.Action callback)
        {
            m_SlideFrame.SetEnable(false);

            m_ArugiraChallenge.Hide(false, () =>
            {
                m_Controller.CenterFrame.Hide(callback);
            });

            m_Title.Hide(isAnim);

            foreach (var item in m_MainItemDict.Values)
            {
                item.Hide(isAnim);
            }

            m_MoleWeapon.Hide(isAnim);
        }

        public void SetMoleItemRemainingTime(System.TimeSpan span)
        {
            m_MoleWeapon.SetRemainingTime(span);
        }

        /// <summary>
        /// Records which board was pressed and clears the travel counter, starting a new tap
        /// candidate.
        /// </summary>
        public void OnTouchItemStart(FarmItem.ItemType type)
        {
            m_TouchItemType = (MainItemType)type;
            m_TouchMove = Vector2.zero;
        }

        public void OnTouchItemEnd(FarmItem.ItemType type)
        {
            OnTouchEnd((MainItemType)type);
        }

        public void OnTouchRefreshButton(FarmItem.ItemType type)
        {
            m_Controller.RefreshInUseItem(type);
        }

        public void OnTouchMoleButtonStart()
        {
            m_TouchItemType = MainItemType.MOLE_WEAPON;
            m_TouchMove = Vector2.zero;
        }

        public void OnTouchMoleButtonEnd()
        {
            OnTouchEnd(MainItemType.MOLE_WEAPON);
        }

        private void OnTouchEnd(MainItemType type)
        {
            if (m_TouchItemType != type)
            {
                m_TouchItemType = MainItemType.NONE;
                m_TouchMove = Vector2.zero;
                return;
            }

            m_TouchItemType = MainItemType.NONE;

            // Summed travel over 50 means the finger scrolled rather than tapped. For example, 30
            // across and 25 down gives 55, and nothing is selected.
            if (m_TouchMove.x + m_TouchMove.y > 50f)
            {
                m_TouchMove = Vector2.zero;
                return;
            }
            m_TouchMove = Vector2.zero;

            // 北海道畑強化チュートリアル中はお手入れは触れない
            if (m_Controller.ShopView.FarmController.IsArugiraChallengeTutorial == true) { return; }

            // 作物収穫・商品購入チュートリアル中は土のお手入れのみ触れる
            if (m_Controller.ShopView.FarmController.IsHarvestAndPurchaseTutorial == true)
            {
                // During the harvest tutorial only soil passes. It notifies the farm controller
                // and then carries on to the normal selection below.
                if (type != MainItemType.SOIL) { return; }

                m_Controller.ShopView.FarmController.OnTouchSoil();
            }

            if (type == MainItemType.MOLE_WEAPON)
            {
                m_MoleWeapon.PlayTouchAnim();
            }
            else
            {
                m_MainItemDict[(FarmItem.ItemType)type].PlayTouchAnim();
            }
            // The 0.1 second delay lets the press animation start before the controller acts on
            // the selection.
            Util.SetTimeout(() =>
            {
                if (type == MainItemType.MOLE_WEAPON)
                {
                    m_Controller.SelectMainMoleItem();
                }
                else
                {
                    m_Controller.SelectMainItem((FarmItem.ItemType)type);
                }
            }, 0.1f);
        }

        /// <summary>
        /// While the challenge tutorial runs, the tap goes through only if OnChangeChallengeEvent
        /// accepts TOUCH_CHALLENGE. When it goes through, the press clip plays and the controller
        /// is told 0.1 seconds later.
        /// </summary>
        public void OnTouchArugiraChallenge()
        {
            // 作物収穫・商品購入チュートリアル中は土のお手入れのみ触れる
            if (m_Controller.ShopView.FarmController.IsHarvestAndPurchaseTutorial == true) { return; }

            // 北海道畑強化チュートリアル中はボタンタップイベント以外触れない
            if ((m_Controller.ShopView.FarmController.IsArugiraChallengeTutorial == true) &&
                (m_Controller.ShopView.FarmController.OnChangeChallengeEvent(TutorialController.ChallengeEvent.TOUCH_CHALLENGE) == false))
            {
                return;
            }

            m_ArugiraChallenge.PlayTouchAnim();
            Util.SetTimeout(() =>
            {
                m_Controller.SelectArugiraChallenge();
            }, 0.1f);
        }

        /// <summary>
        /// Travel is counted while any board is pressed, even during the farm tutorial, when the
        /// frame itself does not scroll.
        /// </summary>
        public void OnMove(Vector2 move)
        {
            if (m_TouchItemType != MainItemType.NONE)
            {
                m_TouchMove += new Vector2(Mathf.Abs(move.x), Mathf.Abs(move.y));
            }

            if (m_Controller.ShopView.FarmController.IsFarmTutorial == true) { return; }
            m_SlideFrame.Move(move.y);
        }

        /// <summary>
        /// Hands this component to the slide event system as its object.
        /// </summary>
        public Object GetObject()
        {
            return this;
        }
    }
}
