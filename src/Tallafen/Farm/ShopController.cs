/*
 * Coordinates the farm shop's screens through a state machine. Init finds each child view by name,
 * initialises it with this controller and registers one state class per ShopState. The views then
 * call the select and purchase methods, which record the current item type and id and switch
 * states. Server requests go out through the FarmController, and their results come back through
 * the OnComplete methods, which play sounds, open PopupDialog prompts and return to the farm when
 * the current state calls for it. ArugiraChallenge is the fading signboard button on the main
 * view.
 */
using UnityEngine;
using Tallafen.Common;
using System;
using System.Collections.Generic;

namespace Tallafen.Farm {

    public class ShopController : MonoBehaviour
    {
        /// <summary>
        /// Holds the states registered in Init; ChangeState and GetCurrentStateNo both go through
        /// it.
        /// </summary>
        protected StateManager<ShopState, ShopController> m_StateManager = new StateManager<ShopState,ShopController>();

        private ShopView m_RootView;

        private ShopMainView m_ShopMainView;
        private SelectItemView m_SelectItemView;
        private ChangeItemView m_ChangeItemView;
        private SelectMoleItemView m_SelectMoleItemView;
        private ChangeMoleItemView m_ChangeMoleItemView;
        private ArugiraChallengeView m_ArugiraChallengeView;

        /// <summary>
        /// SelectMainItem sets the type, and SelectItem or SelectMoleItem sets the id. The farm and
        /// mole paths share this context, so later purchase, change and refresh calls act on
        /// whatever was chosen last.
        /// </summary>
        private FarmItem.ItemType m_CurrentItemType;
        private int m_CurrentItemId;

        private CenterFrame m_CenterFrame;

        public enum ShopState : int
        {
            MAIN,
            SELECT,
            CHANGE,
            MOLE_SELECT,
            MOLE_CHANGE,
            ARUGIRA_CHALLENGE
        }

        public void ChangeState(ShopState state)
        {
            m_StateManager.Change(state);
        }

        public ShopState GetCurrentStateNo()
        {
            return m_StateManager.CurrentStateNo;
        }

        public ShopView ShopView { get { return m_RootView; } }
        public ShopMainView ShopMainView { get { return m_ShopMainView; } }
        public SelectItemView SelectItemView { get { return m_SelectItemView; } }
        public ChangeItemView ChangeItemView { get { return m_ChangeItemView; } }
        public SelectMoleItemView SelectMoleItemView { get { return m_SelectMoleItemView; } }
        public ChangeMoleItemView ChangeMoleItemView { get { return m_ChangeMoleItemView; } }
        public ArugiraChallengeView ArugiraChallengeView { get { return m_ArugiraChallengeView; } }

        public FarmItem.ItemType CurrentItemType { get { return m_CurrentItemType; } }
        public CenterFrame CenterFrame { get { return m_CenterFrame; } }

        /// <summary>
        /// Set by SelectMoleItemView.SetItemList, true when any mole item in the list is in use.
        /// </summary>
        public bool MoleItemInUse { set; get; }

        public void Init(ShopView view)
        {
            m_RootView = view;

            m_CenterFrame = transform.FindChild("CenterFrame").GetComponent<CenterFrame>();
            m_CenterFrame.Init(new Vector3(0, m_RootView.Camera.orthographicSize, -10), Vector3.back * 10);

            // Each child view must exist under this transform with exactly this name. All views
            // are initialised before any state is registered.
            m_ShopMainView = transform.FindChild("ShopMainView").GetComponent<ShopMainView>();
            m_ShopMainView.Init(this);

            m_SelectItemView = transform.FindChild("SelectItemView").GetComponent<SelectItemView>();
            m_SelectItemView.Init(this);

            m_ChangeItemView = transform.FindChild("ChangeItemView").GetComponent<ChangeItemView>();
            m_ChangeItemView.Init(this);

            m_SelectMoleItemView = transform.FindChild("SelectMoleItemView").GetComponent<SelectMoleItemView>();
            m_SelectMoleItemView.Init(this);

            m_ChangeMoleItemView = transform.FindChild("ChangeMoleItemView").GetComponent<ChangeMoleItemView>();
            m_ChangeMoleItemView.Init(this);

            m_ArugiraChallengeView = transform.FindChild("ArugiraChallengeView").GetComponent<ArugiraChallengeView>();
            m_ArugiraChallengeView.Init(this);

            m_StateManager.AddState(ShopState.MAIN, typeof(State_ShopMain), this);
            m_StateManager.AddState(ShopState.SELECT, typeof(State_SelectItem), this);
            m_StateManager.AddState(ShopState.CHANGE, typeof(State_ChangeItem), this);
            m_StateManager.AddState(ShopState.MOLE_SELECT, typeof(State_SelectMoleItem), this);
            m_StateManager.AddState(ShopState.MOLE_CHANGE, typeof(State_ChangeMoleItem), this);
            m_StateManager.AddState(ShopState.ARUGIRA_CHALLENGE, typeof(State_ArugiraChallenge), this);
        }

