/*
 * Builds and animates the list of story buttons for one chapter, along with a chapter incentive
 * footer that slides open and closed. Init(chapterID, view) replaces the buttons, stacking one per
 * story of that chapter up to and including the first new story, sizes the slide frame and
 * registers this object for slide drags. Show then reveals the buttons on staggered timeouts,
 * plays clear and unlock effects when new results arrive, and may auto-scroll toward the affected
 * button. m_NewList is filled in Init and read by child index in Show, so Init must come first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Quest
{
    public class StoryListManager : MonoBehaviour, Common.ISlideEventReceiver
    {
        /// <summary>
        /// Four buttons fit on a page. Each button beyond the fourth adds one button length (180)
        /// of slide range, and the auto-scroll in Show measures its distance past this count.
        /// </summary>
        private const int SLIDE_BUTTON_MAX_PER_PAGE = 4;
        /// <summary>
        /// Compared with the context's selected story id in Show's delayed reward callback to
        /// decide whether the farm dialog is offered.
        /// </summary>
        private const int INIT_CLEAR_STORY_ID = 102;
        private const float DEFAULT_BUTTON_LENGTH = 180.0f;
        private const float DEFAULT_X = 0.0f;
        /// <summary>
        /// Rest position of the slide frame; the auto-scroll targets in Show are offsets from this
        /// value.
        /// </summary>
        private const float DEFAULT_SLIDE_Y = -80.0f;
        /// <summary>
        /// Closed layout of the incentive footer: manager at 100, button at -160 and arrow at 180
        /// degrees. OnTouchIncentiveButton moves them to -520, -530 and 0 when opening.
        /// </summary>
        private const float DEFAULT_INCENTIVE_SLIDE_Y = 100.0f;
        private const float DEFAULT_INCENTIVE_BUTTON_Y = -160.0f;
        private const float DEFAULT_INCENTIVE_ARROW_ROT = 180.0f;

        public bool isToNext = true;
        public bool isFromPrev = true;
        [SerializeField] private Common.SlideFrame m_SlideFrame;
        [SerializeField] private Transform m_ButtonFeild;
        public bool isVisible;
        [SerializeField] Prefabs prefabs;
        private ViewBase<QuestController> m_View;
        private List<StorySelectButton> m_BtnList = new List<StorySelectButton>();
        private List<QuestController.StoryInfo> m_StoryInfoAll = new List<QuestController.StoryInfo>();
        [SerializeField] private GameObject m_chapterIncentiveButton;
        [SerializeField] private GameObject m_chapterIncentiveArrow;
        [SerializeField] private TextMesh m_chapterIncentiveTitle;
        [SerializeField] private ChapterIncentiveManager m_chapterIncentiveManager;
        private bool m_IncentiveVisible;
        /// <summary>
        /// One flag per child of m_ButtonFeild, read by child index in Show: DestroyButton appends
        /// false for each button it destroys, and Init appends true for each button it creates.
        /// </summary>
        private List<bool> m_NewList = new List<bool>();
        /// <summary>
        /// Chapter whose buttons Show handles; buttons of any other chapter under the field are
        /// skipped.
        /// </summary>
        private int m_SelectChapterID;

        //ストーリー情報
        public List<QuestController.StoryInfo> StoryInfoAll
        {
            get
            {
                return m_StoryInfoAll;
            }
            set
            {
                m_StoryInfoAll = value;
            }
        }

        void Awake()
        {
        }

        void Update()
        {

        }

        /// <summary>
        /// Resets the frame to its start position with no range and sliding off, and hides the
        /// incentive footer, before any chapter is loaded.
        /// </summary>
        public void Init()
        {
            m_SlideFrame.Init(DEFAULT_SLIDE_Y);
            m_SlideFrame.SetSlideRange(0.0f);
            m_SlideFrame.SetEnable(false);
            SetIncentiveHeader(false);
        }

        //データベースの値からボタンを生成
        public void Init(int chapterID, ViewBase<QuestController> view, bool reload = false)
        {
            // The list is cleared before DestroyButton so its entries start with the destroyed
            // children. Unity's Destroy takes effect after the current frame, so childCount still
            // counts those children until then.
            m_NewList.Clear();
            DestroyButton();

            m_SelectChapterID = chapterID;
            m_View = view;

            var index = 0;
            var storyInfo = new List<QuestController.StoryInfo>();
            // Only stories of the requested chapter get a button, in StoryInfoAll order; index
            // counts the buttons created so far and gives each button its slot.
            for(var i = 0; i < m_StoryInfoAll.Count; i++) {
				QuestController.StoryInfo ss = m_StoryInfoAll[i];
                if (ss.chapterId == chapterID) {
					QuestController.StoryInfo s = ss;
					
                    GameObject storyObj = (Instantiate(prefabs.m_StorySelectButton, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0)) as GameObject);

                    var sb = storyObj.transform.GetChild(0).gameObject.GetComponent<StorySelectButton>();
                    var sli = storyObj.transform.GetChild(0).GetComponent<Common.SlideListItemBaseNonCollider>();

                    storyObj.transform.parent = m_ButtonFeild;
                    storyObj.transform.localPosition = Vector3.zero;
                    // Each button is stacked one length below the previous one, so slots 0, 1 and
                    // 2 sit at Y 0, -180 and -360.
                    Common.TransformWrapper.SetLocalPositionY(storyObj.transform, -DEFAULT_BUTTON_LENGTH * index);
                    Common.TransformWrapper.SetLocalPositionX(storyObj.transform, 0.0f);

                    sb.Init(s, m_View, reload);
                    sli.Init(null, Vector3.zero, index, true, true, 1.0f);

					m_BtnList.Add(sb);
					storyInfo.Add(s);
					var isNew = true;
					m_NewList.Add(isNew);
                    // The list stops right after the first new story, which becomes the last
                    // button; later stories of the chapter get none. For example, stories A and B
                    // (cleared), C (new) and D give three buttons.
                    if (s.isNew){
                        break;
                    }
                    index++;
                }
            }

            //チャプター報酬(フッター)設定
            var cil = m_View.Controller.QuestListView.GetChapterInfos();
            // Each chapter info matching the id reinitialises the incentive manager; the footer
            // stays hidden until Show decides whether to display it.
            for (var i = 0; i < cil.Count; i++)
            {
                var ci = cil[i];
                if (ci.chapterId != chapterID) continue; 

                m_chapterIncentiveManager.Init(ci);
                SetIncentiveHeader(false);
            }


            m_SlideFrame.ResetPosition();

            //スライドフレーム設定
            m_SlideFrame.SetEnable(storyInfo.Count > SLIDE_BUTTON_MAX_PER_PAGE);
			// The range covers only the buttons beyond the first page: 6 buttons give 180 × 2 =
			// 360, while 3 buttons clamp to 0 and sliding stays disabled.
			var v = storyInfo.Count - SLIDE_BUTTON_MAX_PER_PAGE;
			if(v < 0){
				v = 0;
			}
            m_SlideFrame.SetSlideRange(DEFAULT_BUTTON_LENGTH * (v));

            //フレーム登録
            m_View.Controller.UiController.AddSlideEventReceiver(this);

            // The incentive title is translated with the chapter id. The header title switches to
            // the chapter name only when the list view finds that chapter.
            m_chapterIncentiveTitle.text = Util.Translate("QUEST_HEADER_INCENTIVE_TITLE", chapterID);

            var scd = m_View.Controller.QuestListView.GetChapterInfo(chapterID);
            if (scd != null)
            {
                m_View.Controller.UiController.SetTitle(scd.name);
            }

            m_View.GetComponent<FlexibleScreen>().Refresh();
        }

        //表示
        public void Show(bool isNew)
        {
            isVisible = true;
            App.PlaySound("PAGE", 1, false);

            var c = QuestManager.I.GetContext();
            // The context's level is saved and then reset to 1. The saved value, not the context,
            // drives the effects below, and the delayed callbacks capture it.
            var oldSelectedLevel = c.SelectedLevel;
            c.SelectedLevel = 1;

            var num = m_ButtonFeild.childCount;
            var effectSlot = 0;
            var clearButtonNum = 0;

            var all_clear = true;
            var effect_index = -1;
            for (var i = 0; i < num; i++)
            {
                var btn = m_ButtonFeild.GetChild(i);

                // Each child is expected to hold a ButtonInner child that carries the
                // StorySelectButton.
                var storySelectButton = btn.transform.FindChild("ButtonInner").GetComponent<StorySelectButton>();

                if (m_SelectChapterID != storySelectButton.GetChapterID())
                {
                    continue;
                }

                // With new results, the last two children are flagged for effects, which covers
                // the final button and the one above it.
                if (isNew) {
                    if(i == num - 1 || i == num - 2) {
                        storySelectButton.IsEffect = true;
                    }
                }

                // When returning from level 2 or higher, the selected story's button is also
                // flagged. Its reveal slot is stored as effect_index for the auto-scroll below.
                if (isNew &&  oldSelectedLevel >= 2 && c.SelectedStoryId == storySelectButton.GetStoryID() && m_NewList[i]) {
                    storySelectButton.IsEffect = true;
                    effect_index = effectSlot;
                }

                if (btn == null)
                {
                    clearButtonNum++;
                    continue;
                }
                // Only children whose m_NewList flag is true are revealed and take a slot. Each
                // reveal is delayed 0.1 s per earlier slot, so slots 0, 1 and 2 appear at 0, 0.1
                // and 0.2 s.
                if (m_NewList[i])
                {
                    float t = 0.0f;
                    float reward = 0.0f;
                    float review = 0.0f;
                    // For the last child with new results, coming from level 1 adds 0.7 s to its
                    // reveal, and the reward check fires at 1.5 s; so does the review prompt, if
                    // the button allows it. From any other level the button's effect flag is
                    // cleared instead.
                    if(isNew && i == num - 1) {
                        if(oldSelectedLevel == 1) {
                            t = 0.7f;
                            reward = 1.5f;

                            if(storySelectButton.IsGooglePlayReview()) {
                                review = 1.5f;
                            }
                        }
                        else {
                            
                            storySelectButton.IsEffect = false;
                        }
                    }
                    Util.SetTimeout(effectSlot * 0.1f + t, () => {
                        // Skips the reveal if the list view has left the story list before the
                        // timeout fires.
                        if (m_View.Controller.QuestListView.CurrentState() != QuestListView.State.STORY_LIST) {
                            return;
                        }
                        if (btn != null)
                        {
                            //表示
                            if(! btn.GetChild(0).gameObject.activeInHierarchy){
                                btn.GetChild(0).gameObject.SetActive(true);
                            }
                            var sli = btn.GetComponentInChildren<Tallafen.Common.SlideListItemBaseNonCollider>();
                            if (sli != null)
                            {
                                // This writes the captured local, so the clamp also holds for
                                // every later callback of this Show.
                                if(oldSelectedLevel < 1) {
                                    oldSelectedLevel = 1;
                                }
                                // The clear effect plays only for flagged, normally cleared
                                // buttons. From level 2 or higher it plays just on the selected
                                // story; otherwise it plays on each such button.
                                if(isNew && storySelectButton.IsClearNormal() && storySelectButton.IsEffect){
                                    if(oldSelectedLevel >= 2) {
                                        if(storySelectButton.GetStoryID() == c.SelectedStoryId) {
                                            storySelectButton.ShowClearEffect(oldSelectedLevel);       
                                        }
                                    }
                                    else{
                                        storySelectButton.ShowClearEffect(oldSelectedLevel);
                                    }
                                }

                                if(isNew && storySelectButton.IsUnlock() && storySelectButton.IsEffect) {
                                    storySelectButton.ShowUnlockEffect();
                                }
                                
                                // The auto new animation is stopped and passed to sli.Show as its
                                // completion callback, so it restarts only after the item has
                                // appeared.
                                storySelectButton.StopAutoNewAnim();
                                sli.Show(true, storySelectButton.StartAutoNewAnim); //new見えないため
                            }
                        }
                    });
                    // Runs 1.5 s after Show and only while the story list is still active.
                    if (reward > 0){
                            Util.SetTimeout(reward, () => {
                            if (m_View.Controller.QuestListView.CurrentState() != QuestListView.State.STORY_LIST) {
                                return;
                            }
							// The dialog opens only when the controller reports IsAchievement and
							// the selected story matches INIT_CLEAR_STORY_ID.
							if(m_View.Controller.IsAchievement() && c.SelectedStoryId == INIT_CLEAR_STORY_ID){
								m_View.Controller.OpenConfirmDialogToGoFarm();
							}
                        });
                    }
					// Unlike the other callbacks, the review request does not check the list
					// state.
					if (review > 0){
                        Util.SetTimeout(review, () => {
                            NetworkNative.goReview();
                        });
                    }
                    effectSlot++;
                }
                // all_clear stays true only if every button of this chapter is cleared normally;
                // it gates the fallback auto-scroll.
                if (!storySelectButton.IsClearNormal())
                {
                    all_clear = false;
                }
            }
            

            //チャプター報酬表示設定
            Common.TransformWrapper.SetLocalPositionY(m_chapterIncentiveButton.transform, DEFAULT_INCENTIVE_BUTTON_Y);
            // Each Show resets the footer to its closed layout and marks it closed, discarding any
            // open state left from before.
            m_chapterIncentiveArrow.transform.localEulerAngles = new Vector3(0, 0, DEFAULT_INCENTIVE_ARROW_ROT);

            Common.TransformWrapper.SetLocalPositionY(m_chapterIncentiveManager.transform, DEFAULT_INCENTIVE_SLIDE_Y);
            // The header appears for every chapter except the one QuestManager reports as the
            // last.
            SetIncentiveHeader(c.SelectedChapterId != QuestManager.I.GetLastChapterId());
            m_IncentiveVisible = false;

            // A flagged selected story scrolls only when more than four buttons were revealed and
            // effect_index exceeds 4; for example, index 6 slides from -80 to -80 + 180 × 2 = 280.
            // Without such a story, more than four revealed buttons plus an uncleared one scroll
            // by the revealed count, so 6 slots also reach 280.
            if (effect_index >= 0) {
                if (effectSlot > SLIDE_BUTTON_MAX_PER_PAGE && effect_index > SLIDE_BUTTON_MAX_PER_PAGE)
                {
                    m_SlideFrame.SetArrowEnable(false);
                    SlideFrameToLastPoint(m_SlideFrame, DEFAULT_SLIDE_Y, DEFAULT_SLIDE_Y + DEFAULT_BUTTON_LENGTH * (effect_index - SLIDE_BUTTON_MAX_PER_PAGE));                    
                }
            }
            else if (effectSlot > SLIDE_BUTTON_MAX_PER_PAGE && !all_clear)
            {
                m_SlideFrame.SetArrowEnable(false);
                SlideFrameToLastPoint(m_SlideFrame, DEFAULT_SLIDE_Y, DEFAULT_SLIDE_Y + DEFAULT_BUTTON_LENGTH * (effectSlot - SLIDE_BUTTON_MAX_PER_PAGE));
            }
        }

        //非表示
        public void Hide()
        {
            // Plays each item's animated hide and hides the footer; unlike HideForce, it also
            // clears isVisible.
            isVisible = false;
            var num = m_ButtonFeild.childCount;
            for (var i = 0; i < num; i++)
            {
                var btn = m_ButtonFeild.GetChild(i);
                if (btn == null) continue;
                //非表示
                var sli = btn.GetComponentInChildren<Common.SlideListItemBaseNonCollider>();
                if (sli != null)
                {
                    sli.Hide(true);
                }
            }
            SetIncentiveHeader(false);
        }

        //独自処理
        void OnDestroy()
        {
            //フレーム解除
            if (m_View != null && m_View.Controller != null && m_View.Controller.UiController != null)
            {
                // Unregisters only when the view, its controller and the UI controller are all
                // still present.
                m_View.Controller.UiController.RemoveSlideEventReceiver(this);
            }
        }

        //スライド動作
        public void OnMove(Vector2 move)
        {
            // Only the vertical component of the drag moves the frame.
            m_SlideFrame.Move(move.y);
        }

        //スライド対象のオブジェクト取得
        public Object GetObject()
        {
            return this;
        }

        /// <summary>
        /// Destroys every child of the button field and appends a false flag for each one to
        /// m_NewList.
        /// </summary>
        private void DestroyButton()
        {
            int num = m_ButtonFeild.childCount;
            for (var i = 0; i < num; i++)
            {
                var btn = m_ButtonFeild.GetChild(i);
                var isNew = false;
                m_NewList.Add(isNew);
                Destroy(btn.gameObject);
            }
        }

        /// <summary>
        /// Hides every slide item at once through HideForce, leaving isVisible and the footer
        /// unchanged.
        /// </summary>
        public void HideForce()
        {
            var num = m_ButtonFeild.childCount;
            for (var i = 0; i < num; i++)
            {
                var btn = m_ButtonFeild.GetChild(i);
                if (btn == null) continue;
                //非表示
                var sli = btn.GetComponentInChildren<Common.SlideListItemBaseNonCollider>();
                if (sli != null)
                {
                    sli.HideForce();
                }
            }
        }
        public void SetSlideNonActive()
        {
            m_SlideFrame.SetEnable(false);
        }

        private void SlideFrameToLastPoint(Common.SlideFrame frame, float from, float to)
        {
            const float slideTime = 0.45f;

            // Moves the frame from from to to over 0.45 s with ease-out, passing each value to
            // SetPosition. Arrows come back only on completion, so callers disable them first.
            iTween.ValueTo(frame.gameObject, iTween.Hash("from", from, "to", to, "time", slideTime, "easetype", iTween.EaseType.easeOutQuad,
                          "onupdate", (System.Action<float>)((val) =>
                {
                    frame.SetPosition(val);
                }),
                          "oncomplete", (System.Action)(() =>
                {
                    frame.SetArrowEnable(true);
                })));
        }

        public void SetIncentiveHeader(bool active)
        {
            // Unity's implicit bool check skips references that are unassigned or destroyed.
            if(m_chapterIncentiveButton) {
                m_chapterIncentiveButton.SetActive(active);
            }

            if(m_chapterIncentiveManager) {
                m_chapterIncentiveManager.gameObject.SetActive(active);
            }
        }

        public void OnTouchIncentiveButton()
        {
            // Each tap flips the footer between open and closed. Every tween starts from the fixed
            // closed or open position rather than from the current one.
            m_IncentiveVisible = ! m_IncentiveVisible;

            float slideTime = 0.25f;

            //ヘッダークリック後の挙動
            float preventChapterSlideDelay = 0.05f;
            // Closing time for the button and arrow: 0.25 × 370 / 620 ≈ 0.149 s, evaluated left to
            // right in float.
            float a = slideTime * 370 / 620;
            if (m_IncentiveVisible)
            {
                //manager
                Util.SetTimeout(preventChapterSlideDelay, () => {
                // On opening, the button and arrow start 0.05 s after the manager and run for 0.25
                // - 0.05 = 0.2 s, so all three finish together.
                iTween.ValueTo(m_chapterIncentiveButton, iTween.Hash("from", DEFAULT_INCENTIVE_BUTTON_Y, "to", -530.0f, "time", slideTime - preventChapterSlideDelay, "easetype", iTween.EaseType.easeOutQuad,
                              "onupdate", (System.Action<float>)((val) =>
                    {
                        Common.TransformWrapper.SetLocalPositionY(m_chapterIncentiveButton.transform, val);
                    }),
                              "oncomplete", (System.Action)(() =>
                    {
                    })));
                    iTween.ValueTo(m_chapterIncentiveArrow, iTween.Hash("from", DEFAULT_INCENTIVE_ARROW_ROT, "to", 0.0f, "time", slideTime - preventChapterSlideDelay, "easetype", iTween.EaseType.easeOutQuad,
                      "onupdate", (System.Action<float>)((val) =>
                        {
                            m_chapterIncentiveArrow.transform.localEulerAngles = new Vector3(0, 0, val);
                        }),
                      "oncomplete", (System.Action)(() =>
                        {
                        })));
                });

                //iTween
                iTween.ValueTo(m_chapterIncentiveManager.gameObject, iTween.Hash("from", DEFAULT_INCENTIVE_SLIDE_Y, "to", -520.0f, "time", slideTime, "easetype", iTween.EaseType.easeOutQuad,
                              "onupdate", (System.Action<float>)((val) =>
                    {
                        Common.TransformWrapper.SetLocalPositionY(m_chapterIncentiveManager.transform, val);
                    }),
                              "oncomplete", (System.Action)(() =>
                    {
                    })));
            }
            else
            {
                //manager
                iTween.ValueTo(m_chapterIncentiveButton, iTween.Hash("from", -530.0f, "to", DEFAULT_INCENTIVE_BUTTON_Y, "time", a, "easetype", iTween.EaseType.easeOutQuad,
                              "onupdate", (System.Action<float>)((val) =>
                    {
                        Common.TransformWrapper.SetLocalPositionY(m_chapterIncentiveButton.transform, val);
                    }),
                              "oncomplete", (System.Action)(() =>
                    {
                    })));
                // On closing, the button and arrow return in about 0.149 s, while the manager
                // still takes the full 0.25 s with no delay.
                iTween.ValueTo(m_chapterIncentiveArrow, iTween.Hash("from", 0.0f, "to", DEFAULT_INCENTIVE_ARROW_ROT, "time", a, "easetype", iTween.EaseType.easeOutQuad,
                  "onupdate", (System.Action<float>)((val) =>
                    {
                        m_chapterIncentiveArrow.transform.localEulerAngles = new Vector3(0, 0, val);
                    }),
                  "oncomplete", (System.Action)(() =>
                    {
                    })));

                iTween.ValueTo(m_chapterIncentiveManager.gameObject, iTween.Hash("from", -520.0f, "to", DEFAULT_INCENTIVE_SLIDE_Y, "time", slideTime, "easetype", iTween.EaseType.easeOutQuad,
                              "onupdate", (System.Action<float>)((val) =>
                    {
                        Common.TransformWrapper.SetLocalPositionY(m_chapterIncentiveManager.transform, val);

                    }),
                              "oncomplete", (System.Action)(() =>
                    {
                    })));
            }
        }

        [System.Serializable]
        class Prefabs
        {
            public GameObject m_StorySelectButton;
        }
    }
}
