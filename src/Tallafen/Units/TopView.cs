/*
 * Drives the unit top screen: six menu buttons that slide in one after another, a row of seven
 * thumbnails showing the characters in the current deck, and a popup that spends gold to raise the
 * owned-character cap. OnInit sets up the popup's slide items once and creates the seven thumbnail
 * slots. OnShow resets the buttons and then chains four model fetches, each started inside the
 * previous callback, so ShowCharaBodies runs only after jsonUserCharas, jsonUserUnits and
 * m_userDecks are all filled. The cap popup opens through ShowMaxCharaPopup, and
 * OnTouchSubmitMaxCharaButton sends the request, with ajaxAccessFlg blocking repeat taps until a
 * dialog or the shop closes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Units
{
	public class TopView : ViewBase<UnitController>
    {
        /// <summary>
        /// Compared only against the cached gold value and shown in m_cookieCost; the request
        /// itself sends no amount.
        /// </summary>
        private const int REQUIRED_EXTEND_MAX_CHARA_NUM_GOLD = 5; //最大数拡張に必要なゴールド
        /// <summary>
        /// Added to the cached maxUc both for the popup preview and for the 200 cap check, e.g.
        /// maxUc 195 gives 200 and is allowed, while 196 gives 201 and is refused.
        /// </summary>
        private const int EXTEND_MAX_CHARA_NUM_VALUE = 5; //最大数拡張時に増える数

        private JSONObject m_deck = new JSONObject();  // デッキ情報
        private JSONObject m_deckUnits = new JSONObject(); //デッキ情報 ユニット
        /// <summary>
        /// Set false when a submit starts and set true again only from dialog callbacks or the
        /// shop-close callback; while false, further submit taps return at once.
        /// </summary>
        private bool ajaxAccessFlg = true;
        [SerializeField] TextMesh m_partyName;
        /// <summary>
        /// Whatever the inspector assigns is replaced in OnInit by a new list, so index i holds the
        /// slot for unit number i + 1.
        /// </summary>
        [SerializeField] List<CharaBigThumb> m_charaListObjects;
        [SerializeField] CharaBigThumb m_CharaBigThumbPrefab;
        /// <summary>
        /// Only a loop temporary in OnInit; after the loop it refers to the seventh slot.
        /// </summary>
        private CharaBigThumb m_CharaBigThumb;
        [SerializeField] GameObject m_topThumbPrefab;
        [SerializeField] Sprite m_blank;
        // ユーザーデッキ
		private JSONObject m_userDecks;

        private JSONObject jsonUserCharas;  // 所持キャラ
        private JSONObject jsonUserUnits;   // 所持コンポ（ステータス加算）


        [SerializeField] TextMesh m_charaCount;
        [SerializeField] TextMesh m_maxCharaCount;
        [SerializeField] GameObject m_maxCharaPopup;
        [SerializeField] TextMesh m_cookieCost;
        [SerializeField] TextMesh m_nowCharaCount;
        [SerializeField] TextMesh m_addCharaCount;

        [SerializeField] GameObject m_PartyButton;
        [SerializeField] GameObject m_LevelUpButton;
        [SerializeField] GameObject m_CompoButton;
        [SerializeField] GameObject m_CollectionButton;
        [SerializeField] GameObject m_ExpChangeButton;
        [SerializeField] GameObject m_CharaCountButton;

        /// <summary>
        /// Both items are found under the popup's "Fade" and "Frame" children in OnInit; while they
        /// are still null, HideMaxCharaPopup deactivates the popup directly instead.
        /// </summary>
        private SlideListItemBaseNonCollider m_FadePopupItem;
        private SlideListItemBaseNonCollider m_SlidePopupItem;
        /// <summary>
        /// 0 means no deck chosen yet; OnShow replaces 0 with the user's deck number, and any other
        /// value is kept so the screen reopens on the same deck.
        /// </summary>
        private int m_nowDeckNo;

        public bool IsShowMaxCharaPopup
        {
            get { return m_maxCharaPopup.activeSelf; }
        }
        public int nowDeckNo
        {
            get { return m_nowDeckNo; }
            set { m_nowDeckNo = value; }
        }
        public GameObject PartyButton
        {
            get { return m_PartyButton; }
        }
        public GameObject LevelUpButton
        {
            get { return m_LevelUpButton; }
        }
        public GameObject CompoButton
        {
            get { return m_CompoButton; }
        }
        public GameObject CollectionButton
        {
            get { return m_CollectionButton; }
        }
        public GameObject ExpChangeButton
        {
            get { return m_ExpChangeButton; }
        }
        public GameObject CharaCountButton
        {
            get { return m_CharaCountButton; }
        }


        protected override void OnInit() {
            // On first init the popup items are still null, so this only deactivates the popup,
            // which in turn lets the block below run.
            HideMaxCharaPopup(false);
            if (!m_maxCharaPopup.activeInHierarchy)
            {
                // The popup is switched on briefly so its children can be found and initialised,
                // then switched off again.
                m_maxCharaPopup.SetActive(true);
                // フェード初期化
                m_FadePopupItem = m_maxCharaPopup.transform.FindChild("Fade").GetComponent<SlideListItemBaseNonCollider>();
                if (m_FadePopupItem) {
                    exSpriteBorder spr = m_FadePopupItem.GetComponent<exSpriteBorder>();
                    if (spr) {
                        Color c = spr.color;
                        // The last argument is the sprite's current alpha; without an
                        // exSpriteBorder the fade item is left uninitialised.
                        m_FadePopupItem.Init(null, m_FadePopupItem.transform.localPosition, 1, false, false, c.a);
                    }
                }
                // 枠初期化
                m_SlidePopupItem = m_maxCharaPopup.transform.FindChild("Frame").GetComponent<SlideListItemBaseNonCollider>();
                if (m_SlidePopupItem) {
                    m_SlidePopupItem.Init(null, m_SlidePopupItem.transform.localPosition, 1, true, true);
                }
                m_maxCharaPopup.SetActive(false);
            }
            // Seven slots are laid out 77.5 units apart starting at x = -240, so Chara1 sits at
            // -240 and Chara7 at 77.5 × 6 - 240 = 225.
            m_charaListObjects = new List<CharaBigThumb>();
            for (int i = 1; i <= 7; i++) {
                m_CharaBigThumb = Instantiate(m_CharaBigThumbPrefab) as CharaBigThumb;
                m_CharaBigThumb.name = "Chara" + i.ToString();
                m_CharaBigThumb.transform.parent = m_PartyButton.transform.FindChild("CharaList");
                m_CharaBigThumb.transform.localPosition = new Vector3(77.5f * (i - 1) + -240, 75, -1);
                m_CharaBigThumb.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                m_CharaBigThumb.ShowShadow();
                m_charaListObjects.Add(m_CharaBigThumb);
            }
        }

        public override void OnShow() {

            App.PlaySound("PAGE", 1f);
            // Runs before the data fetches, so icons are re-enabled on every slot even before the
            // deck is known.
            ReActiveCharaUiAll();
            _InitButtons();
            // The buttons are initialised first because _ShowButtons shows the slide items that
            // _InitButtons configures.
            _ShowButtons();
            Controller.beforeUserCharaId = 0;
            Controller.ListView.ResetSortButton();
            Controller.CorrectionListView.ResetSortButton();

            // Each fetch starts inside the previous callback, so the deck display never runs on
            // half-loaded data.
            MyModelManager.I.GetModel(delegate (JSONObject Json) {
                Controller.userDeckNumber = (int)Json["dN"].n;
                m_maxCharaCount.text = Json["maxUc"].n.ToString();
                // A missing isAnyoneMaterial field counts as false.
                if (Json.HasField("isAnyoneMaterial")) {
                    Controller.IsAnyoneMaterial = Json["isAnyoneMaterial"].b;
                }
                else {
                    Controller.IsAnyoneMaterial = false;
                }

                UserCharaModelManager.I.GetModel(delegate (JSONObject jsonUC) {
                    jsonUserCharas = jsonUC;
                    // The count shown is simply the number of entries in the owned-character list.
                    m_charaCount.text = jsonUserCharas.list.Count.ToString();

                    UserUnitModelManager.I.GetModel(delegate(JSONObject JsonUnit) {
                        jsonUserUnits = JsonUnit;
                        // Only the first show (or a reset to 0) takes the deck number from the
                        // model; otherwise the deck chosen earlier stays.
                        if (m_nowDeckNo == 0) {
                            m_nowDeckNo = Controller.userDeckNumber;
                        }

                        // ユーザーデッキ情報取得
                        UserDeckModelManager.I.GetModel(delegate (JSONObject JsonUserDecks) {
                            m_userDecks = JsonUserDecks;
                            ShowCharaBodies(m_nowDeckNo);
                        });
                    });

                });

            });
            Controller.UiController.SetBackButtonVisible(false);
        }

        private void UpdateMaxCharaCount() {
            // Reads the cached model synchronously instead of fetching, so the label shows
            // whatever maxUc the cache holds at that moment.
            m_maxCharaCount.text = MyModelManager.I.Json["maxUc"].n.ToString();
        }

		public override void OnHide()
		{
			Controller.UiController.SetBackButtonVisible(true);
		}
		    
        public override void OnTouchBackButton()
        {
            // The back button only closes the cap popup when it is open; otherwise nothing happens
            // here.
            if(m_maxCharaPopup.activeSelf)
            {
                HideMaxCharaPopup(true);
                return;
            }
        }
        
        public void OnTouchParty() {
            // Both deck fields get the deck shown here, so the party screen opens on it.
            Controller.userDeckNumber = m_nowDeckNo;
            Controller.selectUserDeckNumber = m_nowDeckNo;
            Controller.PartyView.ResetBodyRotate = true;
            Controller.ChangeState(UnitController.UnitState.PARTY);
        }

        public void OnTouchEnhancement() {
            Controller.ChangeState(UnitController.UnitState.ENHANCEMENT);
        }

        public void OnTouchList() {
            // 一覧
            Controller.currentListState = UnitController.ListState.NORMAL;
            Controller.UiController.SetTitle(Util.Translate("UNIT_TITLE_CHARA_LIST"));
            Controller.ChangeState(UnitController.UnitState.LIST);
        }

        public void OnTouchCompoButton(EventHandler e) {
            // 育成画面
            if (e.param == "LevelUp") { // レベルアップ素材
                Controller.UiController.SetTitle(Util.Translate("UNIT_TITLE_LEVELUP"));
                Controller.EnhancementView.ShowLevelUpField();
            }
            else {                      // 合成素材
                Controller.UiController.SetTitle(Util.Translate("UNIT_TITLE_COMPO"));
                Controller.EnhancementView.ShowCompoField();
            }
            Controller.currentListState = UnitController.ListState.SELECT;
            Controller.ChangeState(UnitController.UnitState.LIST);
        }

        public void OnTouchGalleryButton() {
            // 図鑑
            Controller.currentListState = UnitController.ListState.Collection;
            Controller.ChangeState(UnitController.UnitState.CORRECTION_LIST);
        }

        public void OnTouchExchangebutton() {
            // 交換
            Controller.currentListState = UnitController.ListState.NORMAL;
            Controller.UiController.SetTitle(Util.Translate("UNIT_TITLE_CHARA_LIST"));
            Controller.ChangeState(UnitController.UnitState.LIST);
        }

        // マイデッキ
        public void ShowCharaBodies(int deckNo) {
            GameObject charaList = gameObject.transform.FindChild("TopOrigin/ButtonParty/CharaList").gameObject;
            // Takes the first deck whose id equals deckNo; ElementAt(0) throws if there is none,
            // so deckNo must exist in m_userDecks.
            m_deck = (JSONObject)m_userDecks.list.ToArray().Where(j => ((JSONObject)j)["id"].n == deckNo).ElementAt(0);
            m_partyName.text = m_deck["nm"].str;

            // このデッキに編成されているキャラをセットする
            m_deckUnits = m_deck["units"];
            // デッキに編成されているキャラ
            foreach (JSONObject u in m_deckUnits.list) {
                int userCharaId = (int)u["ucId"].n;
                int unitNum = (int)u["uNo"].n;
                // uNo must be 1 to 7: uNo 1 maps to index 0, and a value outside that range
                // throws.
                var CharaBigThumb = m_charaListObjects[(int)(unitNum - 1)];
                // A ucId of 0 marks an empty slot, which is reset instead of filled.
                if (userCharaId == 0) {
                    CharaBigThumb.Reset();
                }
                else {
                    // ユーザーキャラ情報
                    JSONObject UserChara = (JSONObject)jsonUserCharas.list.ToArray().Where(js => ((JSONObject)js)["id"].n == userCharaId).ElementAt(0);

                    // キャラ情報
                    var chara = UserChara["chara"];
                    int charaImageID = (int)chara["cIId"].n;
                    CharaBigThumb.Init(UserChara);

                    // 所属コンポ情報取得
                    JSONObject UserCompo = (JSONObject)jsonUserUnits.list.ToArray().Where(js => ((JSONObject)js)["type"].n == chara["type"].n).ElementAt(0);
                    var oUnit = UserCompo["ut"];
                    int atk = Mathf.RoundToInt((float)((UserChara["atk"].n) * (100 + oUnit["atk"].n) / 100));
                    int hp = Mathf.RoundToInt((float)((UserChara["hp"].n) * (100 + oUnit["hp"].n) / 100));
                }
            }
        }

        public void OnTouchCharaThumb(EventHandler handle) {
        }

        // マックスキャラ数ポップアップ
        public void OnTouchCharaCount() {
            ShowMaxCharaPopup();
        }
        public void ShowMaxCharaPopup()
        {
            // The cap check uses the value after extension: the popup opens only when maxUc + 5 is
            // at most 200.
            if(MyModelManager.I.Json["maxUc"].n + EXTEND_MAX_CHARA_NUM_VALUE > 200 )
            {
                //200以上増やせないよと表示する
                PopupDialog.I.OpenOk(Util.Translate("UNIT_ADD_CHARA_MAX_ERROR_MAX"), delegate (PopupDialog.ButtonType bType) {
                    switch (bType) {
                        case PopupDialog.ButtonType.Ok:
                            break;
                    }
                });
                return;
            }
            // All three labels are filled before the popup is shown, so it never shows stale
            // numbers from an earlier open.
            m_cookieCost.text = REQUIRED_EXTEND_MAX_CHARA_NUM_GOLD.ToString();
            m_nowCharaCount.text = MyModelManager.I.Json["maxUc"].n.ToString();
            m_addCharaCount.text = (MyModelManager.I.Json["maxUc"].n + EXTEND_MAX_CHARA_NUM_VALUE).ToString();
            m_maxCharaPopup.SetActive(true);
            // Both items must have been set up in OnInit, since they are used here without a null
            // check.
            m_FadePopupItem.Show(true);
            m_SlidePopupItem.Show(true);
        }
        public void HideMaxCharaPopup(bool bAnim) {
            // Both items null means the popup was never set up, so it is deactivated without
            // animation; bAnim only matters when the items exist.
            if (m_FadePopupItem == null && m_SlidePopupItem == null) {
                m_maxCharaPopup.SetActive(false);
            }
            else {
                m_FadePopupItem.Hide(bAnim);
                m_SlidePopupItem.Hide(bAnim);
            }
        }
        public void OnTouchSubmitMaxCharaButton() {
            if(!ajaxAccessFlg)
            {
                return;
            }
            // The flag is cleared before the gold check, so the low-gold dialog path must also set
            // it back.
            ajaxAccessFlg = false;
            // Gold comes from the cached MyExtModelManager data, not from the server at tap time.
            int gold = (int)MyExtModelManager.I.Json["gold"].n;
            if (gold < REQUIRED_EXTEND_MAX_CHARA_NUM_GOLD) {
                // With too little gold, Yes opens the shop and re-enables submitting when the shop
                // closes; No or any other button re-enables it at once.
                PopupDialog.I.OpenCustomYesNo(Util.Translate("UNIT_GO_SHOP"), delegate (PopupDialog.ButtonType bType) {
                    switch(bType)
                    {
                    case PopupDialog.ButtonType.Yes :
						UiController.GetInstance().CreateCookieController(delegate() {
                            ajaxAccessFlg = true;
                        });
                        break;
                    case PopupDialog.ButtonType.No :
                    default :
                        ajaxAccessFlg = true;
                        break;
                    }
                }, Util.Translate("COMMON_MOVE"), Util.Translate("COMMON_QUIT"));
                return;
            }
            // The response handler and the final callback both hide this indicator.
            UiController.GetInstance().NativeSceneManager.ShowCommunicating();
            HTTP.AjaxRequest("chara/add-max-user-chara-count", null,
                new WWWJsonResponse(delegate (JSONObject data) {
                    UiController.GetInstance().NativeSceneManager.HideLoading();
                    // A devMessage dialog does not return, so the other fields are still checked
                    // after it.
                    if (data.GetField("devMessage") != null) {
                        PopupDialog.I.OpenOk(data.GetField("devMessage").str, delegate (PopupDialog.ButtonType bType) {
                            ajaxAccessFlg = true;
                        });
                    }
                    // Response fields are checked in order: error, errorMessage, message, success.
                    // Only error and success close the cap popup when the dialog is confirmed.
                    if (data.GetField("error") != null) {
                        PopupDialog.I.OpenOk(data.GetField("error").str, delegate (PopupDialog.ButtonType bType) {
                            HideMaxCharaPopup(true);
                            ajaxAccessFlg = true;
                        });
                        return;
                    }
                    if (data.GetField("errorMessage") != null) {
                        PopupDialog.I.OpenOk(data.GetField("errorMessage").str, delegate (PopupDialog.ButtonType bType) {
                            ajaxAccessFlg = true;
                        });
                        return;
                    }
                    if (data.GetField("message") != null) {
                        PopupDialog.I.OpenOk(data.GetField("message").str, delegate (PopupDialog.ButtonType bType) {
                            ajaxAccessFlg = true;
                        });
                        return;
                    }
                    if (data.GetField("success") != null) {
                        // The label is refreshed from the cache before the success dialog, so it
                        // is already current when the dialog shows.
                        UpdateMaxCharaCount();
                        PopupDialog.I.OpenOk(Util.Translate("UNIT_ADD_CHARA_MAX"), delegate (PopupDialog.ButtonType bType) {
                            HideMaxCharaPopup(true);
                            ajaxAccessFlg = true;
                        });
                    }
                }),
                null, // 失敗時WWW
                null, // プログレス
                delegate() {
                    UiController.GetInstance().NativeSceneManager.HideLoading();
                }
            );
        }

        public void OnTouchCloseButton() {
            HideMaxCharaPopup(true);
        }

        /// <summary>
        /// Each button's slide item gets its own order value, 1 to 6, from party to chara count,
        /// with the same two flags; a button without the component is skipped.
        /// </summary>
        private void _InitButtons() {
            // フェード初期化
            SlideListItemBaseNonCollider spr = m_PartyButton.transform.GetComponent<SlideListItemBaseNonCollider>();
            if (spr) {
                spr.Init(null, m_PartyButton.transform.localPosition, 1, false, true);
            }
            // フェード初期化
            SlideListItemBaseNonCollider spr1 = m_LevelUpButton.transform.GetComponent<SlideListItemBaseNonCollider>();
            if (spr1) {
                spr1.Init(null, m_LevelUpButton.transform.localPosition, 2, false, true);
            }
            // フェード初期化
            SlideListItemBaseNonCollider spr2 = m_CompoButton.transform.GetComponent<SlideListItemBaseNonCollider>();
            if (spr2) {
                spr2.Init(null, m_CompoButton.transform.localPosition, 3, false, true);
            }
            // フェード初期化
            SlideListItemBaseNonCollider spr3 = m_CollectionButton.transform.GetComponent<SlideListItemBaseNonCollider>();
            if (spr3) {
                spr3.Init(null, m_CollectionButton.transform.localPosition, 4, false, true);
            }
            // フェード初期化
            SlideListItemBaseNonCollider spr4 = m_ExpChangeButton.transform.GetComponent<SlideListItemBaseNonCollider>();
            if (spr4) {
                spr4.Init(null, m_ExpChangeButton.transform.localPosition, 5, false, true);
            }
            // フェード初期化
            SlideListItemBaseNonCollider spr5 = m_CharaCountButton.transform.GetComponent<SlideListItemBaseNonCollider>();
            if (spr5) {
                spr5.Init(null, m_CharaCountButton.transform.localPosition, 6, false, true);
            }
        }

        private void _ShowButtons() {
            // Shows run at 0.1 s steps in the order party, exp change, level up, compo, then
            // collection and chara count together at 0.5 s, which differs from the order values
            // set in _InitButtons.
            Util.SetTimeout(delegate () {
                m_PartyButton.transform.GetComponent<SlideListItemBaseNonCollider>().Show(true);
            }, 0.1f);
            Util.SetTimeout(delegate () {
                m_ExpChangeButton.transform.GetComponent<SlideListItemBaseNonCollider>().Show(true);
            }, 0.2f);
            Util.SetTimeout(delegate () {
                m_LevelUpButton.transform.GetComponent<SlideListItemBaseNonCollider>().Show(true);
            }, 0.3f);
            Util.SetTimeout(delegate () {
                m_CompoButton.transform.GetComponent<SlideListItemBaseNonCollider>().Show(true);
            }, 0.4f);
            Util.SetTimeout(delegate () {
                m_CollectionButton.transform.GetComponent<SlideListItemBaseNonCollider>().Show(true);
                m_CharaCountButton.transform.GetComponent<SlideListItemBaseNonCollider>().Show(true);
            }, 0.5f);
        }

        public void HideForcePartyButton() {
            // Hides the party button at once without animation, and does nothing if the slide
            // component is absent.
            SlideListItemBaseNonCollider comp = m_PartyButton.transform.GetComponent<SlideListItemBaseNonCollider>();
            if (comp != null) {
                comp.Hide(false);
            }
        }

        public void ReActiveCharaUiAll() {
            // Covers every slot created in OnInit, whether or not the deck fills it.
            for (int i = 0; i < m_charaListObjects.Count; ++i)
            {
                m_charaListObjects[i].ActiveUnitIcon();
                m_charaListObjects[i].ActiveAllRarity(); //レアリティ表示
                m_charaListObjects[i].ActiveEvoIcon();   //進化済み表示
            }
        }

		// Buttonが押せないようにする
		public void SetPartyButtonCollider(bool bEnable)
		{
			// These setters block or allow taps by switching the button's collider.
			m_PartyButton.GetComponent<BoxCollider2D>().enabled = bEnable;
		}
		
		public void SetExpChangeButtonCollider(bool bEnable)
		{
			m_ExpChangeButton.GetComponent<BoxCollider2D>().enabled = bEnable;
		}
		
		public void SetLevelUpButtonCollider(bool bEnable)
		{
			m_LevelUpButton.GetComponent<BoxCollider2D>().enabled = bEnable;
		}
		
		public void SetCompoButtonCollider(bool bEnable)
		{
			m_CompoButton.GetComponent<BoxCollider2D>().enabled = bEnable;
		}
		
		public void SetCollectionButtonCollider(bool bEnable)
		{
			// The collection button uses a 3D BoxCollider, unlike the other buttons, which use
			// BoxCollider2D.
			m_CollectionButton.GetComponent<BoxCollider>().enabled = bEnable;
		}
		
		public void SetCharaCountButtonCollider(bool bEnable)
		{
			m_CharaCountButton.GetComponent<BoxCollider2D>().enabled = bEnable;
		}
	}
}