        public void SetItemData(Dictionary<FarmItem.ItemType, Dictionary<int, FarmItem>> itemDataDict, Dictionary<FarmItem.ItemType, int> currentItemDict)
        {
            // For each type that has a current item, the main view shows that item. A current id
            // missing from itemDataDict throws here.
            foreach (FarmItem.ItemType type in currentItemDict.Keys)
            {
                m_ShopMainView.SetItem(itemDataDict[type][currentItemDict[type]]);
            }
            m_SelectItemView.SetItemList(itemDataDict);
        }

        public void UpdateItemList(FarmItem.ItemType type, JSONObject itemList)
        {
            foreach (JSONObject itemData in itemList.list)
            {
                // Each entry's numeric "id" field is cast to int and the item is looked up in the
                // FarmController, so the views show the controller's copy rather than the raw
                // JSON.
                UpdateItemData(m_RootView.FarmController.GetFarmItem(type, (int)itemData.GetField("id").n));
            }
            m_SelectItemView.UpdateList(type);
        }

        private void UpdateItemData(FarmItem item)
        {
            // The main view changes only for the in-use item, while the select list always
            // updates.
            if (item.IsInUse)
            {
                m_ShopMainView.SetItem(item);
            }
            m_SelectItemView.SetItem(item, true);

            // Only the id is compared, not the type, so the change screen refreshes whenever its
            // id matches.
            if (item.ItemId == m_CurrentItemId)
            {
                m_ChangeItemView.SetItemData(item);
            }
        }

        public void SetMoleItemData(Dictionary<int, MoleItem> moleItemDict, int inuseItemId)
        {
            // An id of -1 means no mole item is in use, so the main view's mole slot is cleared.
            if (inuseItemId == -1)
            {
                m_ShopMainView.RemoveMoleItem();
            }
            else
            {
                m_ShopMainView.SetMoleItem(moleItemDict[inuseItemId]);
            }
            m_SelectMoleItemView.SetItemList(moleItemDict);
        }

        public void SelectMainItem(FarmItem.ItemType type)
        {
            m_CurrentItemType = type;
            m_SelectItemView.ResetSlidePos(type);
            // The state switch waits for the main view's hide callback, so the select screen
            // starts only after the main view has finished hiding.
            m_ShopMainView.Hide(false, () =>
            {
                ChangeState(ShopState.SELECT);
            });
        }

        public void SelectMainMoleItem()
        {
            // The list position is reset before hiding, so the list opens scrolled to the in-use
            // mole item.
            m_SelectMoleItemView.ResetSlidePos();
            m_ShopMainView.Hide(false, () =>
            {
                ChangeState(ShopState.MOLE_SELECT);
            });
        }

        public void SelectItem(int id)
        {
            m_CurrentItemId = id;
            m_ChangeItemView.SetItemData(m_RootView.FarmController.GetFarmItem(m_CurrentItemType, m_CurrentItemId));
            ChangeState(ShopState.CHANGE);
        }

        public void SelectMoleItem(int id)
        {
            m_CurrentItemId = id;
            m_ChangeMoleItemView.SetItemData(m_RootView.FarmController.GetMoleItem(m_CurrentItemId));
            ChangeState(ShopState.MOLE_CHANGE);
        }

        public void PurchaseItem()
        {
            // Purchase sends only the id, while ChangeItem also sends the current type.
            m_RootView.FarmController.SendPurchaseFarmItem(m_CurrentItemId);
        }

