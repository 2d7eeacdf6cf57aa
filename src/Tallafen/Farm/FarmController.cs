/*
 * Runs the farm scene. It builds five screen states, starts a set of startup requests that must
 * all answer before the farm appears, and keeps local copies of farm items, mole items and the
 * storage grow cost in line with server replies. Harvested golems go out in batches: only one
 * harvest request is in flight at a time, and harvests made meanwhile wait in a pending set that
 * is sent when the reply comes back. Each frame the code expires the in-use mole item and passes
 * mouse input down a chain of dispatchers. A TutorialController is created on demand and gates
 * state changes, input and some requests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Farm
{
    /// <summary>
    /// Start registers this instance through NativeSceneManager.SetEventReceiver. OnRestartScene,
    /// OnLeaveScene and the touch handlers further down are the scene-level entry points.
    /// </summary>
    public class FarmController : MonoBehaviour, ISceneEventReceiver
    {
        static public int LOCAL_NOTIFICATION_ID = 10001;

        /// <summary>
        /// Each value keys one state class registered in Start. FARM is the state entered when
        /// startup completes, and it is the target of every forced return in this class.
        /// </summary>
        public enum FarmState
        {
            FARM = 0,
            LAB = 1,
            SHOP = 2,
            STORAGE = 3,
            GALLERY = 4
        }

        /// <summary>
        /// Holds the five states added in Start. Every screen switch, whether immediate or deferred
        /// behind a fade, ends in its Change, and GetCurrentStateNo reads its CurrentStateNo.
        /// </summary>
        protected StateManager<FarmState, FarmController> m_StateManager = new StateManager<FarmState, FarmController>();
        /// <summary>
        /// Items per type, keyed by item id. Only these three types exist as outer keys, so
        /// SetItemData or a lookup for any other type throws KeyNotFoundException. Entries are
        /// replaced or added but never removed.
        /// </summary>
        private Dictionary<FarmItem.ItemType, Dictionary<int, FarmItem>> m_FarmItemListDict = new Dictionary<FarmItem.ItemType, Dictionary<int, FarmItem>>
        {
            { FarmItem.ItemType.SOIL, new Dictionary<int, FarmItem>() },
            { FarmItem.ItemType.WATER, new Dictionary<int, FarmItem>() },
            { FarmItem.ItemType.FERTILIZER, new Dictionary<int, FarmItem>() },
        };
        /// <summary>
        /// In-use item id per type, starting at 0. GetInUseFarmItem looks this id up in the item
        /// table, so before any in-use item has arrived it looks up id 0 there.
        /// </summary>
        private Dictionary<FarmItem.ItemType, int> m_InUseItemIdDict = new Dictionary<FarmItem.ItemType, int>
        {
            { FarmItem.ItemType.SOIL, 0 },
            { FarmItem.ItemType.WATER, 0 },
            { FarmItem.ItemType.FERTILIZER, 0 },
        };
        /// <summary>
        /// Mole items keyed by item id, filled by SetMoleItemData. Entries are replaced or added
        /// and never removed.
        /// </summary>
        private Dictionary<int, MoleItem> m_MoleItemDict = new Dictionary<int, MoleItem>();
        /// <summary>
        /// -1 means no mole item is in use. Update, GetInUseMoleItem and the shop calls all test
        /// for it.
        /// </summary>
        private int m_InUseMoleItemId = -1;
        /// <summary>
        /// default(DateTime) is DateTime.MinValue. Update compares the in-use mole item's
        /// expiration date with it and drops the weapon when they are equal.
        /// </summary>
        private readonly DateTime DATE_DEFAULT = default(DateTime);
        /// <summary>
        /// Set by OnLeaveScene. From then on AjaxRequest still hides its loading indicator but
        /// skips every success and error callback.
        /// </summary>
        private bool m_IsLeaved;

        /// <summary>
        /// During a tutorial only certain target states are allowed, and anything else is dropped
        /// silently. Outside tutorials, switches that involve the shop, and FARM/STORAGE switches
        /// in either direction, happen at once. All other switches wait behind a fade-out.
        /// </summary>
        public void ChangeState(FarmState state)
        {
            // Harvest-and-purchase and Arugira-challenge tutorials both allow FARM, and allow SHOP
            // only while the tutorial waits for the Arugira touch. Either change happens
            // immediately, with no fade.
            if (IsHarvestAndPurchaseTutorial)
            {
                if (state == FarmState.FARM ||
                    (m_TutorialController.IsWaitingForArugiraTouch() && state == FarmState.SHOP))
                {
                    m_StateManager.Change(state);
                }
                return;
            }
            if (IsArugiraChallengeTutorial)
            {
                if (state == FarmState.FARM ||
                    (m_TutorialController.IsWaitingForArugiraTouch() && state == FarmState.SHOP))
                {
                    m_StateManager.Change(state);
                }
                return;
            }
            // The strength-golem harvest tutorial blocks every state change, including a change
            // back to FARM.
            if (IsStrengthGolemHarvestTutorial)
            {
                return;
            }
            // The golem-upgrade tutorial only moves between FARM and LAB, and it always fades
            // first.
            if (IsGolemUpgradeTutorial)
            {
                if (state == FarmState.FARM ||
                    state == FarmState.LAB)
                {
                    m_UiController.FadeOut(delegate()
                    {
                        m_StateManager.Change(state);
                    });
                }
                return;
            }
            // && binds tighter than ||, so this reads as: current or target is SHOP, or
            // FARM→STORAGE, or STORAGE→FARM. For example, GALLERY→SHOP and FARM→STORAGE switch at
            // once, while LAB→GALLERY and FARM→LAB fade.
            if (GetCurrentStateNo() == FarmState.SHOP ||
               state == FarmState.SHOP ||
                GetCurrentStateNo() == FarmState.FARM && state == FarmState.STORAGE ||
                GetCurrentStateNo() == FarmState.STORAGE && state == FarmState.FARM)
            {
                m_StateManager.Change(state);
            }
            else
            {
                // The change runs only in the fade-out callback. Until then GetCurrentStateNo
                // still returns the old state, so checks made during the fade see the previous
                // screen.
                m_UiController.FadeOut(delegate()
                {
                    m_StateManager.Change(state);
                });
            }
        }

        public FarmState GetCurrentStateNo()
        {
            return m_StateManager.CurrentStateNo;
        }

        [SerializeField]
        private FarmView m_FarmView;
        public FarmView FarmView { get { return m_FarmView; } }

        [SerializeField]
        private LabView m_LabView;
        public LabView LabView { get { return m_LabView; } }

        [SerializeField]
        private ShopView m_ShopView;
        public ShopView ShopView { get { return m_ShopView; } }

        [SerializeField]
        private StorageView m_StorageView;
        public StorageView StorageView { get { return m_StorageView; } }
        
        [SerializeField]
        private GalleryView m_GalleryView;
        public GalleryView GalleryView { get { return m_GalleryView; } }

        /// <summary>
        /// Taken from the singleton in Start. The tutorial properties and most methods dereference
        /// it, so they cannot run before Start.
        /// </summary>
        private UiController m_UiController;
        public UiController UiController { get { return m_UiController; } }

        /// <summary>
        /// The setter is public, so the view is assigned from outside. Update routes input to this
        /// view's EventDispatcher and stops early while it is null.
        /// </summary>
        private ViewBase m_CurrentView;
        public ViewBase CurrentView { get { return m_CurrentView; } set { m_CurrentView = value; } }

        [SerializeField]
        private ProductionView m_ProductionView;
        public ProductionView ProductionView { get { return m_ProductionView; } }

        /// <summary>
        /// The guide controller and its dispatcher are set together in
        /// CreateBeginnerGuideController and cleared together in its close callback. While set, the
        /// dispatcher gets input first in Update.
        /// </summary>
        private BeginnerGuideController m_beginnerGuideController;
        private EventDispatcher m_beginnerGuideDispatcher;

        private JSONObject m_GameDataJO;

        private Queue<string> m_SendHarvestJsonStrQueue = new Queue<string>();
        /// <summary>
        /// Golems in the harvest request now in flight. A non-empty set means a request is
        /// outstanding. Being a HashSet, adding the same golem twice has no effect.
        /// </summary>
        private HashSet<CropGolem> m_SendingHarvestedGolemTable = new HashSet<CropGolem>();
        /// <summary>
        /// Golems harvested while a request was in flight. OnReceiveHarvestResponse moves them into
        /// the sending set as the next batch. An error reply or a failed request clears both sets.
        /// </summary>
        private HashSet<CropGolem> m_PendingHarvestedGolemTable = new HashSet<CropGolem>();

        /// <summary>
        /// Startup steps still awaiting a reply. OnCompleteInit removes each one, and the farm is
        /// shown when the set becomes empty.
        /// </summary>
        private HashSet<InitStatusType> m_InitStatusTable = new HashSet<InitStatusType>();
        /// <summary>
        /// The eight startup steps. HomeStatus and CharaStatus come from the home-status reply,
        /// UnitStatus and GolemGalleryStatus from model fetches, GameInfo from info/list,
        /// Achievement from achievement/list, and the two TutorialChecks from the
        /// tutorial-completion queries.
        /// </summary>
        private enum InitStatusType
        {
            HomeStatus,
            UnitStatus,
            GolemGalleryStatus,
            CharaStatus,
            GameInfo,
            Achievement,
            TutorialCheck1,
            TutorialCheck2,
        }

        /// <summary>
        /// True only while a harvest batch is in flight. Pending golems never exist without one,
        /// because they are only queued while the sending set is non-empty.
        /// </summary>
        public bool IsHarvestProcessing()
        {
            if (m_SendingHarvestedGolemTable.Count == 0)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Atlases are cached in the scene's shared FarmAtlasDict. The first request for an id
        /// loads the atlas and stores it, and later calls return the stored instance. The atlas
        /// type must already be an outer key of that dictionary, or the indexer throws.
        /// </summary>
        public exAtlas GetAtlas(Ast atlasType, int atlasId)
        {
            Dictionary<Ast, Dictionary<int, exAtlas>> atlasDict = m_UiController.NativeSceneManager.GameData.FarmAtlasDict;
            if (atlasDict[atlasType].ContainsKey(atlasId))
            {
                return atlasDict[atlasType][atlasId];
            }
            else
            {
                exAtlas atlas = AstHelper.Load(atlasType, atlasId) as exAtlas;
                atlasDict[atlasType].Add(atlasId, atlas);
                return atlas;
            }
        }

        /// <summary>
        /// Loads on every call, with no cache here. The `as` cast yields null if the loaded asset
        /// is not a Texture2D.
        /// </summary>
        public Texture2D GetTexture(string textureName)
        {
            return AstHelper.LoadFromStringValue(Ast.FarmBgTexture, textureName) as Texture2D;
        }

        /// <summary>
        /// The grow cost is read from "fastHarvestItemGold" in home-status replies and in failed
        /// grow replies. HomeStatusRequest passes this same object to the storage view.
        /// </summary>
        private StorageItemData m_StorageItemData = new StorageItemData();
        
        private BoxCollider m_PreventionCollider;
        public BoxCollider PreventionCollider { get { return m_PreventionCollider; } }
        
        /// <summary>
        /// Set from the TutorialManager queries in Start and by the completion callbacks. Once set,
        /// the matching Check…Tutorial method returns false at its first test.
        /// </summary>
        private bool m_IsArugiraChallengeTutorialCompleted;
        private bool m_IsGolemUpgradeTutorialCompleted;
        /// <summary>
        /// Like the next two properties, this is false whenever no TutorialController exists.
        /// Otherwise the controller decides which tutorial is running.
        /// </summary>
        public bool IsGolemUpgradeTutorial
        {
            get
            {
                if (m_TutorialController == null)
                {
                    return false;
                }
                return m_TutorialController.IsGolemUpgradeTutorial();
            }
        }
        public bool IsArugiraChallengeTutorial
        {
            get
            {
                if (m_TutorialController == null)
                {
                    return false;
                }
                return m_TutorialController.IsArugiraChallengeTutorial();
            }
        }
        public bool IsStrengthGolemHarvestTutorial
        {
            get
            {
                if (m_TutorialController == null)
                {
                    return false;
                }
                return m_TutorialController.IsStrengthGolemHarvestTutorial();
            }
        }
        /// <summary>
        /// Reads the current tutorial id from TutorialManager rather than the controller. It can
        /// therefore be true before CheckTutorial has created the controller, and it affects code
        /// paths that never touch the controller.
        /// </summary>
        public bool IsHarvestAndPurchaseTutorial
        {
            get
            {
                if (m_UiController.NativeSceneManager.TutorialManager.CurrentTutorialId == (int)TutorialManager.TutorialId.HARVEST_AND_PURCHASE_1 ||
                    m_UiController.NativeSceneManager.TutorialManager.CurrentTutorialId == (int)TutorialManager.TutorialId.HARVEST_AND_PURCHASE_2)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Also true when a controller exists only because a tutorial dialog is open.
        /// CheckArugiraChallengeTutorial creates the controller before the player answers.
        /// </summary>
        public bool IsFarmTutorial
        {
            get
            {
                if (IsHarvestAndPurchaseTutorial || m_TutorialController != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Instantiated at each tutorial start in this class, always as a child of this transform
        /// and followed by Init(this).
        /// </summary>
        [SerializeField]
        private GameObject m_TutorialControllerPrefab;
        private TutorialController m_TutorialController;

        /// <summary>
        /// Sets up the views and states, then starts every init request. The farm is shown by
        /// OnCompleteInit once all of them have replied.
        /// </summary>
        private void Start()
        {
            // UiController must be fetched first, because every later step, including the tutorial
            // properties, goes through it.
            m_UiController = UiController.GetInstance();
            m_UiController.NativeSceneManager.SetEventReceiver(this);
            m_UiController.SetBgVisible(false);

            // Blocks input in front of the views until the first fade-in into the farm has ended.
            GameObject preventionObj = new GameObject("PreventionCollider");
            preventionObj.transform.parent = transform;
            preventionObj.transform.localPosition = Vector3.back * 900f;
            m_PreventionCollider = preventionObj.AddComponent<BoxCollider>();
            m_PreventionCollider.size = new Vector3(10000f, 10000f, 1f);

            // Views are initialised before any state exists. No Change is called here; the first
            // Change comes from OnCompleteInit after the replies arrive.
            m_FarmView.Init(this);
            m_LabView.Init(this);
            m_ShopView.Init(this);
            m_StorageView.Init(this);
            m_GalleryView.Init(this);
            m_ProductionView.Init(this);

            m_StateManager.AddState(FarmState.FARM, typeof(State_Farm), this);
            m_StateManager.AddState(FarmState.LAB, typeof(State_Lab), this);
            m_StateManager.AddState(FarmState.SHOP, typeof(State_Shop), this);
            m_StateManager.AddState(FarmState.STORAGE, typeof(State_Storage), this);
            m_StateManager.AddState(FarmState.GALLERY, typeof(State_Gallery), this);

            // Every type is registered before the first request, since a cached tutorial state
            // answers at once.
            foreach (InitStatusType type in Enum.GetValues(typeof(InitStatusType)))
            {
                m_InitStatusTable.Add(type);
            }

            // Both tutorial queries run first. The golem-upgrade answer, either way, also starts
            // GameInfoRequest, so info/list is sent only once m_IsGolemUpgradeTutorialCompleted is
            // known, which the banner choice reads.
            TutorialManager tutorialManager = m_UiController.NativeSceneManager.TutorialManager;
            tutorialManager.IsTutorialComplete((int)TutorialManager.TutorialId.GOLEM_UPGRADE,
                                               OnGolemUpgradeTutorialCompleted,
                                               OnGolemUpgradeTutorialNotCompleted);
            tutorialManager.IsTutorialComplete((int)TutorialManager.TutorialId.ARUGIRA_CHALLENGE,
                                               OnArugiraChallengeTutorialCompleted,
                                               OnArugiraChallengeTutorialNotCompleted);
            // needTutorialCheck is false here because OnCompleteInit runs the Arugira check itself
            // once startup finishes.
            AchievementRequest(OnCompleteAchievementInit, false);
            // This starts the model chain in OnGetMyModel, which ends with the home-status
            // request.
            ModelManager<MyModelManager, MyModel>.I.GetModel(
                delegate(JSONObject my)
                {
                    OnGetMyModel(my);
                }, null, false);
        }

        /// <summary>
        /// Finds the deck whose id equals mainDeckId and maps each unit number to its chara JSON. A
        /// ucId of 0 maps to null. A ucId with no matching chara leaves that unit number out. For
        /// example, units {ucId 5, uNo 1} and {ucId 0, uNo 2} with chara id 5 present give {1:
        /// chara5, 2: null}. A repeated uNo throws from Dictionary.Add.
        /// </summary>
        private void SetCharaData(int mainDeckId, JSONObject userDeck, JSONObject userCharas)
        {
            // In the harvest-and-purchase tutorial the charas are hidden and the deck data is not
            // read, but the step still counts as complete.
            if (IsHarvestAndPurchaseTutorial)
            {
                m_FarmView.HideChara();
                OnCompleteInit(InitStatusType.CharaStatus);
                return;
            }

            foreach (JSONObject deckJo in userDeck.list)
            {
                int id = (int)deckJo.GetField("id").n;
                if (id == mainDeckId)
                {
                    JSONObject units = deckJo.GetField("units");
                    Dictionary<int, JSONObject> charaData = new Dictionary<int, JSONObject>();

                    foreach (JSONObject unitJo in units.list)
                    {
                        int userCharaId = (int)unitJo.GetField("ucId").n;
                        int unitNumber = (int)unitJo.GetField("uNo").n;

                        if (userCharaId == 0)
                        {
                            charaData.Add(unitNumber, null);
                            continue;
                        }

                        foreach (JSONObject charaJo in userCharas.list)
                        {
                            int charaId = (int)charaJo.GetField("id").n;
                            if (charaId == userCharaId)
                            {
                                charaData.Add(unitNumber, charaJo);
                                break;
                            }
                        }
                    }

                    m_FarmView.SetCharaData(charaData);
                    break;
                }
            }

            // This step completes even when no deck matches. In that case the farm view's chara
            // data is left untouched.
            OnCompleteInit(InitStatusType.CharaStatus);
        }

        /// <summary>
        /// Removes one step. When the last step is removed, the scene is marked loaded, the state
        /// becomes FARM, and then either the harvest tutorial starts or the follow-up checks run.
        /// Calls made after startup, such as those from RefreshHomeStatus or UpdateUserCharas, find
        /// their type already gone and return.
        /// </summary>
        private void OnCompleteInit(InitStatusType type)
        {
            if (m_InitStatusTable.Contains(type) == false)
            {
                return;
            }
            
            m_InitStatusTable.Remove(type);
            
            if (m_InitStatusTable.Count == 0)
            {
                m_UiController.NativeSceneManager.OnCompleteLoadScene();
                m_StateManager.Change(FarmState.FARM);
                if (IsHarvestAndPurchaseTutorial)
                {
                    // CheckTutorial created the controller inside the home-status reply, and that
                    // reply completed before the table emptied, so the controller exists here.
                    m_TutorialController.StartHarvestTutorial();
                }
                else
                {
                    // || short-circuits, so the golem-upgrade check runs only when the Arugira
                    // check opened nothing. If either one opened a dialog, the friend-help and
                    // login-bonus chain is skipped.
                    if (CheckArugiraChallengeTutorial() ||
                        CheckGolemUpgradeTutorial())
                    {
                        return;
                    }

                    CheckFriendHelpIncentive();
                }

            }
        }

        /// <summary>
        /// True while a friend-help or login-bonus request is outstanding.
        /// NotifyHarvestableStrengthGolem refuses to start a tutorial while it is set.
        /// </summary>
        private bool m_CheckingBonus;
        private LoginBonusPopup m_LoginBonusPopup;
        /// <summary>
        /// A reply without "isCheck" passes control to CheckFriendHelpIncentive. If isCheck is
        /// false, nothing more happens. If it is true, a popup is built whose close callback opens
        /// the reply's "url" in the web view when present, then clears m_LoginBonusPopup.
        /// </summary>
        public void CheckLoginBonus()
        {
            m_CheckingBonus = true;
            AjaxRequest("loginbonus/check-image", null, false,
                        delegate(JSONObject data)
            {
                m_CheckingBonus = false;
                if (!data.HasField("isCheck"))
                {
                    CheckFriendHelpIncentive();
                    return;
                }
                bool isCheck = data.GetField("isCheck").b;
                if (isCheck)
                {
                    GameObject loginBonusObj = (GameObject)Instantiate(Resources.Load("LoginBonusPopup") as GameObject);
                    m_LoginBonusPopup = loginBonusObj.GetComponent<LoginBonusPopup>();
                    m_LoginBonusPopup.Init(
                        delegate()
                        {
                            if (data.HasField("url"))
                            {
                                string url = data.GetField("url").str;
                                m_UiController.WebViewManager.SetTitle("NEWS");
                                m_UiController.WebViewManager.Open(url, null, true, null);
                            }
                            m_LoginBonusPopup = null;
                        });
                    
                    string imagePath = data.GetField("imagePath").str;
                    // The loading screen covers the popup while the image downloads. The load
                    // callback switches the image shader and removes the screen.
                    m_UiController.NativeSceneManager.ShowLoadingScreenWithoutFade(false, null);
                    TextureManager textureManager = new TextureManager();
                    textureManager.Load(
                        loginBonusObj.transform.FindChild("Image").gameObject,
                        imagePath,
                        delegate()
                        {
                            loginBonusObj.transform.FindChild("Image").renderer.material.shader = Shader.Find("Unlit/UnlitAlphaWithFade");
                            m_UiController.NativeSceneManager.HideLoadingScreenWithoutFade(null);
                            return 1;
                        });
                }
            },
            delegate()
            {
                // A failed request only clears the flag, so no popup appears and neither check is
                // chained.
                m_CheckingBonus = false;
            });
        }

        ReceiveFriendHelpIncentivePopup m_ReceiveFriendHelpIncentivePopup;
        /// <summary>
        /// Does nothing while any tutorial controller exists. If the reply has no incentives, the
        /// code goes straight to the login-bonus check. Otherwise it shows the incentive popup, and
        /// closing that popup leads to the login-bonus check, so incentives always come before the
        /// login bonus.
        /// </summary>
        private void CheckFriendHelpIncentive()
        {
            if (m_TutorialController != null)
            {
                return;
            }
            m_CheckingBonus = true;
            AjaxRequest("friendhelpincentive/receive", null, false,
                        delegate(JSONObject data)
            {
                m_CheckingBonus = false;
                if (!data.HasField("receiveFriendHelpIncentives"))
                {
                    CheckLoginBonus();
                    return;
                }
                JSONObject receiveFriendHelpIncentivesJo = data.GetField("receiveFriendHelpIncentives");
                GameObject receiveFriendHelpIncentivePopupObj = (GameObject)Instantiate(Resources.Load("ReceiveFriendHelpIncentivePopup") as GameObject);
                m_ReceiveFriendHelpIncentivePopup = receiveFriendHelpIncentivePopupObj.GetComponent<ReceiveFriendHelpIncentivePopup>();
                m_ReceiveFriendHelpIncentivePopup.Init(receiveFriendHelpIncentivesJo,
                    delegate()
                    {
                        m_ReceiveFriendHelpIncentivePopup = null;
                        CheckLoginBonus();
                    });
                m_ReceiveFriendHelpIncentivePopup.Show();
            }, 
            delegate()
            {
                m_CheckingBonus = false;
            });
        }

        /// <summary>
        /// Used both at startup and by RefreshHomeStatus. The reply first fills the local item,
        /// mole and storage caches, then hands them to the shop and storage views, so those views
        /// always receive the freshly updated tables.
        /// </summary>
        private void HomeStatusRequest()
        {
            AjaxRequest("home/home-status", null, false, 
                        delegate(JSONObject data) 
                        {
                            SetItemData(data, false);
                            SetMoleItemData(data, false);
                            SetStorageItemData(data, false);
                            SetHomeImages(data);

                            m_ShopView.ShopController.SetItemData(m_FarmItemListDict, m_InUseItemIdDict);
                            m_ShopView.ShopController.SetMoleItemData(m_MoleItemDict, m_InUseMoleItemId);
                            m_StorageView.SetItemData(m_StorageItemData);
                            // This must run before the golem branch below, because
                            // SetUserGolemCurrents needs the TutorialController that CheckTutorial
                            // creates in the harvest-and-purchase tutorial.
                            CheckTutorial();

                            SetCharaData((int)ModelManager<MyModelManager, MyModel>.I.Json.GetField("dN").n,
                                         ModelManager<UserDeckModelManager, UserDeckModel>.I.Json,
                                         ModelManager<UserCharaModelManager, UserCharaModel>.I.Json);



                            if (IsHarvestAndPurchaseTutorial)
                            {
                                m_TutorialController.SetUserGolemCurrents(data.GetField("userGolemCurrents"));
                            }
                            else
                            {
                                m_FarmView.GolemController.UpdateGolemData(data, false);
                            }
                            m_FarmView.FirstCheck();
                            
                            // The reply's "achievementCount" becomes the frame's maximum count.
                            m_ShopView.ShopController.ArugiraChallengeView.GooglePlayFrame.SetMaxCount(data.GetField("achievementCount").i);

                            OnCompleteInit(InitStatusType.HomeStatus);
                        });
        }
        
        /// <summary>
        /// Outside the harvest-and-purchase tutorial the header is shown, and the footer is shown
        /// only if the farm view is current. Inside that tutorial both are hidden, and the
        /// controller is created only once, so later refreshes reuse it.
        /// </summary>
        private void CheckTutorial()
        {
            if (!IsHarvestAndPurchaseTutorial)
            {
                m_UiController.SetHeaderVisible(true);
                if (m_CurrentView == m_FarmView)
                {
                    m_UiController.SetFooterVisible(true);
                }
                return;
            }
            
            m_UiController.SetHeaderVisible(false);
            m_UiController.SetFooterVisible(false);
            
            if (m_TutorialController == null)
            {
                GameObject go = (GameObject)Instantiate(m_TutorialControllerPrefab);
                go.transform.parent = transform;
                m_TutorialController = go.GetComponent<TutorialController>();
                m_TutorialController.Init(this);
            }
        }
        
        /// <summary>
        /// Returns true only when the offer dialog opened. Requirements: not yet completed, in
        /// FARM, witch house unlocked, no tutorial running, and a non-zero value at key "1" of the
        /// "strGo" field. If the Fencer unit is already above level 1, the tutorial is reported
        /// complete without being shown.
        /// </summary>
        public bool CheckGolemUpgradeTutorial()
        {
            if (m_IsGolemUpgradeTutorialCompleted)
            {
                return false;
            }
            if (GetCurrentStateNo() != FarmState.FARM)
            {
                return false;
            }
            if (m_FarmView.WitchHouse.IsLocked())
            {
                return false;
            }
            if (m_TutorialController != null)
            {
                return false;
            }
            JSONObject strGo = ModelManager<MyModelManager, MyModel>.I.Json.GetField("strGo");
            if (strGo == null)
            {
                return false;
            }
            int strengthGolemKey = 1;
            if (strGo.GetField(strengthGolemKey.ToString()).n == 0)
            {
                return false;
            }
            if (m_LabView.UnitDataDict[LabView.UnitType.Fencer].Level > 1)
            {
                OnCompleteGolemUpgradeTutorial();
                return false;
            }
            return OpenGolemUpgradeTutorialDialog();
        }
        
        /// <summary>
        /// Returns false without showing anything if another popup is open, so a later trigger can
        /// offer it again. OK starts the tutorial; any other button leads to a second confirmation.
        /// </summary>
        private bool OpenGolemUpgradeTutorialDialog()
        {
            PopupDialog popupDialog = PopupDialog.I;
            if (popupDialog.IsOpen)
            {
                return false;
            }
            popupDialog.OpenTutorialConfirm(Util.Translate("TUTORIAL_TITLE_GOLEM_UPGRADE"), delegate (PopupDialog.ButtonType btnType)
            {
                if (btnType == PopupDialog.ButtonType.Ok)
                {
                    GameObject go = (GameObject)Instantiate(m_TutorialControllerPrefab);
                    go.transform.parent = transform;
                    m_TutorialController = go.GetComponent<TutorialController>();
                    m_TutorialController.Init(this);
                    m_TutorialController.StartGolemUpgradeTutorial();
                }
                else
                {
                    OpenGolemUpgradeTutorialCancelConfiemDialog();
                }
            });
            return true;
        }
        
        /// <summary>
        /// Yes starts the tutorial. Any other answer reports it complete, so it is not offered
        /// again.
        /// </summary>
        private void OpenGolemUpgradeTutorialCancelConfiemDialog()
        {
            PopupDialog popupDialog = PopupDialog.I;
            popupDialog.OpenCustomYesNo(Util.Translate("TUTORIAL_ALERT_GOLEM_UPGRADE"), delegate (PopupDialog.ButtonType btnType)
            {
                if (btnType == PopupDialog.ButtonType.Yes)
                {
                    GameObject go = (GameObject)Instantiate(m_TutorialControllerPrefab);
                    go.transform.parent = transform;
                    m_TutorialController = go.GetComponent<TutorialController>();
                    m_TutorialController.Init(this);
                    m_TutorialController.StartGolemUpgradeTutorial();
                }
                else
                {
                    OnCompleteGolemUpgradeTutorial();
                }
            }, Util.Translate("TUTORIAL_ALERT_ACCEPT"), Util.Translate("TUTORIAL_ALERT_CANCEL"));
        }
        
        /// <summary>
        /// Requires: not completed, in FARM, at least one unreceived reward, no completed item, no
        /// tutorial and no open popup. The controller is created before the player answers, so
        /// IsFarmTutorial is true and other tutorial starts refuse while the dialog is up.
        /// Declining reports completion, and that callback destroys the controller.
        /// </summary>
        public bool CheckArugiraChallengeTutorial()
        {
            if (m_IsArugiraChallengeTutorialCompleted)
            {
                return false;
            }
            if (GetCurrentStateNo() != FarmState.FARM)
            {
                return false;
            }
            if (!m_ShopView.ShopController.ArugiraChallengeView.IsExistNotReceivedReword())
            {
                return false;
            }
            if (m_ShopView.ShopController.ArugiraChallengeView.IsExistCompletedItem())
            {
                return false;
            }
            if (m_TutorialController != null)
            {
                return false;
            }
            PopupDialog popupDialog = PopupDialog.I;
            if (popupDialog.IsOpen)
            {
                return false;
            }
            GameObject go = (GameObject)Instantiate(m_TutorialControllerPrefab);
            go.transform.parent = transform;
            m_TutorialController = go.GetComponent<TutorialController>();
            m_TutorialController.Init(this);

            popupDialog.OpenTutorialConfirm(Util.Translate("TUTORIAL_TITLE_ARUGIRA_CHALLENGE"), delegate (PopupDialog.ButtonType btnType)
            {
                if (btnType == PopupDialog.ButtonType.Ok)
                {
                    m_TutorialController.StartArugiraChallengeTutorial();
                }
                else
                {
                    OnCompleteArugiraChallengeTutorial();
                }
            });
            return true;
        }

        /// <summary>
        /// Shows the loading indicator. The Arugira balloon is shown only when an unreceived reward
        /// exists and the state is FARM; in any other state it is hidden. The callback runs even
        /// when data is null, but not when the request fails.
        /// </summary>
        public void AchievementRequest(Action callback, bool needTutorialCheck)
        {
            AjaxRequest("achievement/list", null, true,
                        delegate(JSONObject data)
                        {
                            if (data != null)
                            {
                                m_ShopView.ShopController.ArugiraChallengeView.SetItemListData(data);
                                if (m_ShopView.ShopController.ArugiraChallengeView.IsExistNotReceivedReword() &&
                                    GetCurrentStateNo() == FarmState.FARM)
                                {
                                    if (needTutorialCheck)
                                    {
                                        CheckArugiraChallengeTutorial();
                                    }
                                    m_FarmView.Arugira.SetBalloonVisible(true);
                                }
                                else
                                {
                                    m_FarmView.Arugira.SetBalloonVisible(false);
                                }
                            }
                            if (callback != null)
                            {
                                callback();
                            }
                        });
        }

        /// <summary>
        /// The server time is applied before anything else. A banner is chosen only when
        /// "bannerImage" is present and the golem-upgrade tutorial is complete. Otherwise only this
        /// startup step is marked done.
        /// </summary>
        private void GameInfoRequest()
        {
            AjaxRequest("info/list", null, false,
                        delegate(JSONObject data) 
                        {
                            m_UiController.SetServerTime(data);

                            if (data.HasField("bannerImage") && m_IsGolemUpgradeTutorialCompleted)
                            {
                                // The defaults 7 and 100 apply when the fields are absent. A field
                                // value that fails int.TryParse becomes 0.
                                int rewardBannerRank = 7;
                                if (data.HasField("tutorialBannerRank"))
                                {
                                    int rank = 0;
                                    int.TryParse(data.GetField("tutorialBannerRank").ToString(), out rank);
                                    rewardBannerRank = rank;
                                }
                                int rewardBannerRate = 100;
                                if (data.HasField("tutorialBannerDispRate"))
                                {
                                    int rate = 0;
                                    int.TryParse(data.GetField("tutorialBannerDispRate").ToString(), out rate);
                                    rewardBannerRate = rate;
                                }
                                int rank2 = (int)ModelManager<MyModelManager, MyModel>.I.Json.GetField("lv").n;
                                // Random.Range(int, int) excludes the upper bound, giving 0–99. A
                                // rate of 100 therefore always passes and a rate of 0 never does.
                                // Example: rank limit 7, rate 30, "lv" 5. A roll of 12 shows the
                                // tutorial banner; a roll of 42 shows the reply's banner.
                                int random = UnityEngine.Random.Range(0, 100);

                                if (rank2 <= rewardBannerRank && random < rewardBannerRate)
                                {
                                    m_FarmView.SetTutorialBanner();
                                }
                                else
                                {
                                    JSONObject bannerImage = data.GetField("bannerImage");
                                    m_FarmView.SetBanner(bannerImage);
                                }
                            }

                            OnCompleteInit(InitStatusType.GameInfo);
                        });
        }

        /// <summary>
        /// The achievement list is re-fetched only when no unreceived reward is known yet and the
        /// reply sets "achieveClearFlg" to true. Passing true lets that fetch offer the Arugira
        /// tutorial.
        /// </summary>
        private void CheckAchieve(JSONObject data)
        {
            if (m_ShopView.ShopController.ArugiraChallengeView.IsExistNotReceivedReword())
            {
                return;
            }
            
            if (!data.HasField("achieveClearFlg"))
            {
                return;
            }

            if (!data.GetField("achieveClearFlg").b)
            {
                return;
            }

            AchievementRequest(null, true);
        }

        /// <summary>
        /// The same "homeImages" node goes to both the farm and lab views.
        /// </summary>
        private void SetHomeImages(JSONObject data)
        {
            JSONObject homeImages = data.GetField("homeImages");
            m_FarmView.SetHomeImages(homeImages);
            m_LabView.SetHomeImages(homeImages);
        }

        /// <summary>
        /// Reads "homeItems" like SetMoleItemData reads mole items: entries are replaced or added
        /// by type and id, and each in-use item becomes that type's in-use id and is put on the
        /// farm (switched with its effect when isChangeItem).
        /// </summary>
        private void SetItemData(JSONObject data, bool isChangeItem)
        {
            JSONObject homeItems = data.GetField("homeItems");
            foreach (JSONObject jo in homeItems.list)
            {
                FarmItem item = new FarmItem();
                item.SetData(jo);
                // The outer indexer throws for any type other than SOIL, WATER or FERTILIZER.
                m_FarmItemListDict[item.HomeItemType][item.ItemId] = item;
                if (item.IsInUse)
                {
                    m_InUseItemIdDict[item.HomeItemType] = item.ItemId;
                    m_FarmView.SetFarmItem(item, isChangeItem);
                }
            }
        }

        /// <summary>
        /// Refreshes the shop lists with the items of the reply, one call per item type. Run after
        /// SetItemData, which has already stored the items the shop looks up.
        /// </summary>
        private void UpdateShopItem(JSONObject data)
        {
            // Groups reply items by their "type" field into one JSON array per type. For example,
            // two soils and one water become two calls: SOIL with 2 entries and WATER with 1.
            // Types absent from the reply get no call, so their shop lists stay unchanged.
            Dictionary<FarmItem.ItemType, JSONObject> itemListDict = new Dictionary<FarmItem.ItemType, JSONObject>();
            foreach (JSONObject jo in data.GetField("homeItems").list)
            {
                FarmItem.ItemType type = (FarmItem.ItemType)(int)jo.GetField("type").n;
                if (!itemListDict.ContainsKey(type))
                {
                    itemListDict.Add(type, new JSONObject(JSONObject.Type.ARRAY));
                }
                itemListDict[type].Add(jo);
            }
            foreach (KeyValuePair<FarmItem.ItemType, JSONObject> pair in itemListDict)
            {
                m_ShopView.ShopController.UpdateItemList(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// The grow cost changes only when the reply carries "fastHarvestItemGold"; otherwise the
        /// previous cost stays. The storage is always reset to the NORMAL type without an effect.
        /// </summary>
        private void SetStorageItemData(JSONObject data, bool isChangeItem)
        {
            if (data.HasField("fastHarvestItemGold"))
            {
                m_StorageItemData.GrowCost = data.GetField("fastHarvestItemGold").i;
            }
            m_FarmView.SetStorageType(GolemStorage.StorageType.NORMAL, false);
        }

        /// <summary>
        /// The in-use id is reset to -1 before the loop, so a reply with no in-use mole item clears
        /// it. If several entries are in use, the last one wins and each is passed to the farm
        /// view. The weapon view is not removed here when none is in use.
        /// </summary>
        private void SetMoleItemData(JSONObject data, bool isChangeItem)
        {
            JSONObject moleItems = data.GetField("moleItems");
            m_InUseMoleItemId = -1;
            foreach (JSONObject jo in moleItems.list)
            {
                MoleItem moleItem = new MoleItem();
                moleItem.SetData(jo);
                if (moleItem.IsInUse)
                {
                    m_InUseMoleItemId = moleItem.ItemId;
                    m_FarmView.SetMoleWeapon(moleItem, isChangeItem);
                }
                if (m_MoleItemDict.ContainsKey(moleItem.ItemId))
                {
                    m_MoleItemDict[moleItem.ItemId] = moleItem;
                }
                else
                {
                    m_MoleItemDict.Add(moleItem.ItemId, moleItem);
                }
            }
        }

        /// <summary>
        /// Two jobs per frame: keep the in-use mole item's countdown or expiry current, then route
        /// any mouse-button-0 activity to the first dispatcher that consumes it.
        /// </summary>
        private void Update()
        {
            DateTime now = m_UiController.ServerNow;
            
            if (m_InUseMoleItemId != -1)
            {
                DateTime eDate = m_MoleItemDict[m_InUseMoleItemId].ExpirationDate;
                // An expiration date equal to default only drops the in-use id and the weapon.
                // Unlike the expiry branch below, it leaves IsInUse alone and does not refresh the
                // shop.
                if (eDate.CompareTo(DATE_DEFAULT) == 0)
                {
                    m_InUseMoleItemId = -1;
                    m_FarmView.RemoveMoleWeapon();
                }
                else if (now > eDate)
                {
                    m_MoleItemDict[m_InUseMoleItemId].IsInUse = false;
                    m_InUseMoleItemId = -1;
                    m_FarmView.RemoveMoleWeapon();
                    m_ShopView.ShopController.SetMoleItemData(m_MoleItemDict, m_InUseMoleItemId);
                }
                else
                {
                    // Example: expiration 12:30:00 and server now 12:00:00 give 00:30:00, sent to
                    // both the shop and the farm view every frame.
                    TimeSpan remainingTime = eDate.Subtract(now);
                    m_ShopView.ShopController.SetMoleItemRemainingTime(remainingTime);
                    m_FarmView.SetMoleWeaponRemainingTime(remainingTime);
                }
            }
            
            // Frames with no button-0 down, held or up event stop here, so dispatchers never see
            // other input.
            if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
            {
                return;
            }

            // Dispatch order: beginner guide, UI, production view, current view. The first
            // dispatcher returning true consumes the input.
            if (m_beginnerGuideDispatcher != null)
            {
                if (m_beginnerGuideDispatcher.DispatchEvent()) { return; }
            }

            if (m_UiController.DispatchEvent())
            {
                return;
            }

            if (m_ProductionView.DispatchEvent())
            {
                return;
            }

            if (m_CurrentView == null)
            {
                return;
            }

            if (m_CurrentView.EventDispatcher.DispatchEvent())
            {
                return;
            }
            
            // During the Arugira or golem-upgrade tutorial, golems and footer charas get no input.
            // During the strength-golem harvest tutorial, golems do but footer charas do not.
            if (IsArugiraChallengeTutorial || IsGolemUpgradeTutorial)
            {
                return;
            }

            if (m_CurrentView == m_FarmView)
            {
                m_FarmView.GolemDispatchEvent();
                if (IsStrengthGolemHarvestTutorial)
                {
                    return;
                }
                m_FarmView.FooterCharaDispatchEvent();
            }
        }
        
        public void OnReceiveData(JSONObject data)
        {
        }
        
        /// <summary>
        /// Forces a return to FARM through the current view whenever the scene restarts on another
        /// screen. m_CurrentView must be set at that point.
        /// </summary>
        public void OnRestartScene()
        {
            if (GetCurrentStateNo() != FarmState.FARM)
            {
                m_CurrentView.ForceChangeScene(FarmState.FARM);
            }
        }
        
        /// <summary>
        /// Pending harvests are pushed to GolemController before the flag is set. Any reply that
        /// arrives after this point is ignored by AjaxRequest, whatever request it answers.
        /// </summary>
        public void OnLeaveScene()
        {
            m_FarmView.GolemController.ForceSendHarvest();
            m_IsLeaved = true;
            Resources.UnloadUnusedAssets();
        }

        public void OnTouchBackButton()
        {
            m_CurrentView.OnTouchBackButton();
        }

        /// <summary>
        /// Closes at most one thing per key press: the login-bonus popup first, then the
        /// friend-help popup, then the beginner guide. Returns true when one was closed.
        /// </summary>
        public bool OnTouchAndroidBackKey()
        {
            if (m_LoginBonusPopup != null)
            {
                m_LoginBonusPopup.OnTouchView();
                m_LoginBonusPopup = null;
                return true;
            }
            if (m_ReceiveFriendHelpIncentivePopup != null)
            {
                m_ReceiveFriendHelpIncentivePopup.OnTouchOkButton();
                m_ReceiveFriendHelpIncentivePopup = null;
                return true;
            }
            if (m_beginnerGuideController != null)
            {
                m_beginnerGuideController.OnClose();
                m_beginnerGuideController = null;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Hides the lab model when a menu other than Farm is touched while in LAB.
        /// </summary>
        public void OnTouchMenu(UiController.MenuType type)
        {
            if (type == UiController.MenuType.Farm)
            {
                return;
            }
            if (GetCurrentStateNo() != FarmState.LAB)
            {
                return;
            }
            m_LabView.HideModel();
        }

        /// <summary>
        /// Ignored during the harvest-and-purchase tutorial and for an empty set. With nothing in
        /// flight the golems are copied and sent now; otherwise they join the pending set. Example:
        /// batch A is sent, B is harvested and becomes pending, and A's reply sends B.
        /// </summary>
        public void SendHarvestedGolem(HashSet<CropGolem> harvestedGolemTable)
        {
            if (IsHarvestAndPurchaseTutorial)
            {
                return;
            }
            
            if (harvestedGolemTable.Count == 0)
            {
                return;
            }
            
            if (m_SendingHarvestedGolemTable.Count == 0)
            {
                foreach (CropGolem golem in harvestedGolemTable)
                {
                    m_SendingHarvestedGolemTable.Add(golem);
                }
                DoSendHarvestedGolem();
            }
            else
            {
                foreach (CropGolem pendingGolem in harvestedGolemTable)
                {
                    m_PendingHarvestedGolemTable.Add(pendingGolem);
                }
            }
        }
        
        /// <summary>
        /// Serialises each golem in the sending set as one object in the "ugcs" list and posts it
        /// with type "harvest". The sending set stays filled until the reply, which keeps
        /// IsHarvestProcessing true for the whole request.
        /// </summary>
        private void DoSendHarvestedGolem()
        {
            if (m_SendingHarvestedGolemTable.Count == 0)
            {
                return;
            }

            JSONOutStream jsonStr = new JSONOutStream();
            jsonStr.List("ugcs");
            foreach (CropGolem golem in m_SendingHarvestedGolemTable)
            {
                jsonStr.Start();
                jsonStr.Content("ugcId", golem.HarvestedUserGolemId);
                jsonStr.Content("status", (int)golem.HarvestedCropState);
                jsonStr.Content("type", golem.HarvestedGolemType);
                jsonStr.Content("pos", golem.GolemPos);
                jsonStr.Content("lastCropDate", golem.HarvestedLastCropDate.ToString());
                jsonStr.End();
            }
            jsonStr.End();
            
            Hashtable postData = new Hashtable();
            postData.Add("type", "harvest");
            postData.Add("param", jsonStr.Serialize());
            
            AjaxRequest("home/harvest", postData, false,
                       delegate(JSONObject data)
                       {
                           // An error reply drops both the in-flight and the pending golems.
                           // Pressing OK reloads the home status.
                           if (data.HasField("error"))
                           {
                               PopupDialog.I.OpenOk(data.GetField("error").str,
                                                    delegate(PopupDialog.ButtonType bType)
                                                    {
                                                        RefreshHomeStatus();
                                                    });
                               m_SendingHarvestedGolemTable.Clear();
                               m_PendingHarvestedGolemTable.Clear();
                               return;
                           }
                           
                            // This runs first and may already send the next pending batch before
                            // the rest of this reply is applied.
                            OnReceiveHarvestResponse(data);

                            if (data.HasField("userCharas"))
                            {
                                UpdateUserCharas(data.GetField("userCharas"));
                            }
                            if (data.HasField("homeItems"))
                            {
                                SetItemData(data, false);
                                UpdateShopItem(data);
                                m_FarmView.CheckCondition();
                            }
                            if (data.HasField("golemList"))
                            {
                                ModelManager<UserGolemModelManager, UserGolemModel>.I.Json = data.GetField("golemList");
                            }
                            m_FarmView.GolemStorage.CheckFullState();
                            CheckAchieve(data);
                       },
                       delegate()
                       {
                           // A failed request also clears both sets, so those harvests are not
                           // retried from here.
                           m_SendingHarvestedGolemTable.Clear();
                           m_PendingHarvestedGolemTable.Clear();
                       });
        }
        
        /// <summary>
        /// Frees the sending set. With nothing pending, the reply's golem data is applied unless a
        /// harvest is under way in GolemController. With pending golems, they become the next batch
        /// and are sent at once, and this reply's golem data is not applied.
        /// </summary>
        private void OnReceiveHarvestResponse(JSONObject data)
        {
            m_SendingHarvestedGolemTable.Clear();
            if (m_PendingHarvestedGolemTable.Count == 0)
            {
                if (m_FarmView.GolemController.IsHarvesting() == false)
                {
                    m_FarmView.GolemController.UpdateGolemData(data, false);
                }
            }
            else
            {
                foreach (CropGolem golem in m_PendingHarvestedGolemTable)
                {
                    m_SendingHarvestedGolemTable.Add(golem);
                }
                m_PendingHarvestedGolemTable.Clear();
                DoSendHarvestedGolem();
            }
        }
        
        /// <summary>
        /// Merges updated charas into the stored list, keeping the old order. An entry is replaced
        /// when a new one has the same id; isMatch stays true when none does, and the old entry is
        /// kept. New ids not already stored are not added. Example: old [1, 2, 3] and new [2′, 4]
        /// give [1, 2′, 3]. The reply is skipped whole when its first element is JSON null.
        /// </summary>
        private void UpdateUserCharas(JSONObject newUserCharas)
        {
            if (newUserCharas[0].type == JSONObject.Type.NULL)
            {
                return;
            }
            JSONObject userCharas = ModelManager<UserCharaModelManager, UserCharaModel>.I.Json;
            JSONObject newJo = new JSONObject(JSONObject.Type.ARRAY);
            foreach (JSONObject userCharaJo in userCharas.list)
            {
                bool isMatch = true;
                foreach (JSONObject newUserCharaJo in newUserCharas.list)
                {
                    if ((int)newUserCharaJo.GetField("id").n == (int)userCharaJo.GetField("id").n)
                    {
                        newJo.Add(newUserCharaJo);
                        isMatch = false;
                        break;
                    }
                }
                if (isMatch)
                {
                    newJo.Add(userCharaJo);
                }
            }
            ModelManager<UserCharaModelManager, UserCharaModel>.I.Json = newJo;
            
            // Rebuilds the footer charas from the merged list. Its OnCompleteInit call is a no-op
            // after startup.
            SetCharaData((int)ModelManager<MyModelManager, MyModel>.I.Json.GetField("dN").n,
                         ModelManager<UserDeckModelManager, UserDeckModel>.I.Json,
                         newJo);
        }
        
        /// <summary>
        /// Adds "tutorial" while the golem-upgrade tutorial runs. Unit data is stored only when the
        /// reply carries both "my" and "userUnit". An error reply and a failed request both report
        /// the failure to the lab view.
        /// </summary>
        public void SendUpgradeUnit(int id)
        {
            Hashtable postData = new Hashtable();
            postData.Add("uuId", id);
            if (IsGolemUpgradeTutorial)
            {
                postData.Add("tutorial", true);
            }
            AjaxRequest("unit/upgrade-unit", postData, true,
                        delegate(JSONObject data)
                        {
                            if (data.HasField("error"))
                            {
                                PopupDialog.I.OpenOk(data.GetField("error").str,
                                                     delegate(PopupDialog.ButtonType bType)
                                                     {
                                                         RefreshHomeStatus();
                                                     });
                                m_LabView.OnFailedUpgrade();
                                return;
                            }

                            if (data.HasField("my") && data.HasField("userUnit"))
                            {
                                JSONObject my = data.GetField("my");
                                JSONObject userUnit = data.GetField("userUnit");
                                ModelManager<UserUnitModelManager, UserUnitModel>.I.Json = userUnit;
                                m_LabView.SetUnitData(userUnit, my, true);
                            }
                            CheckAchieve(data);
                            m_FarmView.GolemStorage.CheckFullState();
                        },
                        delegate()
                        {
                            m_LabView.OnFailedUpgrade();
                        });
        }

        /// <summary>
        /// Success refreshes the cached items, the shop lists and achievements. There is no error
        /// callback, so a failed request only hides the loading indicator.
        /// </summary>
        public void SendPurchaseFarmItem(int id)
        {
            Hashtable postData = new Hashtable();
            postData.Add("type", "purchaseHomeItem");
            postData.Add("hiId", id);
            
            AjaxRequest("home/purchase-home-item", postData, true,
                        delegate(JSONObject data)
                        {
                            if (data.HasField("error"))
                            {
                                PopupDialog.I.OpenOk(data.GetField("error").str,
                                                     delegate(PopupDialog.ButtonType bType)
                                                     {
                                                         RefreshHomeStatus();
                                                     });
                                return;
                            }
                            
                            SetItemData(data, false);
                            UpdateShopItem(data);
                            CheckAchieve(data);
                            m_ShopView.ShopController.OnCompletePurchase();
                            m_FarmView.GolemStorage.CheckFullState();
                        });
        }

        /// <summary>
        /// Looks up the user item id in the local cache, so the item must already be known or the
        /// indexer throws. SetItemData runs with isChangeItem true, so the farm switches items with
        /// their effect. OnCompleteChange receives the entry as replaced by this reply.
        /// </summary>
        public void SendChangeFarmItem(FarmItem.ItemType type, int id)
        {
            int uId = m_FarmItemListDict[type][id].UserItemId;

            Hashtable postData = new Hashtable();
            postData.Add("type", "setHomeItem");
            postData.Add("uhiId", uId);
            if (IsHarvestAndPurchaseTutorial)
            {
                postData.Add("tutorial", true);
            }
            AjaxRequest("home/set-home-item", postData, true,
                        delegate(JSONObject data)
                        {
                            if (data.HasField("error"))
                            {
                                PopupDialog.I.OpenOk(data.GetField("error").str,
                                                     delegate(PopupDialog.ButtonType bType)
                                                     {
                                                         RefreshHomeStatus();
                                                     });
                                return;
                            }
                            
                            SetItemData(data, true);
                            UpdateShopItem(data);
                            // Soil changes reapply golem data only when no harvested golems are
                            // pending and no harvest-and-purchase tutorial is running.
                            if (m_PendingHarvestedGolemTable.Count == 0 && !IsHarvestAndPurchaseTutorial)
                            {
                                if (type == FarmItem.ItemType.SOIL)
                                {
                                    m_FarmView.GolemController.ChangeSoil(data);
                                }
                            }
                            if (data.HasField("golemList"))
                            {
                                ModelManager<UserGolemModelManager, UserGolemModel>.I.Json = data.GetField("golemList");
                            }
                            CheckAchieve(data);
                            m_ShopView.ShopController.OnCompleteChange(m_FarmItemListDict[type][id]);
                            if (IsHarvestAndPurchaseTutorial)
                            {
                                m_TutorialController.OnCompletePurchase();
                            }
                            m_FarmView.WitchHouse.CheckLocked(true);
                        });
        }

        /// <summary>
        /// Same lookup as SendChangeFarmItem. The golem list is stored before the items, and the
        /// items are stored without a change effect.
        /// </summary>
        public void SendRefreshFarmItem(FarmItem.ItemType type, int id)
        {
            int uId = m_FarmItemListDict[type][id].UserItemId;
            
            Hashtable postData = new Hashtable();
            postData.Add("type", "cureHomeItem");
            postData.Add("uhiId", uId);
            
            AjaxRequest("home/cure-home-item", postData, true,
                        delegate(JSONObject data)
                        {
                            if (data.HasField("error"))
                            {
                                PopupDialog.I.OpenOk(data.GetField("error").str,
                                                     delegate(PopupDialog.ButtonType bType)
                                                     {
                                                         RefreshHomeStatus();
                                                     });
                                return;
                            }
                            if (data.HasField("golemList"))
                            {
                                ModelManager<UserGolemModelManager, UserGolemModel>.I.Json = data.GetField("golemList");
                            }
                            SetItemData(data, false);
                            UpdateShopItem(data);
                            m_ShopView.ShopController.OnCompleteRefresh();
                            m_FarmView.GolemStorage.CheckFullState();
                        });
        }

        /// <summary>
        /// Golem data from the reply is applied only when no harvest is pending. The mole items are
        /// then replaced with their change effect and pushed to the shop.
        /// </summary>
        public void SendPurchaseMoleItem(int id)
        {
            Hashtable postData = new Hashtable();
            postData.Add("mId", id);
            
            AjaxRequest("home/set-mole-item", postData, true,
                        delegate(JSONObject data)
                        {
                            if (data.HasField("error"))
                            {
                                PopupDialog.I.OpenOk(data.GetField("error").str,
                                                     delegate(PopupDialog.ButtonType bType)
                                                     {
                                                         RefreshHomeStatus();
                                                     });
                                return;
                            }
                            if (m_PendingHarvestedGolemTable.Count == 0)
                            {
                                m_FarmView.GolemController.UpdateGolemData(data, false);
                            }
                            SetMoleItemData(data, true);
                            m_ShopView.ShopController.SetMoleItemData(m_MoleItemDict, m_InUseMoleItemId);
                            m_ShopView.ShopController.OnCompleteMoleItemPurchase();
                            m_FarmView.GolemStorage.CheckFullState();
                        });
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown type or id.
        /// </summary>
        public FarmItem GetFarmItem(FarmItem.ItemType type, int id)
        {
            return m_FarmItemListDict[type][id];
        }

        public FarmItem GetInUseFarmItem(FarmItem.ItemType type)
        {
            return m_FarmItemListDict[type][m_InUseItemIdDict[type]];
        }

        public MoleItem GetMoleItem(int id)
        {
            return m_MoleItemDict[id];
        }
        
        /// <summary>
        /// Returns null instead of throwing when no mole item is in use.
        /// </summary>
        public MoleItem GetInUseMoleItem()
        {
            if (m_InUseMoleItemId == -1)
            {
                return null;
            }
            return m_MoleItemDict[m_InUseMoleItemId];
        }

        /// <summary>
        /// An error reply may carry a new cost. It is stored and shown before the storage view is
        /// told the grow failed.
        /// </summary>
        public void SendStorageGrow(int cost)
        {
            Hashtable postData = new Hashtable();
            postData.Add("useGold", cost);
            AjaxRequest("home/fast-harvest-item", postData, true,
                        delegate(JSONObject data)
                        {
                            if (data.HasField("error"))
                            {
                                PopupDialog.I.OpenOk(data.GetField("error").str,
                                                     delegate(PopupDialog.ButtonType bType)
                                                     {
                                                         RefreshHomeStatus();
                                                     });
                                if (data.HasField("fastHarvestItemGold"))
                                {
                                    m_StorageItemData.GrowCost = data.GetField("fastHarvestItemGold").i;
                                    m_StorageView.UpdateGrowGolemCost(m_StorageItemData.GrowCost);
                                }
                                m_StorageView.OnFailedGrow();
                                return;
                            }
                            
                            m_FarmView.SetGolemGrowEffect(data);
                            m_StorageView.OnCompleteGrow();
                        });
        }

        /// <summary>
        /// The reply goes straight to the shop with no error check, and the cached info model is
        /// then cleared.
        /// </summary>
        public void SendAchievementGetIncentive(int id)
        {
            Hashtable postData = new Hashtable();
            postData.Add("uAchId", id);
            AjaxRequest("achievement/get-incentive", postData, true,
                        delegate(JSONObject data) 
                        {
                            m_ShopView.ShopController.OnCompleteArugiraChallengeGetIncentive(data);
                            m_FarmView.GolemStorage.CheckFullState();
                            ModelManager<InfoModelManager, InfoModel>.I.ClearModel();
                        });
        }

        /// <summary>
        /// When requested, the loading indicator is hidden on both success and failure, even after
        /// the scene has been left. Only the callbacks are skipped once m_IsLeaved is set. A null
        /// callback is simply not called.
        /// </summary>
        private void AjaxRequest(string url, Hashtable postData, bool showLoading, Action<JSONObject> callback, Action errCallback)
        {
            if (showLoading)
            {
                m_UiController.NativeSceneManager.ShowCommunicating();
            }
            
            HTTP.AjaxRequest(url,
                             postData,
                             
                             delegate(JSONObject data)
                             {
                                 if (showLoading)
                                 {
                                     m_UiController.NativeSceneManager.HideLoading();
                                 }
                                 if (callback != null)
                                 {
                                     if (m_IsLeaved)
                                     {
                                         return;
                                     }
                                     callback(data);
                                 }
                             },
                             null,
                             null,
                             delegate()
                             {
                                 if (showLoading)
                                 {
                                     m_UiController.NativeSceneManager.HideLoading();
                                 }
                                 if (errCallback != null)
                                 {
                                     if (m_IsLeaved)
                                     {
                                         return;
                                     }
                                     errCallback();
                                 }
                             });
        }

        /// <summary>
        /// Without an error callback, a failed request only hides the loading indicator.
        /// </summary>
        private void AjaxRequest(string url, Hashtable postData, bool showLoading, Action<JSONObject> callback)
        {
            AjaxRequest(url, postData, showLoading, callback, null);
        }

        /// <summary>
        /// These forwarders pass events to the controller only while the matching tutorial is
        /// active; otherwise the event is ignored.
        /// </summary>
        public void OnCompleteHarvest(int pos)
        {
            if (IsHarvestAndPurchaseTutorial)
            {
                m_TutorialController.OnCompleteHarvest(pos);
            }
        }

        public void OnStartHarvest(int pos)
        {
            if (IsHarvestAndPurchaseTutorial ||
                IsStrengthGolemHarvestTutorial)
            {
                m_TutorialController.OnStartHarvest(pos);
            }
        }
        
        public void OnChangeShopView()
        {
            if (IsHarvestAndPurchaseTutorial ||
                IsArugiraChallengeTutorial)
            {
                m_TutorialController.OnChangeShopView();
            }
        }

        public void OnChangeShopItemListView()
        {
            if (IsHarvestAndPurchaseTutorial)
            {
                m_TutorialController.OnChangeShopItemListView();
            }
        }

        public void OnTouchSoil()
        {
            if (IsHarvestAndPurchaseTutorial)
            {
                m_TutorialController.OnTouchSoil();
            }
        }

        /// <summary>
        /// Returns false when the Arugira tutorial is not running.
        /// </summary>
        public bool OnChangeChallengeEvent(TutorialController.ChallengeEvent challengeEvent)
        {
            if (IsArugiraChallengeTutorial)
            {
                return m_TutorialController.OnChangeChallengeEvent(challengeEvent);
            }
            return false;
        }

        public void OnChangeShopItemChangeView()
        {
            if (IsHarvestAndPurchaseTutorial)
            {
                m_TutorialController.OnChangeShopItemChangeView();
            }
        }
        
        public void OnTouchPurchaseButton()
        {
            if (IsHarvestAndPurchaseTutorial)
            {
                m_TutorialController.OnTouchPurchaseButton();
            }
        }

        /// <summary>
        /// Re-runs the whole home-status reply handling, including CheckTutorial and SetCharaData.
        /// Its startup-completion call no longer has any effect.
        /// </summary>
        public void RefreshHomeStatus()
        {
            HomeStatusRequest();
        }
        
        /// <summary>
        /// Starts the strength-golem harvest tutorial only while the witch house is still locked,
        /// which is the opposite of the golem-upgrade requirement. It also requires FARM, no
        /// running tutorial, no bonus check in progress and no bonus popup. Returns true when
        /// started.
        /// </summary>
        public bool NotifyHarvestableStrengthGolem(int pos)
        {
            if (GetCurrentStateNo() != FarmState.FARM)
            {
                return false;
            }
            if (!m_FarmView.WitchHouse.IsLocked())
            {
                return false;
            }
            if (m_TutorialController != null)
            {
                return false;
            }
            if (m_CheckingBonus)
            {
                return false;
            }
            if (m_ReceiveFriendHelpIncentivePopup != null)
            {
                return false;
            }
            if (m_LoginBonusPopup != null)
            {
                return false;
            }
            GameObject go = (GameObject)Instantiate(m_TutorialControllerPrefab);
            go.transform.parent = transform;
            m_TutorialController = go.GetComponent<TutorialController>();
            m_TutorialController.Init(this);
            m_TutorialController.StartStrengthGolemHarvestTutorial(pos);
            return true;
        }

        /// <summary>
        /// The controller is destroyed, and the shop sent back to FARM, only after
        /// TutorialManager's completion callback runs. The completed flag is set even when no
        /// controller existed.
        /// </summary>
        public void OnCompleteArugiraChallengeTutorial()
        {
            m_UiController.NativeSceneManager.TutorialManager.SendTutorialComplete((int)TutorialManager.TutorialId.ARUGIRA_CHALLENGE,
                                                                                   delegate()
                                                                                   {
                                                                                       if (m_TutorialController != null)
                                                                                       {
                                                                                           Destroy(m_TutorialController.gameObject);
                                                                                           m_TutorialController = null;
                                                                                           
                                                                                           if (GetCurrentStateNo() == FarmState.SHOP)
                                                                                           {
                                                                                               m_ShopView.ForceChangeScene(FarmState.FARM);
                                                                                           }
                                                                                       }
                                                                                       m_IsArugiraChallengeTutorialCompleted = true;
                                                                                   });
            
        }

        /// <summary>
        /// Returns false when no tutorial controller exists.
        /// </summary>
        public bool OnChangeGolemUpgradeState(TutorialController.GolemUpgradeState state)
        {
            
            if (m_TutorialController == null)
            {
                return false;
            }
            return m_TutorialController.OnChangeGolemUpgradeState(state);
        }

        /// <summary>
        /// When a controller exists, it is destroyed and the lab is forced back to FARM. When
        /// called with no controller, as in the Fencer-level path of CheckGolemUpgradeTutorial,
        /// only the flag is set.
        /// </summary>
        public void OnCompleteGolemUpgradeTutorial()
        {
            m_UiController.NativeSceneManager.TutorialManager.SendTutorialComplete((int)TutorialManager.TutorialId.GOLEM_UPGRADE,
                                                                                   delegate()
                                                                                   {
                                                                                       if (m_TutorialController != null)
                                                                                       {
                                                                                           Destroy(m_TutorialController.gameObject);
                                                                                           m_TutorialController = null;
                                                                                           m_LabView.ForceChangeScene(FarmState.FARM);
                                                                                       }
                                                                                       m_IsGolemUpgradeTutorialCompleted = true;
                                                                                   });
        }
        
        public void OnChangeStrengthGolemHarvestState(TutorialController.StrengthGolemHarvestState state)
        {
            if (m_TutorialController == null)
            {
                return;
            }
            m_TutorialController.OnChangeStrengthGolemHarvestState(state);
        }

        /// <summary>
        /// Ends the tutorial locally without a server call, then immediately checks whether the
        /// golem-upgrade tutorial can be offered.
        /// </summary>
        public void OnCompleteStrengthGolemHarvestTutorial()
        {
            if (m_TutorialController != null)
            {
                Destroy(m_TutorialController.gameObject);
                m_TutorialController = null;
            }
            CheckGolemUpgradeTutorial();
        }

        /// <summary>
        /// The dispatcher comes from the guide's MainCamera and gets first pick of input in Update.
        /// The close callback clears both fields, so Update and the Android back key stop using the
        /// guide.
        /// </summary>
        public void CreateBeginnerGuideController()
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("BeginnerGuideController") as GameObject);
            go.transform.parent = gameObject.transform;
            m_beginnerGuideController = go.GetComponent<BeginnerGuideController>();
            m_beginnerGuideDispatcher = m_beginnerGuideController.MainCamera.GetComponent<EventDispatcher>();
            Util.HandleEventDispatcher(false, new string[]{m_beginnerGuideDispatcher.name});
            m_beginnerGuideController.CloseCallBack = () =>
            {
                Destroy(m_beginnerGuideController);
                m_beginnerGuideController = null;
                m_beginnerGuideDispatcher = null;
            };
            Util.HandleEventDispatcher(true, new string[]{m_beginnerGuideDispatcher.name});
            m_beginnerGuideController.Show();
        }
        
        /// <summary>
        /// Loads the models in a fixed order. After MyExt, unit and golem data load side by side.
        /// Deck, chara and setting load one after another and only then request the home status,
        /// whose reply reads the deck and chara models through SetCharaData.
        /// </summary>
        private void OnGetMyModel(JSONObject my)
        {
            ModelManager<MyExtModelManager, MyExtModel>.I.GetModel(
                delegate(JSONObject myExt)
                {
                    ModelManager<UserUnitModelManager, UserUnitModel>.I.GetModel(
                        delegate(JSONObject unit)
                        {
                            m_LabView.SetUnitData(unit, my, false);
                            OnCompleteInit(InitStatusType.UnitStatus);
                        }, null, false);

                    ModelManager<UserGolemModelManager, UserGolemModel>.I.GetModel(
                        delegate(JSONObject golem)
                        {
                            m_GalleryView.SetUserGolemData(golem);
                            OnCompleteInit(InitStatusType.GolemGalleryStatus);
                        }, null, false);

                    ModelManager<UserDeckModelManager, UserDeckModel>.I.GetModel(
                        delegate(JSONObject deck)
                        {
                            ModelManager<UserCharaModelManager, UserCharaModel>.I.GetModel(
                                delegate(JSONObject userCharas)
                                {
                                    ModelManager<UserSettingModelManager, UserSettingModel>.I.GetModel(
                                        delegate(JSONObject userSetting)
                                        {
                                            HomeStatusRequest();
                                        }, null, false);
                                }, null, false);
                        }, null, false);
                }, null, false);
        }
        
        private void OnCompleteAchievementInit()
        {
            OnCompleteInit(InitStatusType.Achievement);
        }
        
        /// <summary>
        /// Both tutorial-check answers for the golem upgrade also start GameInfoRequest, so the
        /// banner choice sees the flag already set.
        /// </summary>
        private void OnGolemUpgradeTutorialCompleted()
        {
            m_IsGolemUpgradeTutorialCompleted = true;
            OnCompleteInit(InitStatusType.TutorialCheck1);
            GameInfoRequest();
        }
        
        private void OnGolemUpgradeTutorialNotCompleted()
        {
            m_IsGolemUpgradeTutorialCompleted = false;
            OnCompleteInit(InitStatusType.TutorialCheck1);
            GameInfoRequest();
        }
        
        /// <summary>
        /// The Arugira answer only records the flag and marks its startup step done.
        /// </summary>
        private void OnArugiraChallengeTutorialCompleted()
        {
            m_IsArugiraChallengeTutorialCompleted = true;
            OnCompleteInit(InitStatusType.TutorialCheck2);
        }
        
        private void OnArugiraChallengeTutorialNotCompleted()
        {
            m_IsArugiraChallengeTutorialCompleted = false;
            OnCompleteInit(InitStatusType.TutorialCheck2);
        }
    }
}
