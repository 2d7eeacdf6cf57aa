/*
 * Shows the player's characters as a scrollable grid of thumbnails for choosing a leader, with
 * cycling buttons that filter by unit type and rarity and pick the sort stat. On show it clears
 * the slide frame, builds one thumbnail per user character from the model manager and, once the
 * user settings model answers, calls DrawUserCharaList to sort, filter, lay out and size the
 * scroll range. Each touch handler advances its state field, refreshes its button visuals and
 * redraws, so m_userCharas and the three state fields are shared by every handler. Slide input
 * reaches OnMove through the receiver registration made in OnInit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Tallafen.Status {
    public class LeaderListView : ViewBase<StatusController>, Common.ISlideEventReceiver {        
        // Slide
        [SerializeField] private GameObject m_SlideFramePrefab;
        /// <summary>
        /// Created from m_SlideFramePrefab in OnInit and destroyed in OnDestroy; visible thumbnails
        /// are parented to its OriginTrans.
        /// </summary>
        private Common.SlideFrame m_SlideFrame;

        [SerializeField] private Common.CharaThumbCommon thumbnailPrefab;
        [SerializeField] private TextMesh charaCount;
        [SerializeField] private Tallafen.Units.SortAndFilterField m_SortFilter;

        // 絞り込み
        [SerializeField] private List<GameObject> m_WhereUnitType;
        /// <summary>
        /// Current unit-type filter; its integer value indexes m_WhereUnitType, so that list must
        /// hold one button per enum member in enum order.
        /// </summary>
        private LeaderListView.WhereUnitState m_whereUnitType;

        [SerializeField] private List<GameObject> m_WhereRarity;
        /// <summary>
        /// Display label for each rarity filter state.
        /// </summary>
        public Dictionary<WhereRarityState, string> WhereRarity = new Dictionary<WhereRarityState, string>() {
            { WhereRarityState.ALL, "ALL" },
            { WhereRarityState.N, "★" },
            { WhereRarityState.N_PLUS, "★★" },
            { WhereRarityState.R, "★★★" },
            { WhereRarityState.SR, "★★★★" }
        };
        /// <summary>
        /// Current rarity filter; its integer value indexes m_WhereRarity in the same way as the
        /// unit-type filter.
        /// </summary>
        private LeaderListView.WhereRarityState m_whereRarity;

        // ソート
        [SerializeField] private List<GameObject> m_OrderType;
        /// <summary>
        /// Display label for each sort state.
        /// </summary>
        public Dictionary<OrderState, string> OrderType = new Dictionary<OrderState, string>() {
            { OrderState.LEVEL, "LEVEL"},
            { OrderState.HP, "HP"},
            { OrderState.ATK, "ATK" }
        };
        /// <summary>
        /// Current sort stat; ChangeSortButton matches it against button GameObject names, not list
        /// indices.
        /// </summary>
        private LeaderListView.OrderState m_orderType;

        /// <summary>
        /// Every thumbnail built in OnShow, reordered in place by each DrawUserCharaList call;
        /// filtered-out entries stay in the list but are deactivated.
        /// </summary>
        public List<Common.CharaThumbCommon> m_userCharas { get; private set; }

        #region protected functions

        /// <summary>
        /// 初期化
        /// </summary>
        protected override void OnInit() {
            // スクロール生成
            GameObject obj = Instantiate(this.m_SlideFramePrefab) as GameObject;
            // The frame sits 230 units above this view and 2 units toward the camera, so
            // thumbnails placed at z -1 inside it stay in front.
            obj.transform.parent = this.transform;
            obj.transform.localPosition = new Vector3(0.0f, 230.0f, -2.0f);
            m_SlideFrame = obj.GetComponent<Common.SlideFrame>();
            // The frame starts with scrolling disabled; OnShow and DrawUserCharaList enable it
            // once content exists.
            m_SlideFrame.Init(0.0f);
            m_SlideFrame.SetEnable(false);
            // Registers for slide input so OnMove receives drag deltas; OnDestroy removes the
            // registration.
            Controller.UiController.AddSlideEventReceiver(this);
        }
        private void OnDestroy() {
            // The controller or its UI controller may already be gone during teardown, so
            // unregistering is guarded.
            if(Controller != null && Controller.UiController != null) {
                Controller.UiController.RemoveSlideEventReceiver(this);
            }
            if(m_SlideFrame != null) {
                Destroy(m_SlideFrame.gameObject);
                m_SlideFrame = null;
            }
        }
        public override void OnShow() {
            Controller.UiController.SetFooterVisible(false);
            Controller.UiController.SetTitle(Util.Translate("STATUS_TITLE_LEADER_LIST"));

            // Destroys the thumbnails from the previous showing that were parented to the frame;
            // the count is read once before the loop.
            for(int i = m_SlideFrame.OriginTrans.childCount, index = 0; index < i; index++) {
                GameObject child = m_SlideFrame.OriginTrans.GetChild(index).gameObject;
                Destroy(child);
            }

            Resources.UnloadUnusedAssets();

            // Deck data is handed to each thumbnail's Init along with its character JSON.
            var userDecks = Common.ModelManager<Common.UserDeckModelManager, Common.UserDeckModel>.I.Json;
            m_userCharas = new List<Common.CharaThumbCommon>();
            // Rebuilds m_userCharas from the character model; the thumbnails are drawn only after
            // the nested settings request returns.
            Common.ModelManager<Common.UserCharaModelManager, Common.UserCharaModel>.I.GetModel(delegate (JSONObject JsonUserChara) {
                int Count = 0;
                foreach(JSONObject userChara in JsonUserChara.list) {
                    Common.CharaThumbCommon charaThumb = Instantiate(this.thumbnailPrefab) as Common.CharaThumbCommon;
                    // Names come out as th000, th001 and so on, numbered in the order the model
                    // lists the characters.
                    charaThumb.name = "th" + Count.ToString("000");
                    charaThumb.Init(Controller, userChara, userDecks);
                    charaThumb.gameObject.layer = LayerMask.NameToLayer("HomeUI");
                    // The thumbnail and all its children are moved to the HomeUI layer so they
                    // render and take touches with the rest of the home UI.
                    Util.ChangeLayersRecursively(charaThumb.transform, "HomeUI");
                    // The lambda captures this iteration's own charaThumb, because the variable is
                    // declared inside the loop body.
                    charaThumb.OnTouchCallback = delegate {
                        // A faded thumbnail cannot be chosen as leader, so touching it only opens
                        // an OK dialog with an empty handler.
                        if(charaThumb.IsFadeActive()) {
                            Common.PopupBase<Common.PopupDialog>.I.OpenOk(Util.Translate("STATUS_SELECT_ERROR_LEADER"), delegate (Common.PopupDialog.ButtonType bType) { });
                        } else {
                            // The selected ucId must be set on the leader-set view before the
                            // state change shows that view.
                            Controller.LeaderSetView.setUserChara(charaThumb.charaThumbInfo.ucId);
                            Controller.ChangeState(StatusController.StatusState.LEADER_SET);
                        }
                    };
                    Count++;
                    m_userCharas.Add(charaThumb);
                }

                // The settings callback is the point where the first DrawUserCharaList runs; the
                // values it reads do not change the sort or filter.
                Common.ModelManager<Common.UserSettingModelManager, Common.UserSettingModel>.I.GetModel(delegate (JSONObject settingJson) {
                    string charaOrder = settingJson.GetField("charaListOrder").n.ToString();
                    string charaDesc = settingJson.GetField("charaListDesc").n.ToString();
                    DrawUserCharaList();
                }, null, false);
            }, null, false);

            // Scroll position and enabling are set here, after the model requests are issued;
            // DrawUserCharaList later sets the real range and enabled flag.
            m_SlideFrame.ResetPosition();
            m_SlideFrame.SetEnable(true);
            m_SlideFrame.gameObject.SetActive(true);

            // Animates the sort and filter bar into place each time the view is shown.
            this._PlayHeaderSlideIn();
        }
        /// <summary>
        /// Disables and hides the frame so it takes no slide input while another view is active.
        /// </summary>
        public override void OnHide() {
            m_SlideFrame.SetEnable(false);
            m_SlideFrame.gameObject.SetActive(false);
        }
        public override void OnTouchBackButton() {
            // The header flag decides whether Back leaves this scene or returns to the status top
            // view.
            if(Controller.UiController.UiHeader.MoveTouchLeader) {
                Controller.UiController.NativeSceneManager.OpenPrevScene();
            } else {
                Controller.TopView.OnTouchStatusButton();
            }
        }

        [Serializable]
        public enum WhereUnitState {
            ALL,
            SOLDIER,
            MAGICIAN,
            ANGEL,
            DEAMON,
            DRAGON,
            SPECIAL
        }

        /// <summary>
        /// Shows only the button for the current unit-type filter; every other entry in the list is
        /// deactivated first.
        /// </summary>
        public void ChangeWhereUnitTypeButton() {
            for(int i = 0; i < m_WhereUnitType.Count; i++) m_WhereUnitType[i].SetActive(false);
            m_WhereUnitType[(int)m_whereUnitType].SetActive(true);
        }

        /// <summary>
        /// Cycles ALL, SOLDIER, MAGICIAN, ANGEL, DEAMON, DRAGON, SPECIAL and back to ALL, then
        /// refreshes the button and redraws.
        /// </summary>
        public void OnTouchWhereUnitTypeButton() {
            switch(m_whereUnitType) {
                case WhereUnitState.ALL:
                    m_whereUnitType = WhereUnitState.SOLDIER;
                    break;
                case WhereUnitState.SOLDIER:
                    m_whereUnitType = WhereUnitState.MAGICIAN;
                    break;
                case WhereUnitState.MAGICIAN:
                    m_whereUnitType = WhereUnitState.ANGEL;
                    break;
                case WhereUnitState.ANGEL:
                    m_whereUnitType = WhereUnitState.DEAMON;
                    break;
                case WhereUnitState.DEAMON:
                    m_whereUnitType = WhereUnitState.DRAGON;
                    break;
                case WhereUnitState.DRAGON:
                    m_whereUnitType = WhereUnitState.SPECIAL;
                    break;
                case WhereUnitState.SPECIAL:
                    m_whereUnitType = WhereUnitState.ALL;
                    break;
            }

            ChangeWhereUnitTypeButton();
            DrawUserCharaList();
        }
        public enum WhereRarityState {
            ALL,
            N,
            N_PLUS,
            R,
            SR
        }
        /// <summary>
        /// Shows only the button for the current rarity filter.
        /// </summary>
        public void ChangeWhereRarityButton() {
            for(int i = 0; i < m_WhereRarity.Count; i++) m_WhereRarity[i].SetActive(false);
            m_WhereRarity[(int)m_whereRarity].SetActive(true);
        }

        /// <summary>
        /// Cycles ALL, N, N_PLUS, R, SR and back to ALL, then refreshes the button and redraws.
        /// </summary>
        public void OnTouchWhereRarityButton() {
            switch(m_whereRarity) {
                case WhereRarityState.ALL:
                    m_whereRarity = WhereRarityState.N;
                    break;
                case WhereRarityState.N:
                    m_whereRarity = WhereRarityState.N_PLUS;
                    break;
                case WhereRarityState.N_PLUS:
                    m_whereRarity = WhereRarityState.R;
                    break;
                case WhereRarityState.R:
                    m_whereRarity = WhereRarityState.SR;
                    break;
                case WhereRarityState.SR:
                    m_whereRarity = WhereRarityState.ALL;
                    break;
            }

            ChangeWhereRarityButton();
            DrawUserCharaList();
        }

        [Serializable]
        public enum OrderState {
            LEVEL,
            HP,
            ATK
        }
        /// <summary>
        /// Activates the sort button whose GameObject name is Level, Atk or Hp to match the current
        /// stat and deactivates all others, so those names must match exactly.
        /// </summary>
        public void ChangeSortButton() {
            string name = string.Empty;
            switch(m_orderType) {
                case OrderState.LEVEL:
                    name = "Level";
                    break;
                case OrderState.ATK:
                    name = "Atk";
                    break;
                case OrderState.HP:
                    name = "Hp";
                    break;
            }

            foreach(GameObject order in m_OrderType) {
                if(order.name == name) {
                    order.SetActive(true);
                } else {
                    order.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Cycles LEVEL to ATK to HP and back to LEVEL, which differs from the enum's declaration
        /// order.
        /// </summary>
        public void OnTouchSortButton() {
            switch(m_orderType) {
                case OrderState.LEVEL:
                    m_orderType = OrderState.ATK;
                    break;
                case OrderState.ATK:
                    m_orderType = OrderState.HP;
                    break;
                case OrderState.HP:
                    m_orderType = OrderState.LEVEL;
                    break;
            }

            ChangeSortButton();
            DrawUserCharaList();
        }

        /// <summary>
        /// Sorts m_userCharas descending by the current stat, then walks it once to apply both
        /// filters, place visible thumbnails in a grid, set the count label and size the scroll
        /// range.
        /// </summary>
        public void DrawUserCharaList() {
            switch(m_orderType) {
                case OrderState.LEVEL:
                    m_userCharas = m_userCharas.OrderByDescending(j => j.charaThumbInfo.level).ToList();
                    break;
                case OrderState.HP:
                    m_userCharas = m_userCharas.OrderByDescending(j => j.charaThumbInfo.hp).ToList();
                    break;
                case OrderState.ATK:
                    m_userCharas = m_userCharas.OrderByDescending(j => j.charaThumbInfo.atk).ToList();
                    break;
            }

            // Counts visible thumbnails only; it drives grid position and scroll range.
            int setCount = 0;
            for(int i = 0; i < m_userCharas.Count; i++) {
                Common.CharaThumbCommon charaThumb = m_userCharas[i];
                var obj = charaThumb.gameObject;
                bool isVisible = true;
                // ALL leaves isVisible true; the other unit types keep only the matching type code
                // 1 to 5, and SPECIAL uses the thumbnail's own special-type check.
                switch(m_whereUnitType) {
                    case WhereUnitState.SOLDIER: // 戦士
                        if(charaThumb.charaThumbInfo.type != 1) {
                            isVisible = false;
                        }
                        break;
                    case WhereUnitState.MAGICIAN: // 魔法使い
                        if(charaThumb.charaThumbInfo.type != 2) {
                            isVisible = false;
                        }
                        break;
                    case WhereUnitState.ANGEL: // 天使
                        if(charaThumb.charaThumbInfo.type != 3) {
                            isVisible = false;
                        }
                        break;
                    case WhereUnitState.DEAMON: // 悪魔
                        if(charaThumb.charaThumbInfo.type != 4) {
                            isVisible = false;
                        }
                        break;
                    case WhereUnitState.DRAGON: // ドラゴン
                        if(charaThumb.charaThumbInfo.type != 5) {
                            isVisible = false;
                        }
                        break;
                    case WhereUnitState.SPECIAL: // 特殊キャラ
                        if(!charaThumb.IsSpecialTypeChara()) {
                            isVisible = false;
                        }
                        break;
                }

                // ALL keeps every rarity; SR, R, N_PLUS and N keep only rarity 40, 30, 20 and 10
                // respectively, and a thumbnail must pass both filters to stay visible.
                switch(m_whereRarity) {
                    case WhereRarityState.SR:
                        if(charaThumb.charaThumbInfo.rarity != 40) {
                            isVisible = false;
                        }
                        break;
                    case WhereRarityState.R:
                        if(charaThumb.charaThumbInfo.rarity != 30) {
                            isVisible = false;
                        }
                        break;
                    case WhereRarityState.N_PLUS:
                        if(charaThumb.charaThumbInfo.rarity != 20) {
                            isVisible = false;
                        }
                        break;
                    case WhereRarityState.N:
                        if(charaThumb.charaThumbInfo.rarity != 10) {
                            isVisible = false;
                        }
                        break;
                }

                // Each thumbnail shows the stat being sorted on, whether or not it passes the
                // filters.
                charaThumb.showParam(m_orderType);

                if(isVisible) {
                    obj.transform.parent = m_SlideFrame.OriginTrans;
                    // Five columns 125 apart from x -250 to 250 and rows 150 apart starting at y
                    // -50; the eighth visible thumbnail (setCount 7) lands at x 0, y -200.
                    obj.transform.localPosition = new Vector3((setCount % 5) * 125 - 250, -(setCount / 5) * 150 - 50, -1);
                    obj.SetActive(true);
                    setCount++;
                } else {
                    obj.SetActive(false);
                }
            }

            // The label counts every thumbnail, filtered or not, against the model's maxUc value.
            int userCharaSum = m_userCharas.Count();
            charaCount.text = string.Format(Util.Translate("UNIT_LIST_CHARA_NUM"), userCharaSum.ToString(), Common.ModelManager<Common.MyModelManager, Common.MyModel>.I.Json.GetField("maxUc").n.ToString());

            int active_count = setCount;
            // Up to 25 visible thumbnails (five rows) need no scrolling; beyond that the range
            // adds 150 per extra full row, so 32 gives (6 - 4) * 150 = 300.
            if(active_count > 25) {
                m_SlideFrame.SetSlideRange((active_count / 5 - 4) * 150);
                m_SlideFrame.SetEnable(true);
            } else {
                m_SlideFrame.SetSlideRange(0.0f);
                m_SlideFrame.SetEnable(false);
            }
            m_SlideFrame.ResetPosition();
        }
        #endregion

        #region slide touch function

        /// <summary>
        /// スライド操作
        /// </summary>
        public void OnMove(Vector2 move) {
            // Only the vertical part of the drag scrolls the frame.
            m_SlideFrame.Move(move.y);
        }

        /// <summary>
        /// The UI controller gets this view as the receiver's object.
        /// </summary>
        public UnityEngine.Object GetObject() {
            return this;
        }

        private void _PlayHeaderSlideIn() {

            // The bar is first placed at y 700 so it slides down to y 280 over a quarter second
            // with linear easing.
            Common.TransformWrapper.SetLocalPositionY(this.m_SortFilter.transform, 700f);

            iTween.ValueTo(this.m_SortFilter.gameObject, iTween.Hash(
                "from", 700f,
                "to", 280f,
                "time", 0.25f,
                "easetype", iTween.EaseType.linear,
                "onupdate", (System.Action<float>)((val) => {
                    Common.TransformWrapper.SetLocalPositionY(this.m_SortFilter.transform, val);
                }),
                "oncomplete", (System.Action)(() => {
                })
            ));
        }

        /// <summary>
        /// Resets all three states to ALL, ALL and LEVEL and updates the buttons; the list is
        /// redrawn only on the next DrawUserCharaList call.
        /// </summary>
        public void ResetSortButton() {
            m_whereUnitType = WhereUnitState.ALL;
            m_whereRarity = WhereRarityState.ALL;
            m_orderType = OrderState.LEVEL;

            ChangeWhereUnitTypeButton();
            ChangeWhereRarityButton();
            ChangeSortButton();
        }

        #endregion
    }
}