        public void ChangeItem()
        {
            m_RootView.FarmController.SendChangeFarmItem(m_CurrentItemType, m_CurrentItemId);
        }

        public void PurchaseMoleItem()
        {
            m_RootView.FarmController.SendPurchaseMoleItem(m_CurrentItemId);
        }

        public void OnCompletePurchase()
        {
            App.PlaySound("FARM_GET_NEW_ITEM", 1, false);
            // During the harvest-and-purchase tutorial the bought item is equipped without asking.
            // Otherwise it is equipped only on a Yes answer.
            if(m_RootView.FarmController.IsHarvestAndPurchaseTutorial) {
                ChangeItem();
            } else {
                PopupDialog.I.OpenYesNo(Util.Translate("FARM_SHOP_CHANGE_CONFIRM"), (type) =>
                {
                    if (type == PopupDialog.ButtonType.Yes)
                    {
                        ChangeItem();
                    }
                });
            }
        }

        public void OnCompleteChange(FarmItem item)
        {
            m_ShopMainView.SetItem(item);
            // The shop closes back to the farm only when the change came from the CHANGE screen.
            // In any other state only the main view updates.
            if (GetCurrentStateNo() == ShopState.CHANGE)
            {
                m_RootView.ChangeStateToFarm();
                m_ChangeItemView.Hide(null);
                m_SelectItemView.Hide(false);
            }
        }

        public void RefreshInUseItem(FarmItem.ItemType type)
        {
            // This targets the in-use item of the given type, while the parameterless RefreshItem
            // targets the current selection.
            RefreshItem(type, m_RootView.FarmController.GetInUseFarmItem(type).ItemId);
        }

        public void RefreshItem()
        {
            RefreshItem(m_CurrentItemType, m_CurrentItemId);
        }

        private void RefreshItem(FarmItem.ItemType type, int id)
        {
            FarmItem item = m_RootView.FarmController.GetFarmItem(type, id);

            // The confirmation names the item and lists its refresh price as a money cost. The
            // request is sent only on Yes.
            String message = String.Format(Util.Translate("FARM_SHOP_REFRESH_CONFIRM"), item.ItemName);
            List<PopupItem> consumptionList = new List<PopupItem>()
            {
                new PopupItem(PopupItem.ItemType.Money, PopupItem.DisplayType.Consumption, item.RefreshPrice)
            };
            PopupDialog.I.OpenConsumption(message, consumptionList, (btnType) =>
            {
                if (btnType == PopupDialog.ButtonType.Yes)
                {
                    m_RootView.FarmController.SendRefreshFarmItem(type, id);
                }
            });
        }

        public void OnCompleteRefresh()
        {
            App.PlaySound("FARM_REFRESH_CONDITION", 1, false);
            PopupDialog.I.OpenOk(Util.Translate("FARM_SHOP_REFRESH_COMPLETE"), (type) =>
            {
            });
        }

        public void OnCompleteMoleItemPurchase()
        {
            PopupDialog.I.OpenOk(Util.Translate("FARM_SHOP_MOLE_WEAPON_PURCHASE_COMPLETE"), (type) =>
            {
                // The state is checked when OK is pressed, so the shop closes only if the mole
                // change screen is still current.
                if (GetCurrentStateNo() == ShopState.MOLE_CHANGE)
                {
                    m_RootView.ChangeStateToFarm();
                    m_ChangeMoleItemView.Hide(null);
                    m_SelectMoleItemView.Hide(false);
                }
            });
        }

        public void SetMoleItemRemainingTime(TimeSpan span)
        {
            // Both views receive the same span, so the main screen and the change screen show
            // matching times.
            m_ShopMainView.SetMoleItemRemainingTime(span);
            m_ChangeMoleItemView.SetRemainingTime(span);
        }

        public void SelectArugiraChallenge()
        {
            m_ShopMainView.Hide(false, () =>
            {
                ChangeState(ShopState.ARUGIRA_CHALLENGE);
            });
        }

