/*
 * Runs the farm tutorials as a state machine. Each of its six states plays a scripted episode that
 * pauses at listed scene numbers until the player performs the action being taught. The public
 * PlayEpisode starts the current state's episode, and a scene callback pauses the simple player on
 * each stop and keeps it in m_EpisodePlayer. Update then calls the current state's CheckStateFor
 * method, which sets m_IsWaitingUserAction and places a tap or swipe hint. Game code reports
 * touches, harvests, purchases and view changes through the On methods; a match removes the hint
 * and resumes the episode with StartClearMessage.
 */
using UnityEngine;
using Tallafen.Episode;
using Tallafen.Common;
using System;
using System.Collections.Generic;

namespace Tallafen.Farm
{
    /// <summary>
    /// Init must receive the FarmController before anything else runs, because every state, hint
    /// position and footer call is reached through m_Controller.
    /// </summary>
    public class TutorialController : MonoBehaviour
    {
        /// <summary>
        /// Id of the soil item, looked up with ItemType.SOIL both to decide whether the harvest and
        /// purchase tutorials are skipped and to place the hint on its shop list entry.
        /// </summary>
        public static readonly int SOIL_ITEM_ID = 1002;

        public static readonly int FENCER_GOLEM_ID = 2;

        /// <summary>
        /// Farm position of the one golem the tap-harvest stop asks for; it is also the only golem
        /// whose times GolemSettingForTap brings close to the server clock.
        /// </summary>
        private readonly int HARVEST_TAP_GOLEM_POS = 19;
        /// <summary>
        /// Eight farm positions for the swipe-harvest stop. The first and last entries set where
        /// the swipe hint starts and how far it runs. The list is copied into
        /// m_HarvestSwipeGolemPosList, which the harvests then drain. Position 19 appears here as
        /// well.
        /// </summary>
        private readonly List<int> HARVEST_SWIPE_GOLEM_POS_LIST = new List<int>() { 16, 17, 18, 19, 20, 21, 22, 23 };

        [SerializeField]
        private GameObject m_EpisodeControllerPrefab;
        private EpisodeController m_EpisodeController;
        /// <summary>
        /// Simple player of the current stop-list episode, assigned only when the scene callback
        /// pauses it; while null, Update and the On handlers return without acting.
        /// </summary>
        private EpisodeSceneSimplePlayer m_EpisodePlayer;

        [SerializeField]
        private GameObject m_TapEffectPrefab;
        /// <summary>
        /// Current tap hint; at most one exists, because CreateTapEffect calls DestroyEffect before
        /// cloning a new one.
        /// </summary>
        private TapEffect m_TapEffect;

        [SerializeField]
        private GameObject m_SwipeEffectPrefab;
        /// <summary>
        /// Current swipe hint, made only at the second harvest stop and removed by DestroyEffect.
        /// </summary>
        private SwipeEffect m_SwipeEffect;

        private FarmController m_Controller;

        /// <summary>
        /// Golem records from SetUserGolemCurrents. The harvest stops rewrite their "mole" and
        /// "times" fields in place and send the whole set back to the golem controller.
        /// </summary>
        private JSONObject m_UserGolemCurrents;

        /// <summary>
        /// Working list of swipe positions still to be harvested; filled at the swipe stop and
        /// reduced by one position per completed harvest in OnCompleteHarvest.
        /// </summary>
        private List<int> m_HarvestSwipeGolemPosList = new List<int>();

        /// <summary>
        /// True from the moment a CheckStateFor method handles a paused stop until an event resumes
        /// the episode; while it is true, Update does nothing, so each stop sets up its hint only
        /// once.
        /// </summary>
        private bool m_IsWaitingUserAction = false;

        [SerializeField]
        private GameObject m_TutorialImgPrefab;
        /// <summary>
        /// Set when the required golem starts being harvested at the tap stop, so the delayed hint
        /// is not created if the player acted before the delay ran out.
        /// </summary>
        private bool m_IsAlreadyTapHarvest;
        /// <summary>
        /// Set when the shop view opens at the first purchase stop or the first challenge stop; the
        /// delayed Arugira hint at the first purchase stop checks it before appearing.
        /// </summary>
        private bool m_IsAlreadyTapArugira;

        /// <summary>
        /// Picture shown after the soil purchase; it is closed and cleared before a new one is made
        /// and again when the purchase episode ends.
        /// </summary>
        private TutorialImg m_TutorialImg;

        /// <summary>
        /// Golem position given to StartStrengthGolemHarvestTutorial, used both for that tutorial's
        /// hint and to match OnStartHarvest.
        /// </summary>
        private int m_StrengthGolemPos;

        /// <summary>
        /// Records a CLOSE_RANKUP that arrived before the episode paused at the fifth challenge
        /// stop; Update then resumes that stop at once instead of showing a hint, and clears the
        /// flag.
        /// </summary>
        private bool m_IsAlreadyCloseRankup = false;


        #region 定数

        /// <summary>
        /// Section id passed with every episode played here, both stop-list and normal.
        /// </summary>
        private readonly int SECTION_ID = 99997;
        /// <summary>
        /// Episode ids chosen by the public PlayEpisode for each FarmTutorialState.
        /// </summary>
        private readonly int HARVEST_EPISODE_ID = 1023;
        private readonly int PURCHASE_EPISODE_ID = 1024;
        private readonly int MOVE_TO_GACHA_EPISODE_ID = 1025;
        private readonly int ARUGIRA_CHALLENGE_EPISODE_ID = 1026;
        private readonly int STRENGTH_GOLEM_HARVEST_EPISODE_ID = 1027;
        private readonly int GOLEM_UPGRADE_EPISODE_ID = 1028;

        /// <summary>
        /// Episode played without stops before the gacha stop episode, while the prevention
        /// collider is enabled.
        /// </summary>
        private readonly int MOVE_TO_GACHA_NORMAL_EPISODE_ID = 5;

        /// <summary>
        /// Scene numbers at which each episode pauses. Order matters: the CheckStateFor methods and
        /// event handlers address stops by index, so index 0 is the first stop and so on. With
        /// GOLEM_UPGRADE_STOP_LIST {1, 2, 6}, scenes 3 to 5 play on without waiting.
        /// </summary>
        private readonly List<int> HARVEST_STOP_LIST = new List<int> { 9, 10 };
        private readonly List<int> PURCHASE_STOP_LIST = new List<int> { 2, 3 };
        private readonly List<int> MOVE_TO_GACHA_STOP_LIST = new List<int> { 1 };
        private readonly List<int> ARUGIRA_CHALLENGE_STOP_LIST = new List<int> { 1, 2, 3, 4, 5 };
        private readonly List<int> STRENGTH_GOLEM_HARVEST_STOP_LIST = new List<int> { 1, 2 };
        private readonly List<int> GOLEM_UPGRADE_STOP_LIST = new List<int> { 1, 2, 6 };

