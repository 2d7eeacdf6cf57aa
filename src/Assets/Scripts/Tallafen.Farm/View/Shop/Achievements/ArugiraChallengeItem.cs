/*
 * Represents one entry in the shop's challenge list. It reads its data from a JSON object, draws a
 * wooden board with an icon, title, number, clear mark and progress meter, and passes taps on to
 * the owning ArugiraChallengeView. One of the Init overloads must run before anything else,
 * because it caches the child components that every later call uses; the three-argument overload
 * also parses the JSON and draws the item. UpdateData later refreshes only progress and status,
 * and DataCopy fills this item from another one. Show and Hide fade and slide the board and switch
 * its collider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Farm {
    public class ArugiraChallengeItem : MonoBehaviour {
        /// <summary>
        /// These values match the numeric cat field in the JSON, and ItemIconSprite picks the icon
        /// sprite by this value.
        /// </summary>
        public enum ItemType {
            FARM = 1,
            QUEST = 2,
            ETC = 3,
            LEVEL_UP = 4
        }

        /// <summary>
        /// SetJsonData and UpdateData fold the four JSON status values 0 to 3 into these three
        /// states.
        /// </summary>
        public enum ItemState {
           NOT_ACHIEVED = 0,
           ACHIEVED = 1,
           COMPLETED = 2
        }


        private Tallafen.Common.AutoResizeTextMesh m_TitleText;
        private exSpriteBorder m_WoodBoard;
        private exAtlas m_WoodBoardAtlas;
        private Animation m_Animation;
        private Collider m_Collider;

        private SpriteRenderer m_Icon;
        private SpriteRenderer m_IconEffect;

        private SpriteRenderer m_ClearIcon;

        ArugiraChallengeMeter m_Meter;
        TextMesh m_ItemIdText;

        Vector3 m_Origin;

        private ArugiraChallengeView m_View;

        [SerializeField] private Sprite m_FarmSprite;
        [SerializeField] private Sprite m_QuestSprite;
        [SerializeField] private Sprite m_EtcSprite;
        [SerializeField] private Sprite m_LevelUpSprite;
        private ItemType m_ItemType;

        [SerializeField] private Sprite m_CompleteSprite;
        [SerializeField] private Sprite m_ClearSprite;

        private string m_Title;
        private string m_Desc;
        private int m_Exp;
        private int m_Gold;
        private int m_IOSFlg;
        private int m_NeedCount;
        private int m_ArticleCount;
        private int m_UserCount;
        private int m_UserAchievementId;
        private ItemState m_ItemState;
        /// <summary>
        /// Holds the item id and key. The id feeds ItemNumberStr and both touch callbacks.
        /// </summary>
        private AchievementModel m_ItemModel = new AchievementModel();

        //メーター表示（articleCount=2）の対象外になるアイテムを取得
        private List<int> SPECIAL_NEED_METER_ITEM_ID_LIST = new List<int>(){104, 105, 106, 107, 108};

        //メーター非表示（articleCount=1）の対象外になるアイテムを取得
        private List<int> SPECIAL_NO_METER_ITEM_ID_LIST = new List<int>(){41, 42, 43};


        public void SetColliderEnable(bool isEnable) { m_Collider.enabled = isEnable; }

        public Vector3 Origin {
            get { return m_Origin; }
        }

        public AchievementModel ItemModel {
            get { return m_ItemModel; }
        }


        public string ItemNumberStr {
            // Zero-pads to at least three digits: id 7 gives "007", and id 1234 stays "1234".
            get { return m_ItemModel.id.ToString("000"); }
        }

        public int ItemId {
            get { return m_ItemModel.id; }
        }

        public Sprite ItemIconSprite {
            get {
                switch(m_ItemType)
                {
                    case ItemType.FARM : return m_FarmSprite;
                    case ItemType.QUEST : return m_QuestSprite;
                    case ItemType.ETC : return m_EtcSprite;
                    case ItemType.LEVEL_UP : return m_LevelUpSprite;
                    // A cat value outside 1 to 4 still casts to ItemType, so it lands here and the
                    // icon gets no sprite.
                    default : return null;
                }
            }
        }

        public Sprite CompleteSprite { get { return m_CompleteSprite; } }
        public Sprite ClearSprite { get { return m_ClearSprite; } }

        public string Title {
            get { return m_Title; }
        }

        public string Desc {
            get { return m_Desc; }
        }

        public int Exp {
            get { return m_Exp; }
        }

        public int Gold {
            get { return m_Gold; }
        }

        public int IOSFlg {
            get { return m_IOSFlg; }
        }

        public int NeedCount {
            get { return m_NeedCount; }
        }

        public bool IsNeedMeter {
            get {
                // Only an articleCount of exactly 1 hides the meter; 0, 2 or any other value shows
                // it.
                if(m_ArticleCount == 1) return false;

                return true;
            }
        }

        public int UserCount {
            get { return m_UserCount; }
        }

        public int UserAchievementId {
            get { return m_UserAchievementId; }
        }

        public bool IsCompleted {
            get {
                if(m_ItemState == ItemState.COMPLETED) return true;

                return false;
            } 
        }

        public bool IsAchieved {
            get {
                if(m_ItemState == ItemState.ACHIEVED) return true;

                return false;
            }
        }

        public bool IsNotAchieved {
            get { 
                if(m_ItemState == ItemState.NOT_ACHIEVED) return true;

                return false;
            }
        }

        public bool IsAlmostAchieved {
            get {
                if(!IsNotAchieved) return false;// 達成済みは対象外
                if(!IsNeedMeter) return false;  // メーターが必要じゃないのは対象外

                // This is the integer form of userCount / needCount >= 0.8, with no division. With
                // needCount 10, a userCount of 8 gives 80 >= 80 and counts, while 7 gives 70 and
                // does not.
                if(m_UserCount * 10 >= m_NeedCount * 8) return true;

                return false;
            }
        }

        /// <summary>
        /// Init must have run on this instance, because the title, number and board components are
        /// used at the end. m_Origin is not copied, so this item keeps its own position.
        /// </summary>
        public void DataCopy(ArugiraChallengeItem item) {
            m_ItemModel = item.ItemModel;
            m_ItemType = item.m_ItemType;
            m_Title = item.m_Title;
            m_Desc = item.m_Desc;
            m_Exp = item.m_Exp;
            m_Gold = item.m_Gold;
            m_IOSFlg = item.m_IOSFlg;
            m_NeedCount = item.m_NeedCount;
            m_ArticleCount = item.m_ArticleCount;
            m_UserCount = item.m_UserCount;
            m_UserAchievementId = item.m_UserAchievementId;
            m_ItemState = item.m_ItemState;

            m_TitleText.SetText(m_Title);
            m_ItemIdText.text = ItemNumberStr;
            UpdateInfo();
        }

        /// <summary>
        /// Caches the components the other methods rely on, found by the child names Title, Meter,
        /// Icon, Effect, ClearIcon and Id.
        /// </summary>
        public void Init(ArugiraChallengeView view) {
            m_View = view;

            var camera = m_View.ShopController.ShopView.Camera;

            m_WoodBoard = GetComponent<exSpriteBorder>();
            m_WoodBoard.renderCamera = camera;
            m_WoodBoardAtlas = m_WoodBoard.atlas;

            m_Animation = GetComponent<Animation>();
            m_Collider = GetComponent<Collider>();

            m_TitleText = m_WoodBoard.transform.FindChild("Title").GetComponent<Tallafen.Common.AutoResizeTextMesh>();

            m_Meter = transform.FindChild("Meter").GetComponent<ArugiraChallengeMeter>();
            m_Meter.Init(camera);

            m_Icon = transform.FindChild("Icon").GetComponent<SpriteRenderer>();
            m_IconEffect = m_Icon.transform.FindChild("Effect").GetComponent<SpriteRenderer>();
            m_IconEffect.gameObject.SetActive(false);

            m_ClearIcon = transform.FindChild("ClearIcon").GetComponent<SpriteRenderer>();

            m_ItemIdText = transform.FindChild("Id").GetComponent<TextMesh>();

            // The item stays at this far-off origin until SetOrigin gives it its real place.
            m_Origin = Vector3.up * 10000f;  //画面外へ
            transform.localPosition = m_Origin;

            // Leaves the item transparent, with its collider off and the icon effect hidden, until
            // Show.
            Hide(false);
        }

        public void Init(ArugiraChallengeView view, int id, JSONObject data) {
            // The plain Init runs first so that the text and board components exist before
            // SetJsonData and UpdateInfo use them.
            Init(view);

            m_ItemModel.id = id;
            SetJsonData(data);

            m_TitleText.SetText(m_Title);
            m_ItemIdText.text = ItemNumberStr;
            UpdateInfo();
        }

        private void UpdateInfo() {
            // Completed and not-achieved items share the plain ListWood board, and only achieved
            // items get ListWoodClear. The clear icon uses the complete or the clear sprite to
            // tell the two finished states apart.
            if(IsCompleted)
            {
                m_ClearIcon.sprite = CompleteSprite;
                m_ClearIcon.gameObject.SetActive(true);

                m_WoodBoard.SetBorder(m_WoodBoard.guiBorder, m_WoodBoardAtlas, m_WoodBoardAtlas.GetIndexByName("ListWood"));
            }
            else if(IsAchieved)
            {
                m_ClearIcon.sprite = ClearSprite;
                m_ClearIcon.gameObject.SetActive(true);

                m_WoodBoard.SetBorder(m_WoodBoard.guiBorder, m_WoodBoardAtlas, m_WoodBoardAtlas.GetIndexByName("ListWoodClear"));
            }
            else
            {
                m_ClearIcon.gameObject.SetActive(false);

                m_WoodBoard.SetBorder(m_WoodBoard.guiBorder, m_WoodBoardAtlas, m_WoodBoardAtlas.GetIndexByName("ListWood"));
            }

            m_Icon.sprite = ItemIconSprite;
            m_IconEffect.sprite = ItemIconSprite;

            if(IsNeedMeter) {
                // The meter gets raw counts and clamps userCount to needCount itself.
                m_Meter.SetValue(m_UserCount, m_NeedCount);
                m_Meter.SetActive(true);
            }else{
                m_Meter.SetActive(false);
            }
        }

        private void SetJsonData(JSONObject data)
        {
            m_ItemType = (ItemType)(int)data.GetField("cat").n;
            m_Title = data.GetField("title").str;
            m_Desc = data.GetField("desc").str;
            m_Exp = (int)data.GetField("exp").n;
            m_Gold = (int)data.GetField("gold").n;
            m_IOSFlg = (int)data.GetField("iosFlg").n;
            m_NeedCount = (int)data.GetField("needCount").n;
            m_ArticleCount = (int)data.GetField("articleCount").n;
            m_UserCount = (int)data.GetField("userCount").n;
            m_UserAchievementId = (int)data.GetField("uAchId").n;
            m_ItemModel.key = data.GetField("key").str;

            //特殊対応： ジャムを作ろうチャレンジ[Ⅲ][Ⅳ][Ⅴ][Ⅵ][Ⅶ]（10匹のモグラを撃退しよう）
            //メーター挙動：0/10の場合
            //必ずメーター挙動 0/2になるべき
            //取得条件が「needCount（合計）=10」から「needCount（1回に収穫したもの）=10」に変更した影響
            int id = data.GetField("id").i;

            // These overrides run after articleCount is read, so for these ids they replace the
            // server value and decide IsNeedMeter.
            if (SPECIAL_NEED_METER_ITEM_ID_LIST.Contains(id)) {
                //articleCount=2でメーター挙動ロジックを動かしたまま
                m_ArticleCount = 2;
            } else if (SPECIAL_NO_METER_ITEM_ID_LIST.Contains(id)) {
                //カウントが1の場合、メーター挙動ロジックを動かさない
                //「page画像」チャレンジが週1から月1に変更になったため（繰り返しが多くなってしまうため）
                m_ArticleCount = 1;
            }

            // Any unknown status falls back to NOT_ACHIEVED.
            switch((int)data.GetField("status").n) {
                case 0 : m_ItemState = ItemState.NOT_ACHIEVED; break;
                case 1 : m_ItemState = ItemState.ACHIEVED; break;
                case 2 : m_ItemState = ItemState.ACHIEVED; break;   //受取り済みのステータス
                case 3 : m_ItemState = ItemState.COMPLETED; break;
                default : m_ItemState = ItemState.NOT_ACHIEVED; break;
            }
        }

        /// <summary>
        /// Sets both the resting position and the point that Show and Hide animate back to.
        /// </summary>
        public void SetOrigin(Vector3 origin) {
            m_Origin = origin;
            transform.localPosition = m_Origin;
        }

        /// <summary>
        /// Only progress, the user achievement id and status are refreshed. Type, title, needCount
        /// and articleCount keep the values set by Init or DataCopy.
        /// </summary>
        public void UpdateData(JSONObject data) {
            m_UserCount = (int)data.GetField("userCount").n;
            m_UserAchievementId = (int)data.GetField("uAchId").n;

            switch((int)data.GetField("status").n) {
                case 0 : m_ItemState = ItemState.NOT_ACHIEVED; break;
                case 1 : m_ItemState = ItemState.ACHIEVED; break;
                case 2 : m_ItemState = ItemState.ACHIEVED; break;  //受取ずみのステータス
                case 3 : m_ItemState = ItemState.COMPLETED; break;
                default : m_ItemState = ItemState.NOT_ACHIEVED; break;
            }

            UpdateInfo();
        }

        public void SetAlphaColor(float alpha) {
            m_WoodBoard.color = new Color(m_WoodBoard.color.r, m_WoodBoard.color.g, m_WoodBoard.color.b, alpha);
            m_Icon.color = new Color(m_Icon.color.r, m_Icon.color.g, m_Icon.color.b, alpha);
            m_ClearIcon.color = new Color(m_ClearIcon.color.r, m_ClearIcon.color.g, m_ClearIcon.color.b, alpha);
            m_ItemIdText.color = new Color(m_ItemIdText.color.r, m_ItemIdText.color.g, m_ItemIdText.color.b, alpha);

            m_Meter.SetAlphaColor(alpha);
            m_TitleText.SetAlphaColor(alpha);
        }

        public void Show(bool isAnim) {
            // Cancels a running fade so that its callbacks cannot overwrite the state set here.
            iTween.Stop(gameObject);

            if(isAnim) {
                var tmpPos = m_Origin + Vector3.down * 40f;
                transform.localPosition = tmpPos;

                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", 0.3f,
                    "easetype", iTween.EaseType.easeOutQuad,
                    "onupdate", new Action<float>(nowValue =>
                        {
                            SetAlphaColor(nowValue);
                            // At nowValue 0.5 the board is 20 units below m_Origin at half alpha;
                            // at 1 it rests on m_Origin.
                            transform.localPosition = tmpPos * (1f - nowValue) + m_Origin * nowValue;
                        }),
                    "oncomplete", new Action(() =>
                        {
                            m_Collider.enabled = true;
                            // The icon glow is shown only for achieved items, and only once the
                            // fade-in ends.
                            if(IsAchieved) m_IconEffect.gameObject.SetActive(true);
                        })
                ));
            }else{
                transform.localPosition = m_Origin;
                m_Collider.enabled = true;
                SetAlphaColor(1f);
                if(IsAchieved) m_IconEffect.gameObject.SetActive(true);
            }
        }

        public void Hide(bool isAnim) {
            iTween.Stop(gameObject);

            // The glow is switched off at once, before any fade.
            m_IconEffect.gameObject.SetActive(false);

            if(isAnim) {
                var tmpPos = m_Origin + Vector3.down * 40f;
                transform.localPosition = m_Origin;

                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", 1f,
                    "to", 0f,
                    "time", 0.25f,
                    "easetype", iTween.EaseType.easeOutQuad,
                    "onupdate", new Action<float>(nowValue =>
                        {
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1f - nowValue) + m_Origin * nowValue;
                        }),
                    "oncomplete", new Action(() =>
                        {
                            // In the animated path the collider stays enabled until the fade-out
                            // completes; the non-animated path disables it at once.
                            m_Collider.enabled = false;
                        })
                ));
            }else{
                transform.localPosition = m_Origin;
                m_Collider.enabled = false;
                SetAlphaColor(0f);
            }
        }

        public void OnTouchItemStart() {
            // On touch start the view gets only the id; on touch end it also gets this item.
            m_View.OnTouchItemStart(m_ItemModel.id);
        }

        public void OnTouchItemEnd() {
            m_View.OnTouchItemEnd(m_ItemModel.id, this);
        }

        public void PlayTouchAnim() {
            App.PlaySound("SELECT", 1f, false);

            // Stopping first restarts the select animation from its beginning if it is already
            // playing.
            m_Animation.Stop();
            m_Animation.Play("SelectBoarderButton");
        }
    }
}