        public void OnCompleteArugiraChallengeGetIncentive(JSONObject data)
        {
            // On error, the server's message is shown and achievements are requested again. The
            // challenge view reappears only if the shop is still in that state when the response
            // arrives.
            if (data.HasField("error")) {
                PopupDialog.I.OpenOk(data.GetField("error").str, delegate(PopupDialog.ButtonType type) {
                });
                ShopView.FarmController.AchievementRequest(delegate {
                    if (GetCurrentStateNo() == ShopState.ARUGIRA_CHALLENGE) {
                        m_ArugiraChallengeView.Show();
                    }
                }, false);
                return;
            }

            // A successful response carries exp and gold in clearIncentive, shown as rewards. The
            // levelUp field decides whether a rank-up sequence follows.
            JSONObject clearIncentive = data.GetField("clearIncentive");
            int exp = (int)clearIncentive.GetField("exp").n;
            int gold = (int)clearIncentive.GetField("gold").n;

            List<PopupItem> rewardList = new List<PopupItem>(){
                    new PopupItem(PopupItem.ItemType.Experience, PopupItem.DisplayType.Reward, exp),
                    new PopupItem(PopupItem.ItemType.Gold, PopupItem.DisplayType.Reward, gold)
                };

            m_ArugiraChallengeView.OnCompleteGetIncentive();

			PopupDialog.I.OpenReward(Util.Translate("FARM_SHOP_GET_INCENTIVE"), rewardList , delegate {
                JSONObject levelUp = data.GetField("levelUp");
                // A JSON null levelUp means no rank-up, and the list is refreshed with the true
                // flag.
                if (levelUp.type == JSONObject.Type.NULL) {
                    m_ArugiraChallengeView.UpdateItemListForResponse(data, true);
                } else {
                    int beforeLevel = (int)levelUp.GetField("beforeLevel").n;
                    int afterLevel = (int)levelUp.GetField("afterLevel").n;
                    ShopView.FarmController.OnChangeChallengeEvent(TutorialController.ChallengeEvent.START_RANKUP);
                    ShopView.FarmController.ProductionView.ShowRankUpEffect(beforeLevel, afterLevel);
                    // The rank-up reward popup opens 3 s after the effect starts, with the dialog
                    // background hidden until it closes. The tutorial receives START_RANKUP,
                    // COMPLETE_RANKUP and CLOSE_RANKUP in that order.
                    Util.SetTimeout(delegate {
                        JSONObject levelUpIncentive = data.GetField("levelUpIncentive");
                        int gold2 = (int)levelUpIncentive.GetField("gold").n;
                        int beforeMaxCE = (int)levelUpIncentive.GetField("beforeMaxCE").n;
                        int afterMaxCE = (int)levelUpIncentive.GetField("afterMaxCE").n;
                        int beforeMaxM = (int)levelUpIncentive.GetField("beforeMaxM").n;
                        int afterMaxM = (int)levelUpIncentive.GetField("afterMaxM").n;
                        List<PopupItem> rewardList2 = new List<PopupItem>(){
                                new PopupItem(PopupItem.ItemType.Gold, PopupItem.DisplayType.Reward, gold2, PopupItem.InputSizeType.Large, false),
                                new PopupItem(PopupItem.ItemType.CharaExp, PopupItem.DisplayType.InputTitle, beforeMaxCE, afterMaxCE,  PopupItem.InputSizeType.Large, Util.Translate("EXP_LIMIT")),
                                new PopupItem(PopupItem.ItemType.Golem, PopupItem.DisplayType.InputTitle, beforeMaxM, afterMaxM, PopupItem.InputSizeType.Large, Util.Translate("GOLEM_POINT_LIMIT"))
                            };
                        ShopView.FarmController.OnChangeChallengeEvent(TutorialController.ChallengeEvent.COMPLETE_RANKUP);
                        PopupDialog.I.SetVisibleBackground(false);
						PopupDialog.I.OpenReward(Util.Translate("FARM_SHOP_GET_RANK_UP_INCENTIVE"), rewardList2, delegate {
                            PopupDialog.I.SetVisibleBackground(true);
                            ShopView.FarmController.OnChangeChallengeEvent(TutorialController.ChallengeEvent.CLOSE_RANKUP);
                            ShopView.FarmController.ProductionView.HideRankUpEffect();
                            // If the house level changes between beforeLevel and afterLevel, the
                            // shop closes to the farm and the list updates with false. Otherwise
                            // the challenge screen stays and updates with true.
                            if(ShopView.FarmController.FarmView.WitchHouse.IsHouseLevelUp(beforeLevel, afterLevel)) {
                                m_RootView.ChangeStateToFarm();
						        m_ArugiraChallengeView.Hide(false);
                                m_ArugiraChallengeView.UpdateItemListForResponse(data, false);
                            } else {
                                m_ArugiraChallengeView.UpdateItemListForResponse(data, true);
                            }
                        }, new Vector3(0, -260, 0));
                    } , 3f);
                }
            });
            // GET_INCENTIVE fires right after the reward popup opens, before any of the popup
            // callbacks above run.
            ShopView.FarmController.OnChangeChallengeEvent(TutorialController.ChallengeEvent.GET_INCENTIVE);
        }
    }

