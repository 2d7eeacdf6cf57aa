/*
 * Builds an event's top screen from the stage list and top data it is given, then opens web pages
 * and a helper-list popup from its buttons. Init picks a stage and calls LoadImages, which starts
 * sprite loads. Each counted load reports back through LoadImageCallback, and SetInit fills in the
 * screen once the expected number have arrived, or at once when none are expected. SetInit also
 * writes the level, stage and category into the shared event QuestContext, and OnRanking and
 * OnPresent later read them back to build their default URLs. ShowPopup, ClosePopup and
 * OnTouchBackButton share m_HelpUserListPopup: it is non-null only while the popup is open.
 */
using Tallafen.Common;
using Tallafen.Quest;
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Quest
{
    public class EventTopManager : MonoBehaviour
    {
        /// <summary>
        /// Holds the helper-list popup prefab that ShowPopup instantiates.
        /// </summary>
        [System.Serializable]
        private class Prefabs
        {
            public HelpUserListPopup helpUserListPopup;
        }

        /// <summary>
        /// Loads the sprites for the ready button and the event artwork; LoadImages starts these
        /// loads and LoadImageCallback counts those that finish.
        /// </summary>
        TextureManager m_textureManager = new TextureManager();
        ViewBase<QuestController> m_View;
        /// <summary>
        /// Kept as passed to Init; m_StageInfo is picked from this list.
        /// </summary>
        List<QuestController.StageInfo> m_StageInfos;

        [SerializeField]
        private Prefabs prefabs;

        [SerializeField]
        public EventReadyButton m_EventReadyButton;

        [SerializeField]
        public GameObject m_EventReadyButtonObj;

        [SerializeField]
        public GameObject m_TitleObj;

        [SerializeField]
        public GameObject m_BackGroundObj;

        [SerializeField]
        public GameObject m_TopBottomObj;

        [SerializeField]
        public GameObject m_TotalDefeatCountObj;

        [SerializeField]
        public GameObject m_MaxDefeatCountObj;

        [SerializeField]
        public GameObject m_NinaNaviObj;

        [SerializeField]
        public GameObject m_FriendRankingButtonObj;

        [SerializeField]
        public GameObject m_PresentButtonObj;

        [SerializeField]
        public GameObject m_HelpButtonObj;

        [SerializeField]
        public TextMesh m_UserEventResultTotalDefeatCount;

        [SerializeField]
        public TextMesh m_UserEventResultMaxDefeatCount;

        [SerializeField]
        public TextMesh m_EventDescription;

        [SerializeField]
        public TextMesh m_EventTermText;

        [SerializeField]
        public TextMesh m_UserEventResultGolemHoseiText;

        [SerializeField]
        public GameObject m_UserEventResultGolemHoseiObject;

        /// <summary>
        /// Supplies the defeat counts, the description text, the ended message and the IsEventEnded
        /// flag that SetInit and SetDescription read.
        /// </summary>
        private EventData.TopData m_TopData;

        /// <summary>
        /// Non-null only while the helper-list popup is open; OnTouchBackButton uses this to decide
        /// whether the back press closes the popup.
        /// </summary>
        private HelpUserListPopup m_HelpUserListPopup;

        private SlideListItemBaseNonCollider m_EventTopSlideList;

        [SerializeField]
        public EventRankingButton m_EventRankingButton;

        [SerializeField]
        public EventPresentButton m_EventPresentButton;

        [SerializeField]
        public EventHelpButton m_EventHelpButton;

        /// <summary>
        /// The stage the whole screen works with: images, ready button, term text, button overrides
        /// and the stage id written into the event context.
        /// </summary>
        private QuestController.StageInfo m_StageInfo;

        private bool m_IsOpenSomeStage = false;

        private int m_MoleEventStageKey;

        /// <summary>
        /// Counts finished image loads; SetInit runs once this reaches m_MaxLoadImageCount.
        /// </summary>
        private int m_LoadedImageCount;

        private int m_MaxLoadImageCount;

        private void Awake()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// Must run before the other methods, since each of them reads m_View, m_TopData or
        /// m_StageInfo.
        /// </summary>
        public void Init(EventData.TopData data, List<QuestController.StageInfo> stageInfos, ViewBase<QuestController> view)
        {
            this.m_View = view;
            this.m_TopData = data;
            this.m_StageInfos = stageInfos;
            // Selects the first stage whose isOpenStage is set. Because m_StageInfo is assigned
            // before the check, the last stage in the list stays selected when no stage is open.
            for (int i = 0; i < stageInfos.Count; i++)
            {
                QuestController.StageInfo stageInfo = stageInfos[i];
                this.m_StageInfo = stageInfo;
                if (stageInfo.isOpenStage)
                {
                    break;
                }
            }
            this.LoadImages(this.m_StageInfo);
        }

        /// <summary>
        /// Passed as the completion callback for each counted sprite load. SetInit is triggered by
        /// the load that brings the count up to the expected total; the returned 1 carries no other
        /// use here.
        /// </summary>
        private int LoadImageCallback()
        {
            this.m_LoadedImageCount++;
            if (this.m_MaxLoadImageCount <= this.m_LoadedImageCount)
            {
                this.SetInit();
            }
            return 1;
        }

        public void LoadImages(QuestController.StageInfo stageInfo)
        {
            // The ready-button image is loaded with no callback, so it never counts toward the
            // total that gates SetInit.
            string path = this.GetReadyButtonImagePath(stageInfo.stageId);
            this.m_textureManager.Load(this.m_EventReadyButtonObj, path, null);
            if (stageInfo.imgPath != null)
            {
                // The expected total is set before any load starts, so a callback that fires
                // synchronously is compared against the full count. SetInit runs when the loaded
                // count reaches the number of the nine keys checked below that are present in
                // imgPath. Each of those starts a load and adds one callback.
                this.m_MaxLoadImageCount = 0;
                foreach (string key in new string[] { "title", "topBottom", "background", "navi", "totalDefeatCount", "maxDefeatCount", "friendRanking", "present", "help" })
                {
                    if (stageInfo.imgPath.HasField(key))
                    {
                        this.m_MaxLoadImageCount++;
                    }
                }
                // With imgPath present but none of the nine keys in it, no callback would ever
                // come, so SetInit has to be called here.
                if (this.m_MaxLoadImageCount == 0)
                {
                    this.SetInit();
                }
                // Each image key below fills its own GameObject. The stored path gets a per-minute
                // query suffix from GetEventButtonImagePath.
                if (stageInfo.imgPath.HasField("title"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_TitleObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("title").str), new System.Func<int>(this.LoadImageCallback));
                }
                if (stageInfo.imgPath.HasField("topBottom"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_TopBottomObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("topBottom").str), new System.Func<int>(this.LoadImageCallback));
                }
                if (stageInfo.imgPath.HasField("background"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_BackGroundObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("background").str), new System.Func<int>(this.LoadImageCallback));
                }
                if (stageInfo.imgPath.HasField("navi"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_NinaNaviObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("navi").str), new System.Func<int>(this.LoadImageCallback));
                }
                if (stageInfo.imgPath.HasField("totalDefeatCount"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_TotalDefeatCountObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("totalDefeatCount").str), new System.Func<int>(this.LoadImageCallback));
                }
                if (stageInfo.imgPath.HasField("maxDefeatCount"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_MaxDefeatCountObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("maxDefeatCount").str), new System.Func<int>(this.LoadImageCallback));
                }
                if (stageInfo.imgPath.HasField("friendRanking"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_FriendRankingButtonObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("friendRanking").str), new System.Func<int>(this.LoadImageCallback));
                }
                if (stageInfo.imgPath.HasField("present"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_PresentButtonObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("present").str), new System.Func<int>(this.LoadImageCallback));
                }
                if (stageInfo.imgPath.HasField("help"))
                {
                    this.m_textureManager.LoadSpriteCacheFromMemory(this.m_HelpButtonObj, this.GetEventButtonImagePath(stageInfo.imgPath.GetField("help").str), new System.Func<int>(this.LoadImageCallback));
                }
            }
            else
            {
                this.SetInit();
            }
        }

        /// <summary>
        /// Normally reached from LoadImageCallback or LoadImages rather than called directly. It
        /// depends on m_StageInfo, m_TopData and m_View having been set by Init.
        /// </summary>
        public void SetInit()
        {
            // Level 1 and category 2 are fixed here. OnRanking and OnPresent put these values into
            // their default URLs, for example category 2, stage 5, level 1 gives
            // "/event/friendranking/cId/2/sId/5/lv/1".
            int level = 1;
            QuestContext eventContext = QuestManager.I.GetEventContext();
            eventContext.SelectedLevel = level;
            eventContext.SelectedStageId = this.m_StageInfo.stageId;
            eventContext.SelectedBattleType = BattleType.EVENT;
            eventContext.SelectedCategoryId = 2;
            this.m_View.GetComponent<FlexibleScreen>().Refresh();
            this.m_UserEventResultTotalDefeatCount.text = this.m_TopData.UserEventResultTotalDefeatCount.ToString();
            this.m_UserEventResultMaxDefeatCount.text = this.m_TopData.UserEventResultMaxDefeatCount.ToString();
            this.m_UserEventResultGolemHoseiText.text = this.m_TopData.UserEventResultGolemHosei.ToString();
            this.SetDescription();
            // The slide list is optional; the screen is only animated in when this GameObject has
            // one.
            this.m_EventTopSlideList = base.gameObject.GetComponent<SlideListItemBaseNonCollider>();
            if (this.m_EventTopSlideList != null)
            {
                this.m_EventTopSlideList.Show(true);
            }
            // Each button gets the view, and the ranking, present and help buttons also get this
            // manager.
            this.m_EventReadyButton.Init(this.m_StageInfo, this.m_View);
            this.m_EventRankingButton.Init(this.m_View, this);
            this.m_EventPresentButton.Init(this.m_View, this);
            this.m_EventHelpButton.Init(this.m_View, this);
            // After the event ends, the ready button stays hidden whatever the stage state. Before
            // then, it shows only for an open stage.
            if (this.m_TopData.IsEventEnded)
            {
                this.m_UserEventResultGolemHoseiObject.SetActive(false);
                this.m_EventReadyButton.gameObject.SetActive(false);
            }
            else
            {
                this.m_EventReadyButton.gameObject.SetActive(this.m_StageInfo.isOpenStage);
            }
        }

        /// <summary>
        /// The stageInfo argument is not used; the popup always works with m_StageInfo.
        /// </summary>
        public void Show(QuestController.StageInfo stageInfo)
        {
            this.ShowPopup();
        }

        public void ShowPopup()
        {
            // The popup is parented under the event controller of the view, which this cast
            // requires to be an EventListView. It is then pushed to a local z of -350.
            this.m_HelpUserListPopup = (UnityEngine.Object.Instantiate(this.prefabs.helpUserListPopup, Vector3.zero, Quaternion.Euler(0f, 0f, 0f)) as HelpUserListPopup);
            this.m_HelpUserListPopup.transform.parent = ((EventListView)this.m_View).GetEventController().transform;
            this.m_HelpUserListPopup.transform.localPosition = Vector3.zero;
            TransformWrapper.SetLocalPositionZ(this.m_HelpUserListPopup.transform, -350f);
            this.m_HelpUserListPopup.Init(this.m_View);
            // The close callback performs the same teardown as ClosePopup: release the popup,
            // destroy its GameObject, clear the field, and restore the event title and
            // description.
            this.m_HelpUserListPopup.Show(delegate
            {
                this.m_HelpUserListPopup.OnDestory();
                UnityEngine.Object.DestroyObject(this.m_HelpUserListPopup.gameObject);
                this.m_HelpUserListPopup = null;
                this._SetEventTitleHeader();
                this.SetDescription();
            }, this.m_StageInfo,  2);
            // While the popup is open, the description and term texts are blanked and the header
            // shows the friend-select title. SetDescription and _SetEventTitleHeader put them back
            // on close.
            this.m_EventDescription.text = string.Empty;
            this.m_EventTermText.text = string.Empty;
            this.m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_FRIEND_SELECT"));
        }

        /// <summary>
        /// When no popup is open, the field is still cleared and the title and description are
        /// restored.
        /// </summary>
        public void ClosePopup()
        {
            if (this.m_HelpUserListPopup != null)
            {
                this.m_HelpUserListPopup.OnDestory();
                UnityEngine.Object.DestroyObject(this.m_HelpUserListPopup.gameObject);
            }
            this.m_HelpUserListPopup = null;
            this._SetEventTitleHeader();
            this.SetDescription();
        }

        private void _SetEventTitleHeader()
        {
            this.m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_EVENT"));
        }

        /// <summary>
        /// The default title and URL come from the translated text and the event context. A
        /// "friendRanking" entry in the stage's buttonInfo can replace either one independently
        /// through its "title" and "url" fields.
        /// </summary>
        public void OnRanking()
        {
            QuestContext eventContext = QuestManager.I.GetEventContext();
            string title = Util.Translate("EVENT_WEBVIEW_TITLE_RANKING");
            string url = "/event/friendranking/cId/" + eventContext.SelectedCategoryId + "/sId/" + eventContext.SelectedStageId + "/lv/" + eventContext.SelectedLevel;
            if (this.m_StageInfo.buttonInfo != null && this.m_StageInfo.buttonInfo.HasField("friendRanking"))
            {
                JSONObject json = this.m_StageInfo.buttonInfo.GetField("friendRanking");
                if (json.HasField("title"))
                {
                    title = json.GetField("title").str;
                }
                if (json.HasField("url"))
                {
                    url = json.GetField("url").str;
                }
            }
            this.m_View.Controller.UiController.WebViewManager.SetTitle(title);
            this.m_View.Controller.UiController.WebViewManager.Open(url, null, true, delegate
            {
            });
        }

        /// <summary>
        /// Works the same way as OnRanking but for the present page; the override comes from the
        /// "present" entry of buttonInfo.
        /// </summary>
        public void OnPresent()
        {
            QuestContext eventContext = QuestManager.I.GetEventContext();
            string title = Util.Translate("EVENT_WEBVIEW_TITLE_PRESENT");
            string url = "/event/present/cId/" + eventContext.SelectedCategoryId + "/sId/" + eventContext.SelectedStageId + "/lv/" + eventContext.SelectedLevel;
            if (this.m_StageInfo.buttonInfo != null && this.m_StageInfo.buttonInfo.HasField("present"))
            {
                JSONObject json = this.m_StageInfo.buttonInfo.GetField("present");
                if (json.HasField("title"))
                {
                    title = json.GetField("title").str;
                }
                if (json.HasField("url"))
                {
                    url = json.GetField("url").str;
                }
            }
            this.m_View.Controller.UiController.WebViewManager.SetTitle(title);
            this.m_View.Controller.UiController.WebViewManager.Open(url, null, true, delegate
            {
            });
        }

        /// <summary>
        /// The default help URL is fixed and uses none of the event context. Only a "help" entry in
        /// buttonInfo can change the title or URL.
        /// </summary>
        public void OnHelp()
        {
            QuestContext eventContext = QuestManager.I.GetEventContext();
            string title = Util.Translate("EVENT_WEBVIEW_TITLE_HELP");
            string url = "/event/help";
            if (this.m_StageInfo.buttonInfo != null && this.m_StageInfo.buttonInfo.HasField("help"))
            {
                JSONObject json = this.m_StageInfo.buttonInfo.GetField("help");
                if (json.HasField("title"))
                {
                    title = json.GetField("title").str;
                }
                if (json.HasField("url"))
                {
                    url = json.GetField("url").str;
                }
            }
            this.m_View.Controller.UiController.WebViewManager.SetTitle(title);
            this.m_View.Controller.UiController.WebViewManager.Open(url, null, true, delegate
            {
            });
        }

        /// <summary>
        /// A return of true means no popup was open, so the caller handles the back press itself. A
        /// return of false means the press was spent closing the popup.
        /// </summary>
        public bool OnTouchBackButton()
        {
            if (this.m_HelpUserListPopup == null)
            {
                return true;
            }
            this.ClosePopup();
            return false;
        }

        private void SetDescription()
        {
            // The regex matches the two letters "br" anywhere in the text, not only as a tag. In
            // that case every occurrence becomes a line break. Any other text is cut into
            // 19-character lines.
            bool flag = System.Text.RegularExpressions.Regex.IsMatch(this.m_TopData.EventDescription, "br");
            if (!flag)
            {
                this.m_EventDescription.text = this.WordWrap(this.m_TopData.EventDescription, 19);
            }
            else
            {
                this.m_EventDescription.text = this.m_TopData.EventDescription.Replace("br", "\n");
            }
            // For an ended event, the ended message replaces the stage's term text and its line is
            // moved to a local y of -60.
            if (this.m_TopData.IsEventEnded)
            {
                this.m_EventTermText.text = this.m_TopData.EndedMessage;
                TransformWrapper.SetLocalPositionY(this.m_EventTermText.gameObject.transform, -60f);
            }
            else
            {
                this.m_EventTermText.text = this.m_StageInfo.stageTermText;
            }
        }

        /// <summary>
        /// Breaks text into fixed-length pieces by character count, ignoring spaces. For example,
        /// 45 characters with a length of 19 gives ceil(45/19) = 3 lines of 19, 19 and 7
        /// characters. Text shorter than wantedLength comes back unchanged, and text of exactly
        /// that length becomes a single line.
        /// </summary>
        protected string WordWrap(string text, int wantedLength)
        {
            List<string> list = new List<string>();
            if (text.Length < wantedLength)
            {
                return text;
            }
            int chunkCount = (int)Mathf.Ceil((float)text.Length / (float)wantedLength);
            for (int i = 0; i < chunkCount; i++)
            {
                int start = wantedLength * i;
                if (start >= text.Length)
                {
                    break;
                }
                // Only the last piece can be shorter, so Substring is called without a length to
                // avoid running past the end.
                if (start + wantedLength > text.Length)
                {
                    list.Add(text.Substring(start));
                }
                else
                {
                    list.Add(text.Substring(start, wantedLength));
                }
            }
            return string.Join("\n", list.ToArray());
        }

        /// <summary>
        /// The query suffix is the hour stamp followed by the minute rounded down to a multiple of
        /// ten. For example, minute 37 gives 37/10 = 3.7, floored to 3, times 10, so "30". Minute 5
        /// gives "0". The URL therefore changes every ten minutes.
        /// </summary>
        private string GetReadyButtonImagePath(int stageId)
        {
            System.DateTime dateTime = System.DateTime.Now;
            double tenMinutes = System.Math.Floor((double)(dateTime.Minute / 10f)) * 10.0;
            string minuteText = tenMinutes.ToString();
            string hourStamp = System.DateTime.Now.ToString("yyyyMMddHH");
            // The format string has no placeholders, so stageId is only used through the
            // concatenation.
            return string.Format("event/page/readyButton/" + stageId.ToString() + ".png?" + hourStamp + minuteText, stageId);
        }

        /// <summary>
        /// Appends a yyyyMMddHHmm stamp as a query string, so the requested URL changes once per
        /// minute.
        /// </summary>
        private string GetEventButtonImagePath(string imageBasePath)
        {
            string text = System.DateTime.Now.ToString("yyyyMMddHHmm");
            return string.Format(imageBasePath + "?" + text, new object[0]);
        }
    }
}