        #endregion


        /// <summary>
        /// States registered with their state classes in Init. In the episode callbacks HARVEST
        /// leads to PURCHASE and PURCHASE leads to MOVE_TO_GACHA, while the last three are entered
        /// here only through their Start methods.
        /// </summary>
        public enum FarmTutorialState
        {
            HARVEST,
            PURCHASE,
            MOVE_TO_GACHA,
            ARUGIRA_CHALLENGE,
            STRENGTH_GOLEM_HARVEST,
            GOLEM_UPGRADE,
        }

        /// <summary>
        /// Events from the Arugira challenge screens, handled by OnChangeChallengeEvent; numbering
        /// starts at 1, so CLOSE_RANKUP is 6.
        /// </summary>
        public enum ChallengeEvent
        {
            TOUCH_CHALLENGE = 1,
            TOUCH_ITEM,
            GET_INCENTIVE,
            START_RANKUP,
            COMPLETE_RANKUP,
            CLOSE_RANKUP,
        }

        /// <summary>
        /// Each member's int value indexes STRENGTH_GOLEM_HARVEST_STOP_LIST in
        /// OnChangeStrengthGolemHarvestState: CompleteHarvest (0) matches scene 1 and
        /// UnlockGolemUpgrade (1) matches scene 2, so the order must follow that list.
        /// </summary>
        public enum StrengthGolemHarvestState
        {
            CompleteHarvest,
            UnlockGolemUpgrade,
        }

        /// <summary>
        /// Steps of the golem upgrade flow reported to OnChangeGolemUpgradeState; each is checked
        /// against one of the GOLEM_UPGRADE_STOP_LIST stops.
        /// </summary>
        public enum GolemUpgradeState
        {
            OnTouchHouse,
            OnChangeLab,
            OnTouchGolem,
            OnTouchUpgrade,
            OnCompleteUpgrade,
        }

        /// <summary>
        /// Holds the current FarmTutorialState and the state objects registered in Init; Update,
        /// PlayEpisode and every handler branch on its current state number.
        /// </summary>
        protected StateManager<FarmTutorialState, TutorialController> m_StateManager = new StateManager<FarmTutorialState, TutorialController>();

        /// <summary>
        /// The target state must already have been registered by Init.
        /// </summary>
        public void ChangeState(FarmTutorialState state)
        {
            m_StateManager.Change(state);
        }

        public FarmTutorialState GetCurrentStateNo()
        {
            return (m_StateManager.CurrentStateNo);
        }

        public FarmController FarmController
        {
            get { return m_Controller; }
        }

        /// <summary>
        /// Stores the controller and registers one state class for each FarmTutorialState, each
        /// given this controller; this must run before any ChangeState or Start method.
        /// </summary>
        public void Init(FarmController controller)
        {
            m_Controller = controller;

            m_StateManager.AddState(FarmTutorialState.HARVEST, typeof(State_Tutorial_Harvest), this);
            m_StateManager.AddState(FarmTutorialState.PURCHASE, typeof(State_Tutorial_Purchase), this);
            m_StateManager.AddState(FarmTutorialState.MOVE_TO_GACHA, typeof(State_Tutorial_MoveToGacha), this);
            m_StateManager.AddState(FarmTutorialState.ARUGIRA_CHALLENGE, typeof(State_Tutorial_ArugiraChallenge), this);
            m_StateManager.AddState(FarmTutorialState.STRENGTH_GOLEM_HARVEST, typeof(State_Tutorial_StrengthGolemHarvest), this);
            m_StateManager.AddState(FarmTutorialState.GOLEM_UPGRADE, typeof(State_Tutorial_GolemUpgrade), this);
        }

        /// <summary>
        /// The stored records are edited by GolemSettingForTap and GolemSettingForSwipe, so this
        /// must be set before the harvest tutorial reaches its first stop.
        /// </summary>
        public void SetUserGolemCurrents(JSONObject data)
        {
            m_UserGolemCurrents = data;
        }

        /// <summary>
        /// Sends the wrapped record set built by the two golem-setting methods to the farm's golem
        /// controller.
        /// </summary>
        private void SetGolemData(JSONObject data)
        {
            m_Controller.FarmView.GolemController.UpdateGolemData(data, false);
        }