    /// <summary>
    /// Signboard on the shop main view that fades in and out. Its collider is enabled only while it
    /// is fully shown, and a balloon appears when rewards are still unclaimed. Init must run first
    /// and leaves the board hidden.
    /// </summary>
    public class ArugiraChallenge : MonoBehaviour
    {
        exSprite m_WoodBoard;
        Collider m_Collider;
        Animation m_Animation;

        ShopMainView m_View;

        GameObject m_Balloon;

        public void Init(ShopMainView view)
        {
            m_View = view;
            m_WoodBoard = GetComponent<exSprite>();
            m_Collider = GetComponent<Collider>();
            m_Animation = GetComponent<Animation>();
            m_Balloon = transform.FindChild("ArugiraBalloon").gameObject;
            m_Balloon.SetActive(false);
            Hide(false, null);
        }

        private void SetAlphaColor(float alpha)
        {
            m_WoodBoard.color = new Color(m_WoodBoard.color.r, m_WoodBoard.color.g, m_WoodBoard.color.b, alpha);
        }

        public void PlayTouchAnim()
        {
            App.PlaySound("SELECT", 1, false);
            // Stopping first makes repeated taps restart the animation from its beginning.
            m_Animation.Stop();
            m_Animation.Play("SelectButton");
        }

        public void Show(bool isAnim)
        {
            // Stopping running tweens first lets Show interrupt a fade-out without the old tween's
            // oncomplete disabling the collider later.
            iTween.Stop(gameObject);
            m_Balloon.SetActive(false);
            // The reward check runs once at the start, so the balloon reflects the state when Show
            // was called.
            bool showBalloon = m_View.ShopController.ArugiraChallengeView.IsExistNotReceivedReword();
            if (isAnim)
            {
                iTween.ValueTo(gameObject, iTween.Hash(
                   "from", 0f,
                   "to", 1f,
                   "time", 0.25f,
                   "easetype", iTween.EaseType.easeOutQuad,
                   "onupdate", (Action<float>)delegate(float nowValue)
                   {
                       SetAlphaColor(nowValue);
                   },
                   "oncomplete", (Action)delegate()
                   {
                       // The collider turns on only after the fade-in ends, so taps during the
                       // fade are ignored.
                       m_Collider.enabled = true;
                       if (showBalloon)
                       {
                           m_Balloon.SetActive(true);
                       }
                   }
                ));
            }
            else
            {
                m_Collider.enabled = true;
                SetAlphaColor(1);

                if (showBalloon)
                {
                    m_Balloon.SetActive(true);
                }
            }
        }

        public void Hide(bool isAnim, Action callback)
        {
            // This stops any fade-in, so its oncomplete cannot re-enable the collider or the
            // balloon after hiding.
            iTween.Stop(gameObject);
            m_Balloon.SetActive(false);
            if (isAnim)
            {
                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", 1f,
                    "to", 0f,
                    "time", 0.25f,
                    "easetype", iTween.EaseType.easeOutQuad,
                    "onupdate", (Action<float>)delegate(float nowValue)
                    {
                        SetAlphaColor(nowValue);
                    },
                    "oncomplete", (Action)delegate()
                    {
                        // The callback runs after the fade-out and after input is disabled. The
                        // non-animated path calls it immediately.
                        m_Collider.enabled = false;
                        if (callback != null) callback();
                    }
                 ));
            }
            else
            {
                m_Collider.enabled = false;
                SetAlphaColor(0);

                if (callback != null) callback();
            }
        }

    }

}