        /// <summary>
        /// Per-frame driver. It acts only while the stop-list player is paused and no hint is
        /// pending, then lets the current state's check set up the stop. A scene that matches no
        /// branch changes nothing and is checked again on the next frame.
        /// </summary>
        private void Update()
        {
            // Returns while the episode is still playing, or before its first pause.
            if (CheckEpisodePlayerState() == false)
            {
                return;
            }

            // This stop is already set up and is waiting for its matching event.
            if (m_IsWaitingUserAction == true)
            {
                return;
            }

            switch (GetCurrentStateNo())
            {
                case FarmTutorialState.HARVEST:
                    {
                        CheckStateForHarvest();
                    }
                    break;
                case FarmTutorialState.PURCHASE:
                    {
                        CheckStateForPurchase();
                    }
                    break;
                case FarmTutorialState.MOVE_TO_GACHA:
                    {
                        CheckStateForMoveToGacha();
                    }
                    break;
                case FarmTutorialState.ARUGIRA_CHALLENGE:
                    {
                        CheckStateForArugiraChallenge();
                    }
                    break;
                case FarmTutorialState.STRENGTH_GOLEM_HARVEST:
                    {
                        CheckStateForStrengthGolemHarvest();
                    }
                    break;
                case FarmTutorialState.GOLEM_UPGRADE:
                    {
                        CheckStateForGolemUpgrade();
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }

        private void CheckStateForHarvest()
        {
            // Stop 9 teaches a single tap-harvest and stop 10 a swipe across eight golems; each
            // prepares golem times, clears old hints and shows its hint after a 1.2 delay.
            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            if (scene.number == HARVEST_STOP_LIST[0])
            {
                // Set first so that Update does not repeat this setup on the next frame.
                m_IsWaitingUserAction = true;

                GolemSettingForTap();

                DestroyEffect();

                // If OnStartHarvest already saw the target golem during the delay,
                // m_IsAlreadyTapHarvest is set and no hint is created.
                Util.SetTimeout(() =>
                {
                    if (m_IsAlreadyTapHarvest == true)
                    {
                        return;
                    }
                    // Placed in world space at the golem, offset 100 along negative z, with tap
                    // offset (0, 60).
                    CreateTapEffectGlobalPos(this.transform, m_Controller.FarmView.GolemController.GolemPos(HARVEST_TAP_GOLEM_POS) + Vector3.back * 100 , new Vector2(0, 60));
                }, 1.2f);
            }
            else if (scene.number == HARVEST_STOP_LIST[1])
            {
                m_IsWaitingUserAction = true;

                // Fills the working swipe list and rewrites the times of all eight swipe golems
                // before the hint is shown.
                GolemSettingForSwipe();

                DestroyEffect();

                Util.SetTimeout(() =>
                {
                    // The swipe hint is parented to this object but placed at the first swipe
                    // golem, shifted 10 down and 20 left; its children take this object's layer.
                    GameObject swipeEffect = (GameObject)(Instantiate(m_SwipeEffectPrefab));
                    swipeEffect.transform.parent = this.transform;
                    swipeEffect.transform.position = m_Controller.FarmView.GolemController.GolemPos(HARVEST_SWIPE_GOLEM_POS_LIST[0]) + Vector3.back * 100 + Vector3.down * 10 + Vector3.left * 20;
                    ChangeLayersRecursively(swipeEffect.transform, gameObject.layer);

                    float startPosX = m_Controller.FarmView.GolemController.GolemPos(HARVEST_SWIPE_GOLEM_POS_LIST[0]).x;
                    float endPosX = m_Controller.FarmView.GolemController.GolemPos(HARVEST_SWIPE_GOLEM_POS_LIST[HARVEST_SWIPE_GOLEM_POS_LIST.Count -1]).x;

                    // Swipe length is the x distance from the first to the last swipe golem. For
                    // example, with position 16 at x = -140 and position 23 at x = 210, distanceX
                    // is 350, which is handed to Init along with the farm camera.
                    float distanceX = endPosX - startPosX;

                    m_SwipeEffect = swipeEffect.GetComponent<SwipeEffect>();
                    m_SwipeEffect.Init(m_Controller.FarmView.Camera, distanceX);
                }, 1.2f);
            }
        }

        private void CheckStateForPurchase()
        {
            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            // Stop 2 shows the Arugira hint after a delay of 1, unless OnChangeShopView has
            // already set m_IsAlreadyTapArugira.
            if (scene.number == PURCHASE_STOP_LIST[0])
            {
                m_IsWaitingUserAction = true;

                DestroyEffect();

                Util.SetTimeout(() =>
                {
                    if (m_IsAlreadyTapArugira == true)
                    {
                        return;
                    }
                    CreateTapEffectGlobalPos(this.transform, m_Controller.FarmView.Arugira.CenterPos() + Vector3.back * 100, new Vector2(110, 10));
                }, 1);
            }
            else if (scene.number == PURCHASE_STOP_LIST[1])
            {
                // Stop 3 points at the soil item in the shop main view. Later shop events move or
                // remove this hint, and only OnCompletePurchase resumes the episode.
                m_IsWaitingUserAction = true;

                CreateTapEffectLocalPos(m_Controller.ShopView.ShopController.ShopMainView.MainItemTrans(FarmItem.ItemType.SOIL), Vector3.back * 100, new Vector2(160, -80 ));
            }
        }

        private void CheckStateForMoveToGacha()
        {
            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            // The only stop of this episode: the gacha footer button stays usable, and touching it
            // is what resumes the episode.
            if (scene.number == MOVE_TO_GACHA_STOP_LIST[0])
            {
                m_IsWaitingUserAction = true;

                DestroyEffect();

                // Quest, Status and Unit are locked and Gacha is unlocked; FooterLock(false) or
                // OnDestroy later undoes these locks.
                m_Controller.UiController.UiFooter.SetLock(UiController.MenuType.Quest, true);
                m_Controller.UiController.UiFooter.SetLock(UiController.MenuType.Status, true);
                m_Controller.UiController.UiFooter.SetLock(UiController.MenuType.Unit, true);
                m_Controller.UiController.UiFooter.SetLock(UiController.MenuType.Gacha, false);

                // This callback is the only way to resume this stop, and other menu types are
                // ignored. OnDestroy removes it.
                m_Controller.UiController.UiFooter.SetOnTouchCallBack((type) =>
                    {
                        if (type == UiController.MenuType.Gacha)
                        {
                            DestroyEffect();
                            m_IsWaitingUserAction = false;
                            m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
                        }
                    });

                m_Controller.UiController.SetFooterVisible(true);

                // Hint is placed relative to the footer's gacha button, offset -100 in z.
                CreateTapEffectLocalPos(m_Controller.UiController.UiFooter.ButtonTrans(UiController.MenuType.Gacha), new Vector3(0, 0, -100), new Vector2(-20, 60));
            }
        }

        private void CheckStateForArugiraChallenge()
        {
            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            // The five challenge stops each place the hint on the next control to use: Arugira in
            // the farm, the challenge entry, the achieved entry, the achievement dialog button,
            // then the popup OK. OnChangeShopView and OnChangeChallengeEvent resume them.
            if (scene.number == ARUGIRA_CHALLENGE_STOP_LIST[0])
            {
                m_IsWaitingUserAction = true;
                CreateTapEffectGlobalPos(this.transform, m_Controller.FarmView.Arugira.CenterPos() + Vector3.back * 100, new Vector2(110, 10));
            }
            else if (scene.number == ARUGIRA_CHALLENGE_STOP_LIST[1])
            {
                m_IsWaitingUserAction = true;
                CreateTapEffectLocalPos(m_Controller.ShopView.ShopController.ShopMainView.ArugiraChallengeTrans, Vector3.back * 100, new Vector2(110, 10));
            }
            else if (scene.number == ARUGIRA_CHALLENGE_STOP_LIST[2])
            {
                m_IsWaitingUserAction = true;
                CreateTapEffectLocalPos(m_Controller.ShopView.ShopController.ArugiraChallengeView.AchievedTrans, Vector3.back * 100, new Vector2(110, 10));
            }
            else if (scene.number == ARUGIRA_CHALLENGE_STOP_LIST[3])
            {
                m_IsWaitingUserAction = true;
                CreateTapEffectLocalPos(PopupDialog.I.AchievementDialog.ButtonTrans, Vector3.back * 100, new Vector2(160, 0));
            }
            else if (scene.number == ARUGIRA_CHALLENGE_STOP_LIST[4])
            {
                // CLOSE_RANKUP arrived before this pause, so the stop is resumed directly without
                // a hint and the flag is reset.
                if (m_IsAlreadyCloseRankup == true)
                {
                    DestroyEffect();
                    m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
                    m_IsWaitingUserAction = false;
                    m_IsAlreadyCloseRankup = false;
                }
                else
                {
                    m_IsWaitingUserAction = true;
                    CreateTapEffectLocalPos(PopupDialog.I.ButtonTrans(PopupDialog.ButtonType.Ok), Vector3.back * 100, new Vector2(160, 0));
                }
            }
        }

        private void CheckStateForStrengthGolemHarvest()
        {
            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            // Stop 1 points at the golem from StartStrengthGolemHarvestTutorial; stop 2 only
            // waits, with no hint, for UnlockGolemUpgrade.
            if (scene.number == STRENGTH_GOLEM_HARVEST_STOP_LIST[0])
            {
                m_IsWaitingUserAction = true;
                CreateTapEffectGlobalPos(this.transform, m_Controller.FarmView.GolemController.GolemPos(m_StrengthGolemPos) + Vector3.back * 100, new Vector2(0, 60));
            }
            else if (scene.number == STRENGTH_GOLEM_HARVEST_STOP_LIST[1])
            {
                m_IsWaitingUserAction = true;
            }
        }

        private void CheckStateForGolemUpgrade()
        {
            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            // Stop 1 points at the witch house, stop 2 at the Fencer board in the lab selection
            // view, pushed 500 back in z rather than 100, and stop 6 at the upgrade button.
            if (scene.number == GOLEM_UPGRADE_STOP_LIST[0])
            {
                m_IsWaitingUserAction = true;
                CreateTapEffectGlobalPos(this.transform, m_Controller.FarmView.WitchHouse.CenterPos() + Vector3.back * 100, new Vector2(120, 10));
            }
            else if (scene.number == GOLEM_UPGRADE_STOP_LIST[1])
            {
                m_IsWaitingUserAction = true;
                CreateTapEffectLocalPos(m_Controller.LabView.SelectView.UnitBoardTrans(LabView.UnitType.Fencer), Vector3.back * 500, new Vector2(160, -90));
            }
            else if (scene.number == GOLEM_UPGRADE_STOP_LIST[2])
            {
                m_IsWaitingUserAction = true;
                CreateTapEffectLocalPos(m_Controller.LabView.UpgradeView.GolemInfo.UpgradeFrame.UpgradeBtnTrans, Vector3.back * 100, new Vector2(60, 60));
            }
        }

        /// <summary>
        /// World position is set after parenting, so the hint sits at pos whatever the parent's
        /// transform.
        /// </summary>
        private void CreateTapEffectGlobalPos(Transform trans, Vector3 pos, Vector2 tapPos)
        {
            CreateTapEffect(trans, tapPos);
            m_TapEffect.transform.position = pos;
        }

        /// <summary>
        /// Local position is set relative to trans; as a child, the hint moves with that target.
        /// </summary>
        private void CreateTapEffectLocalPos(Transform trans, Vector3 pos, Vector2 tapPos)
        {
            CreateTapEffect(trans, tapPos);
            m_TapEffect.transform.localPosition = pos;
        }

        /// <summary>
        /// Clears old hints, clones the prefab under trans, gives every descendant of the clone the
        /// layer of trans, and sets the tap offset. The caller sets the position afterwards, which
        /// is why m_TapEffect is assigned here.
        /// </summary>
        private void CreateTapEffect(Transform trans, Vector2 tapPos)
        {
            DestroyEffect();

            GameObject tapEffect = (GameObject)(Instantiate(m_TapEffectPrefab));
            tapEffect.transform.parent = trans;
            ChangeLayersRecursively(tapEffect.transform, trans.gameObject.layer);

            m_TapEffect = tapEffect.GetComponent<TapEffect>();
            m_TapEffect.SetTapPos(tapPos);
        }

        /// <summary>
        /// If the soil item is already purchased, HARVEST and PURCHASE are skipped and the flow
        /// starts at MOVE_TO_GACHA.
        /// </summary>
        public void StartHarvestTutorial()
        {
            if (m_Controller.ShopView.ShopController.SelectItemView.GetItem(FarmItem.ItemType.SOIL, SOIL_ITEM_ID).IsPurchased() == true)
            {
                ChangeState(FarmTutorialState.MOVE_TO_GACHA);
            }
            else
            {
                ChangeState(FarmTutorialState.HARVEST);
            }
        }

        public void StartArugiraChallengeTutorial()
        {
            ChangeState(FarmTutorialState.ARUGIRA_CHALLENGE);
        }

        /// <summary>
        /// The position is stored before the state change so that the stop-1 hint and
        /// OnStartHarvest see it.
        /// </summary>
        public void StartStrengthGolemHarvestTutorial(int pos)
        {
            m_StrengthGolemPos = pos;
            ChangeState(FarmTutorialState.STRENGTH_GOLEM_HARVEST);
        }

        public void StartGolemUpgradeTutorial()
        {
            ChangeState(FarmTutorialState.GOLEM_UPGRADE);
        }

        /// <summary>
        /// Plays the episode for the current state, with a completion callback that moves on.
        /// HARVEST switches to PURCHASE; PURCHASE closes the tutorial picture and switches to
        /// MOVE_TO_GACHA.
        /// </summary>
        public void PlayEpisode()
        {
            switch (GetCurrentStateNo())
            {
                case FarmTutorialState.HARVEST:
                    {
                        PlayEpisode(HARVEST_EPISODE_ID, HARVEST_STOP_LIST, () =>
                            {
                                ChangeState(FarmTutorialState.PURCHASE);
                            });
                    }
                    break;
                case FarmTutorialState.PURCHASE:
                    {
                        PlayEpisode(PURCHASE_EPISODE_ID, PURCHASE_STOP_LIST, () =>
                            {
                                if (m_TutorialImg != null)
                                {
                                    m_TutorialImg.Close();
                                    m_TutorialImg = null;
                                }
                                ChangeState(FarmTutorialState.MOVE_TO_GACHA);
                            });
                    }
                    break;
                case FarmTutorialState.MOVE_TO_GACHA:
                    {
                        // The prevention collider is enabled during the stop-free episode and
                        // disabled before the stop-list episode starts.
                        m_Controller.PreventionCollider.enabled = true;
                        PlayNormalEpisode(MOVE_TO_GACHA_NORMAL_EPISODE_ID, () =>
                            {
                                m_Controller.PreventionCollider.enabled = false;
                                PlayEpisode(MOVE_TO_GACHA_EPISODE_ID, MOVE_TO_GACHA_STOP_LIST, () =>
                                    {
                                        // Once the gacha stop episode ends, completion is sent to
                                        // the tutorial manager, then the loading screen is shown,
                                        // the asset bundles for the gacha tutorial scene are
                                        // fetched and that scene is opened, each step inside the
                                        // previous one's callback.
                                        m_Controller.UiController.NativeSceneManager.TutorialManager.SendTutorialComplete(201, () =>
                                            {
                                                m_Controller.UiController.NativeSceneManager.ShowLoadingScreen(true, () =>
                                                    {
                                                        AstBundles.Get(NativeSceneManager.Scene.TutorialTallafenGacha, (astKeyList) =>
                                                            {
                                                                m_Controller.UiController.NativeSceneManager.OpenScene(NativeSceneManager.Scene.TutorialTallafenGacha.ToString(), astKeyList, false, true, true);
                                                            });
                                                    });
                                            });
                                    });
                            });
                    }
                    break;
                case FarmTutorialState.ARUGIRA_CHALLENGE:
                    {
                        // The last three tutorials keep the header and footer visible during the
                        // episode, and unlock the footer at the end before notifying
                        // FarmController.
                        PlayEpisode(ARUGIRA_CHALLENGE_EPISODE_ID, ARUGIRA_CHALLENGE_STOP_LIST, () =>
                            {
                                FooterLock(false);
                                m_Controller.OnCompleteArugiraChallengeTutorial();
                            }, true, true);
                    }
                    break;
                case FarmTutorialState.STRENGTH_GOLEM_HARVEST:
                    {
                        PlayEpisode(STRENGTH_GOLEM_HARVEST_EPISODE_ID, STRENGTH_GOLEM_HARVEST_STOP_LIST, () =>
                            {
                                FooterLock(false);
                                // FarmController hears of the strength golem completion only after
                                // a 2.0 delay.
                                Util.SetTimeout(() =>
                                    {
                                        m_Controller.OnCompleteStrengthGolemHarvestTutorial();
                                    }, 2.0f);
                            }, true, true);
                    }
                    break;
                case FarmTutorialState.GOLEM_UPGRADE:
                    {
                        PlayEpisode(GOLEM_UPGRADE_EPISODE_ID, GOLEM_UPGRADE_STOP_LIST, () =>
                            {
                                FooterLock(false);
                                m_Controller.OnCompleteGolemUpgradeTutorial();
                            }, true, true);
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces any previous episode controller, then hooks the simple scene type so the player
        /// pauses on each stop-list scene once it reaches Wait or WaitingVoice. That pause is what
        /// Update waits for.
        /// </summary>
        private void PlayEpisode(int episodeId, List<int> stopNumberList, Action callback, bool headerVisible, bool footerVisible)
        {
            if (m_EpisodeController != null)
            {
                Destroy(m_EpisodeController.gameObject);
                m_EpisodeController = null;
            }

            GameObject controller = (GameObject)(Instantiate(m_EpisodeControllerPrefab));
            controller.transform.parent = this.transform;
            m_EpisodeController = controller.GetComponent<EpisodeController>();

            m_EpisodeController.SetEpisodeSceneCallback(EpisodeScene.SCENE_TYPE_SIMPLE, (episodeScenePlayer) =>
                {
                    EpisodeSceneSimplePlayer player = episodeScenePlayer as EpisodeSceneSimplePlayer;
                    EpisodeScene scene = player.GetCurrentEpisodeScene();

                    if (scene != null)
                    {
                        // Scenes not on the list play through untouched.
                        if (stopNumberList.Contains(scene.number))
                        {
                            if (player.state == EpisodeSceneSimplePlayer.State.Wait || player.state == EpisodeSceneSimplePlayer.State.WaitingVoice)
                            {
                                player.SetState(EpisodeSceneSimplePlayer.State.Pause);
                                // Assigned only at a pause, so m_EpisodePlayer refers to a player
                                // that has stopped at least once.
                                m_EpisodePlayer = player;
                                // The upgrade episode uses camera depth 54, and every other
                                // stop-list episode uses 61.
                                if (episodeId == GOLEM_UPGRADE_EPISODE_ID)
                                {
                                    m_EpisodePlayer.SetCameraDepth(54);
                                }
                                else
                                {
                                    m_EpisodePlayer.SetCameraDepth(61);
                                }
                            }
                        }
                    }
                });

            m_EpisodeController.Play(SECTION_ID, episodeId, headerVisible, footerVisible, false, true, callback);
        }

        /// <summary>
        /// Overload that hides both header and footer.
        /// </summary>
        private void PlayEpisode(int episodeId, List<int> stopNumberList, Action callback)
        {
            PlayEpisode(episodeId, stopNumberList, callback, false, false);
        }

        /// <summary>
        /// Plays an episode with no scene hook, so it never pauses at a stop; a null callback is
        /// skipped.
        /// </summary>
        private void PlayNormalEpisode(int episodeId, Action callback)
        {
            if (m_EpisodeController != null)
            {
                Destroy(m_EpisodeController.gameObject);
                m_EpisodeController = null;
            }

            GameObject controller = (GameObject)(Instantiate(m_EpisodeControllerPrefab));
            controller.transform.parent = this.transform;
            m_EpisodeController = controller.GetComponent<EpisodeController>();

            m_EpisodeController.Play(SECTION_ID, episodeId, false, false, true, true, () =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
        }

        /// <summary>
        /// For every record, clears "mole" and writes five "times" entries. The golem at
        /// HARVEST_TAP_GOLEM_POS gets server time plus 0, 0.1, 0.2, 1.0 and 50 seconds, and all
        /// others get server time plus one day. The set is then sent to the golem controller.
        /// </summary>
        private void GolemSettingForTap()
        {
            foreach (var data in m_UserGolemCurrents.list)
            {
                data.SetField("mole", JSONObject.nullJO);

                // Times are based on the server's clock, not the device's.
                DateTime now = m_Controller.UiController.ServerNow;
                DateTime after = now.AddDays(1);
                JSONOutStream times = new JSONOutStream();

                if ((int)data.GetField("pos").n == HARVEST_TAP_GOLEM_POS)
                {
                    times.Content("1", now.ToString());
                    times.Content("2", now.AddSeconds(0.1).ToString());
                    times.Content("3", now.AddSeconds(0.2).ToString());
                    times.Content("4", now.AddSeconds(1.0).ToString());
                    times.Content("5", now.AddSeconds(50).ToString());
                }
                else
                {
                    times.Content("1", after.ToString());
                    times.Content("2", after.ToString());
                    times.Content("3", after.ToString());
                    times.Content("4", after.ToString());
                    times.Content("5", after.ToString());
                }

                // The serialized entries replace the record's "times" field as a JSON object.
                data.SetField("times", new JSONObject(times.Serialize()));
            }

            var obj = new JSONObject();
            obj.SetField("userGolemCurrents", m_UserGolemCurrents);
            SetGolemData(obj);
        }

        private void GolemSettingForSwipe()
        {
            // Appends the eight positions that OnCompleteHarvest removes one by one.
            m_HarvestSwipeGolemPosList.AddRange(HARVEST_SWIPE_GOLEM_POS_LIST);

            foreach (var data in m_UserGolemCurrents.list)
            {
                data.SetField("mole", JSONObject.nullJO);

                DateTime now = m_Controller.UiController.ServerNow;
                DateTime after = now.AddDays(1);
                JSONOutStream times = new JSONOutStream();

                // Same rule as GolemSettingForTap, except that every position in the working list
                // gets times close to now.
                if (m_HarvestSwipeGolemPosList.Contains((int)data.GetField("pos").n))
                {
                    times.Content("1", now.ToString());
                    times.Content("2", now.AddSeconds(0.1).ToString());
                    times.Content("3", now.AddSeconds(0.2).ToString());
                    times.Content("4", now.AddSeconds(1.0).ToString());
                    times.Content("5", now.AddSeconds(50).ToString());
                }
                else
                {
                    times.Content("1", after.ToString());
                    times.Content("2", after.ToString());
                    times.Content("3", after.ToString());
                    times.Content("4", after.ToString());
                    times.Content("5", after.ToString());
                }

                data.SetField("times", new JSONObject(times.Serialize()));
            }

            var obj = new JSONObject();
            obj.SetField("userGolemCurrents", m_UserGolemCurrents);
            SetGolemData(obj);
        }

        /// <summary>
        /// Called when a harvest begins. It only removes hints and never resumes the episode. It
        /// skips the waiting-flag check, so it also works during the 1.2 delay before a hint
        /// appears; at the tap stop, golem 19 marks the tap as done so the delayed hint is skipped.
        /// </summary>
        public void OnStartHarvest(int pos)
        {

            if (CheckEpisodePlayerState() == false)
            {
                return;
            }

            if (GetCurrentStateNo() == FarmTutorialState.HARVEST)
            {
                EpisodeScene scene = m_EpisodePlayer.GetCurrentEpisodeScene();

                if (scene.number == HARVEST_STOP_LIST[0])
                {
                    if (pos == HARVEST_TAP_GOLEM_POS)
                    {
                        m_IsAlreadyTapHarvest = true;
                        DestroyEffect();
                    }
                }
                else if (scene.number == HARVEST_STOP_LIST[1])
                {
                    if (HARVEST_SWIPE_GOLEM_POS_LIST.Contains(pos) == true)
                    {
                        DestroyEffect();
                    }
                }
            }
            else if (GetCurrentStateNo() == FarmTutorialState.STRENGTH_GOLEM_HARVEST)
            {
                if (m_StrengthGolemPos == pos)
                {
                    DestroyEffect();
                }
            }
        }

        /// <summary>
        /// Resumes the episode when the right harvests finish. At the tap stop only golem 19
        /// counts. At the swipe stop every listed position must finish once: after 16 to 22 one
        /// position is left, and finishing 23 empties the list and resumes. A repeated position is
        /// ignored because it has already been removed.
        /// </summary>
        public void OnCompleteHarvest(int pos)
        {
            if (CheckEpisodePlayerState() == false)
            {
                return;
            }

            if (m_IsWaitingUserAction == false)
            {
                return;
            }

            if (GetCurrentStateNo() != FarmTutorialState.HARVEST)
            {
                return;
            }

            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            if (scene.number == HARVEST_STOP_LIST[0])
            {
                if (pos == HARVEST_TAP_GOLEM_POS)
                {
                    m_IsWaitingUserAction = false;
                    m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
                }
            }
            else if (scene.number == HARVEST_STOP_LIST[1])
            {
                if (m_HarvestSwipeGolemPosList.Contains(pos) == true)
                {
                    DestroyEffect();
                    m_HarvestSwipeGolemPosList.Remove(pos);
                    if (m_HarvestSwipeGolemPosList.Count == 0)
                    {
                        m_IsWaitingUserAction = false;
                        m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Opening the shop view at the first purchase stop or the first challenge stop counts as
        /// touching Arugira: it sets the flag, removes the hint and resumes.
        /// </summary>
        public void OnChangeShopView()
        {
            if (CheckEpisodePlayerState() == false)
            {
                return;
            }

            if (m_IsWaitingUserAction == false)
            {
                return;
            }

            if (GetCurrentStateNo() == FarmTutorialState.PURCHASE)
            {
                var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

                if (scene.number == PURCHASE_STOP_LIST[0])
                {
                    m_IsAlreadyTapArugira = true;
                    DestroyEffect();
                    m_IsWaitingUserAction = false;
                    m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
                }
            }
            else if (GetCurrentStateNo() == FarmTutorialState.ARUGIRA_CHALLENGE)
            {
                var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

                if (scene.number == ARUGIRA_CHALLENGE_STOP_LIST[0])
                {
                    m_IsAlreadyTapArugira = true;
                    DestroyEffect();
                    m_IsWaitingUserAction = false;
                    m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
                }
            }
        }

        /// <summary>
        /// While waiting in the purchase tutorial, touching soil only removes the hint; the episode
        /// stays paused.
        /// </summary>
        public void OnTouchSoil()
        {
            if (CheckEpisodePlayerState() == false)
            {
                return;
            }

            if (m_IsWaitingUserAction == false)
            {
                return;
            }

            if (GetCurrentStateNo() != FarmTutorialState.PURCHASE)
            {
                return;
            }

            DestroyEffect();
        }

        public bool OnChangeChallengeEvent(ChallengeEvent challengeEvent)
        {
            // TOUCH_CHALLENGE and TOUCH_ITEM resume challenge stops 2 and 3 and return whether
            // they did.
            if (challengeEvent == ChallengeEvent.TOUCH_CHALLENGE)
            {
                return CheckWaitingState(FarmTutorialState.ARUGIRA_CHALLENGE, ARUGIRA_CHALLENGE_STOP_LIST[1]);
            }
            else if (challengeEvent == ChallengeEvent.TOUCH_ITEM)
            {
                return CheckWaitingState(FarmTutorialState.ARUGIRA_CHALLENGE, ARUGIRA_CHALLENGE_STOP_LIST[2]);
            }
            else if (challengeEvent == ChallengeEvent.GET_INCENTIVE)
            {
                // Places the hint on the popup OK button whatever the state, and always returns
                // true.
                CreateTapEffectLocalPos(PopupDialog.I.ButtonTrans(PopupDialog.ButtonType.Ok), Vector3.back * 100, new Vector2(160, 0));
                return true;
            }
            else if (challengeEvent == ChallengeEvent.START_RANKUP)
            {
                // Resumes stop 4 and hides the episode player after a 0.2 delay so the rank-up can
                // show; true is returned either way.
                if (CheckWaitingState(FarmTutorialState.ARUGIRA_CHALLENGE, ARUGIRA_CHALLENGE_STOP_LIST[3]))
                {
                    Util.SetTimeout(() =>
                        {
                            m_EpisodePlayer.gameObject.SetActive(false);
                        }, 0.2f);
                }
                return true;
            }
            else if (challengeEvent == ChallengeEvent.COMPLETE_RANKUP)
            {
                // Shows the episode player again after the rank-up, without checking the state.
                m_EpisodePlayer.gameObject.SetActive(true);
                return true;
            }
            else if (challengeEvent == ChallengeEvent.CLOSE_RANKUP)
            {
                // Returns true when this resumed stop 5. Otherwise it records the close so that
                // Update resumes stop 5 when the player pauses there, and returns false.
                if (CheckWaitingState(FarmTutorialState.ARUGIRA_CHALLENGE, ARUGIRA_CHALLENGE_STOP_LIST[4]))
                {
                    m_IsAlreadyCloseRankup = false;
                    return true;
                }
                else
                {
                    m_IsAlreadyCloseRankup = true;
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Only checks and changes nothing: true when the player is paused, a hint is pending and
        /// the tutorial is in the given state.
        /// </summary>
        private bool CheckWaitingState(FarmTutorialState state)
        {
            if (CheckEpisodePlayerState() == false)
            {
                return false;
            }

            if (m_IsWaitingUserAction == false)
            {
                return false;
            }

            if (GetCurrentStateNo() != state)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the one-argument form, this also acts: when the paused scene equals episodeNumber
        /// it removes the hint, clears the waiting flag and resumes the episode, then returns true.
        /// </summary>
        private bool CheckWaitingState(FarmTutorialState state, int episodeNumber)
        {
            if (CheckWaitingState(state) == false)
            {
                return false;
            }

            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            if (scene.number == episodeNumber)
            {
                DestroyEffect();
                m_IsWaitingUserAction = false;
                m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the hint to the soil entry in the item list. It checks only state and waiting, so
        /// it works at either purchase stop.
        /// </summary>
        public void OnChangeShopItemListView()
        {
            if (CheckWaitingState(FarmTutorialState.PURCHASE) == false)
            {
                return;
            }

            CreateTapEffectLocalPos(m_Controller.ShopView.ShopController.SelectItemView.SelectItemTrans(FarmItem.ItemType.SOIL, SOIL_ITEM_ID), Vector3.back * 100, new Vector2(65, -120));
        }

        /// <summary>
        /// Moves the hint to the purchase button in the change view.
        /// </summary>
        public void OnChangeShopItemChangeView()
        {
            if (CheckWaitingState(FarmTutorialState.PURCHASE) == false)
            {
                return;
            }

            CreateTapEffectLocalPos(m_Controller.ShopView.ShopController.ChangeItemView.PurchaseButtonTrans(), Vector3.back * 100, new Vector2(110, 30));
        }

        /// <summary>
        /// Removes the hint once the purchase button is touched; the episode stays paused until
        /// OnCompletePurchase.
        /// </summary>
        public void OnTouchPurchaseButton()
        {
            if (CheckWaitingState(FarmTutorialState.PURCHASE) == false)
            {
                return;
            }

            DestroyEffect();
        }

        /// <summary>
        /// At the third scene this removes the hint and any old picture. After a 2.0 delay it
        /// resumes the episode and builds a new picture under the farm view, 500 back in z, from
        /// the sprite of the Tutorial/Tutorial01 resource.
        /// </summary>
        public void OnCompletePurchase()
        {
            if (CheckWaitingState(FarmTutorialState.PURCHASE) == false)
            {
                return;
            }

            var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

            if (scene.number == PURCHASE_STOP_LIST[1])
            {
                DestroyEffect();

                if (m_TutorialImg != null)
                {
                    m_TutorialImg.Close();
                    m_TutorialImg = null;
                }

                Util.SetTimeout(() =>
                    {
                        // The waiting flag stays true until now, so Update does not set up this
                        // stop again during the delay.
                        m_IsWaitingUserAction = false;
                        m_EpisodePlayer.SetState(EpisodeSceneSimplePlayer.State.StartClearMessage);
                        GameObject tutorialImg = (GameObject)(Instantiate(m_TutorialImgPrefab));
                        tutorialImg.transform.parent = m_Controller.FarmView.transform;
                        tutorialImg.transform.localPosition = Vector3.back * 500;
                        GameObject tutorialImgC = (GameObject)(Instantiate(Resources.Load("Tutorial/Tutorial01") as GameObject));
                        m_TutorialImg = tutorialImg.GetComponent<TutorialImg>();
                        m_TutorialImg.Init(tutorialImgC.GetComponent<SpriteRenderer>().sprite, false);
                        // The loaded resource copy is only a sprite source and is destroyed once
                        // the picture has its sprite.
                        Destroy(tutorialImgC);
                    }, 2.0f);
            }
        }

        public void OnChangeStrengthGolemHarvestState(StrengthGolemHarvestState state)
        {
            // The cast turns the enum into an index, so CompleteHarvest resumes scene 1 and
            // UnlockGolemUpgrade resumes scene 2.
            CheckWaitingState(FarmTutorialState.STRENGTH_GOLEM_HARVEST, STRENGTH_GOLEM_HARVEST_STOP_LIST[(int)state]);
        }

        public bool OnChangeGolemUpgradeState(GolemUpgradeState state)
        {
            // OnTouchHouse only removes the hint at stop 1 and returns true; the episode resumes
            // later, when OnChangeLab matches the same stop.
            if (state == GolemUpgradeState.OnTouchHouse)
            {
                if (CheckWaitingState(FarmTutorialState.GOLEM_UPGRADE) == false)
                {
                    return false;
                }

                var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

                if (scene.number != GOLEM_UPGRADE_STOP_LIST[0])
                {
                    return false;
                }

                DestroyEffect();

                return true;
            }
            else if (state == GolemUpgradeState.OnChangeLab)
            {
                return CheckWaitingState(FarmTutorialState.GOLEM_UPGRADE, GOLEM_UPGRADE_STOP_LIST[0]);
            }
            else if (state == GolemUpgradeState.OnTouchGolem)
            {
                // Touching the golem resumes stop 2.
                return CheckWaitingState(FarmTutorialState.GOLEM_UPGRADE, GOLEM_UPGRADE_STOP_LIST[1]);
            }
            else if (state == GolemUpgradeState.OnTouchUpgrade)
            {
                // Touching upgrade resumes stop 6 and hides the episode player after a 0.2 delay;
                // OnCompleteUpgrade shows it again without checking the state.
                if (CheckWaitingState(FarmTutorialState.GOLEM_UPGRADE, GOLEM_UPGRADE_STOP_LIST[2]) == false)
                {
                    return false;
                }

                Util.SetTimeout(() =>
                    {
                        m_EpisodePlayer.gameObject.SetActive(false);
                    }, 0.2f);

                return true;
            }
            else if (state == GolemUpgradeState.OnCompleteUpgrade)
            {
                m_EpisodePlayer.gameObject.SetActive(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when a stop-list player exists and is paused; every handler starts from this
        /// check.
        /// </summary>
        private bool CheckEpisodePlayerState()
        {
            if (m_EpisodePlayer == null)
            {
                return false;
            }

            if (m_EpisodePlayer.state != EpisodeSceneSimplePlayer.State.Pause)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the layer of every descendant of trans, depth first; trans itself keeps its own
        /// layer.
        /// </summary>
        private void ChangeLayersRecursively(Transform trans, int layer)
        {
            int childCount = trans.childCount;

            for (int i = 0; i < childCount; ++i)
            {
                Transform childTrans = trans.GetChild(i);
                childTrans.gameObject.layer = layer;
                ChangeLayersRecursively(childTrans, layer);
            }
        }

        /// <summary>
        /// Removes both kinds of hint and clears their fields; when neither exists it does nothing.
        /// </summary>
        public void DestroyEffect()
        {
            if (m_TapEffect != null)
            {
                Destroy(m_TapEffect.gameObject);
                m_TapEffect = null;
            }
            if (m_SwipeEffect != null)
            {
                Destroy(m_SwipeEffect.gameObject);
                m_SwipeEffect = null;
            }
        }

        /// <summary>
        /// True only while waiting at the first challenge stop or the first purchase stop, the two
        /// stops whose hint points at Arugira.
        /// </summary>
        public bool IsWaitingForArugiraTouch()
        {
            if (GetCurrentStateNo() == FarmTutorialState.ARUGIRA_CHALLENGE)
            {
                if (CheckWaitingState(FarmTutorialState.ARUGIRA_CHALLENGE) == false)
                {
                    return false;
                }

                var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

                if (scene.number != ARUGIRA_CHALLENGE_STOP_LIST[0])
                {
                    return false;
                }
                return true;
            }
            else if (GetCurrentStateNo() == FarmTutorialState.PURCHASE)
            {
                if (CheckWaitingState(FarmTutorialState.PURCHASE) == false)
                {
                    return false;
                }

                var scene = m_EpisodePlayer.GetCurrentEpisodeScene();

                if (scene.number != PURCHASE_STOP_LIST[0])
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public bool IsArugiraChallengeTutorial()
        {
            if (GetCurrentStateNo() == FarmTutorialState.ARUGIRA_CHALLENGE)
            {
                return true;
            }
            return false;
        }

        public bool IsGolemUpgradeTutorial()
        {
            if (GetCurrentStateNo() == FarmTutorialState.GOLEM_UPGRADE)
            {
                return true;
            }
            return false;
        }

        public bool IsStrengthGolemHarvestTutorial()
        {
            if (GetCurrentStateNo() == FarmTutorialState.STRENGTH_GOLEM_HARVEST)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Farm, Quest and Status follow isLock. Unit and Gacha change only when the tutorial
        /// manager does not hold them locked, so unlocking here leaves those locks in place.
        /// </summary>
        public void FooterLock(bool isLock)
        {
            UiController controller = UiController.GetInstanceIfPossible();
            if (controller == null)
            {
                return;
            }

            controller.UiFooter.SetLock(UiController.MenuType.Farm, isLock);
            controller.UiFooter.SetLock(UiController.MenuType.Quest, isLock);
            controller.UiFooter.SetLock(UiController.MenuType.Status, isLock);

            if (controller.NativeSceneManager.TutorialManager.IsFooterUnitLock() == false)
            {
                controller.UiFooter.SetLock(UiController.MenuType.Unit, isLock);
            }

            if (controller.NativeSceneManager.TutorialManager.IsFooterGachaLock() == false)
            {
                controller.UiFooter.SetLock(UiController.MenuType.Gacha, isLock);
            }
        }

        /// <summary>
        /// Removes the footer callback set at the gacha stop and unlocks the footer under the same
        /// Unit and Gacha rules as FooterLock; it does nothing when no UiController instance
        /// exists.
        /// </summary>
        private void OnDestroy()
        {
            UiController controller = UiController.GetInstanceIfPossible();
            if (controller == null)
            {
                return;
            }

            controller.UiFooter.SetOnTouchCallBack(null);
            controller.UiFooter.SetLock(UiController.MenuType.Farm, false);
            controller.UiFooter.SetLock(UiController.MenuType.Quest, false);
            controller.UiFooter.SetLock(UiController.MenuType.Status, false);

            if (controller.NativeSceneManager.TutorialManager.IsFooterUnitLock() == false)
            {
                controller.UiFooter.SetLock(UiController.MenuType.Unit, false);
            }

            if (controller.NativeSceneManager.TutorialManager.IsFooterGachaLock() == false)
            {
                controller.UiFooter.SetLock(UiController.MenuType.Gacha, false);
            }
        }
    }
}
