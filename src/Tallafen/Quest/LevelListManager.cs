/*
 * Builds the level buttons for one guerrilla story, shows them with staggered slide-ins and clear
 * or unlock effects, and can open a helper user popup over the list. LevelInfoAll holds the levels
 * of all stories. Init keeps those whose storyId matches, instantiates a web image button or a
 * sprite button for each one, lays them out and sizes the slide range. m_NewList runs parallel to
 * the button field's child positions: children still waiting to be destroyed are marked false and
 * new ones true, so Show only animates the new ones. Show also reads the SelectedLevel of the
 * guerrilla QuestContext and then resets it to 1. ShowPopup stops sliding and unregisters from
 * slide events; the popup's close callback, ClosePopup and OnTouchBackButton restore both.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen.Quest
{
    public class LevelListManager : MonoBehaviour, Tallafen.Common.ISlideEventReceiver
    {
        /// <summary>
        /// Sliding is enabled only when a story has more than 4 levels.
        /// </summary>
        const int SLIDE_BUTTON_MAX_PER_PAGE = 4;
        const float DEFAULT_BUTTON_LENGTH = 180; // ボタン間の余白含む高さ
        const int INIT_CLEAR_STORY_ID = 102;
        const float DEFAULT_X = 0;
        const float DEFAULT_SLIDE_Y = 0;
        const float DEFAULT_INCENTIVE_SLIDE_Y = 100;
        const float DEFAULT_INCENTIVE_BUTTON_Y = -160;
        const float DEFAULT_INCENTIVE_ARROW_ROT = 180;


        [SerializeField]
        Tallafen.Common.SlideFrame m_SlideFrame;
        [SerializeField]
        Transform m_ButtonFeild;

        List<LevelSelectButton> m_BtnList = new List<LevelSelectButton>();

        public bool isVisible = false;
        [SerializeField]
        UnityEngine.Sprite[] m_GuerrillaButton;

        [Serializable]
        class Prefabs
        {
            public GameObject m_LevelSelectButton;
            public GameObject m_LevelSelectWebImgButton;
            public HelpUserListPopup helpUserListPopup;
            public MaxCharaLimitPopup maxCharaLimitPopup;
        }
        [SerializeField]
        Prefabs prefabs;

        public bool isToNext = true;	// 次へ進めるか
        public bool isFromPrev = true;	// 前から来たか
        List<QuestController.LevelInfo> m_LevelInfoAll = new List<QuestController.LevelInfo>();

        public List<QuestController.LevelInfo> LevelInfoAll
        {
            get { return this.m_LevelInfoAll; }

            set { this.m_LevelInfoAll = value; }
        }

        ViewBase<QuestController> m_View;

        HelpUserListPopup m_HelpUserListPopup;
        /// <summary>
        /// One flag per child position in m_ButtonFeild. Show indexes it by child index, so entries
        /// must line up with the children.
        /// </summary>
        List<bool> m_NewList = new List<bool>();

        /// <summary>
        /// Kept so that the level select header can be restored after the friend select popup
        /// closes.
        /// </summary>
        string m_guerrillaTitle;

        [SerializeField]
        GameObject m_guerrillaIncentiveButton;

        [SerializeField]
        GameObject m_guerrillaIncentiveArrow;

        [SerializeField]
        TextMesh m_guerrillaIncentiveTitle;

        [SerializeField]
        ChapterIncentiveManager m_guerrillaIncentiveManager;

        /// <summary>
        /// Holds the storyID passed to Init. Show skips any child whose button belongs to another
        /// story.
        /// </summary>
        int m_SelectLevelID = 0;

        // Use this for initialization
        void Awake()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Resets the frame to offset 0, with no slide range and sliding disabled; no buttons are
        /// created.
        /// </summary>
        public void Init()
        {
            this.m_SlideFrame.Init(0f);
            this.m_SlideFrame.SetSlideRange(0);
            this.m_SlideFrame.SetEnable(false);
        }
        /// <summary>
        /// ゲリラステージリストの生成
        /// </summary>

        public void Init(int storyID, string title, ViewBase<QuestController> view, bool reload = false)
        {
            // Cleared before DestroyButton, which then appends one false entry per old child. The
            // old children stay until the frame ends, so the true entries for the new buttons
            // follow them at the new buttons' child indices.
            this.m_NewList.Clear();

            this.m_guerrillaTitle = title;

            DestroyButton();

            this.m_SelectLevelID = storyID;
            this.m_View = view;

            // Counts only the matching levels, so the rows stay contiguous even when LevelInfoAll
            // mixes levels from several stories.
            int index = 0;
            List<QuestController.LevelInfo> infoData = new List<QuestController.LevelInfo>();

            for (int i = 0; i < m_LevelInfoAll.Count; ++i)
            {
                QuestController.LevelInfo info = m_LevelInfoAll[i];

                if (info.storyId == storyID)
                {
                    QuestController.LevelInfo levelInfo = info;
                    GameObject go;

                    // A non-empty imagePath selects the web image prefab, whose ButtonInner
                    // texture is loaded asynchronously; otherwise a built-in sprite is used.
                    if (levelInfo.imagePath != string.Empty)
                    {
                        go = Instantiate(prefabs.m_LevelSelectWebImgButton, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;
                        GameObject gbs = go.transform.FindChild("ButtonInner").gameObject;
                        if (levelInfo.imagePath != string.Empty)
                        {
                            new TextureManager().Load(gbs, levelInfo.imagePath, () =>
                            {
                                // Once the texture has arrived, the renderer is switched to the
                                // alpha blended particle shader.
                                gbs.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
                                return 1;
                            });
                        }
                    }
                    else
                    {
                        go = Instantiate(prefabs.m_LevelSelectButton, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;                        
                        // The sprite is chosen by level number, so level no 1 uses element 0; no
                        // has to lie between 1 and the array length.
                        go.transform.FindChild("ButtonInner").gameObject.GetComponent<UnityEngine.SpriteRenderer>().sprite = m_GuerrillaButton[(levelInfo.no - 1)];
                    }
                    
                    LevelSelectButton levelSelectButton = go.transform.GetChild(0).gameObject.GetComponent<LevelSelectButton>();
                    Tallafen.Common.SlideListItemBaseNonCollider slider = go.transform.GetChild(0).GetComponent<Tallafen.Common.SlideListItemBaseNonCollider>();

                    go.transform.parent = m_ButtonFeild;
                    go.transform.localPosition = Vector3.zero;
                    // For example, the fourth matching level (index 3) goes to y = -540.
                    Tallafen.Common.TransformWrapper.SetLocalPositionY(go.transform, -DEFAULT_BUTTON_LENGTH * index);
                    Tallafen.Common.TransformWrapper.SetLocalPositionX(go.transform, 0);

                    levelSelectButton.Init(levelInfo, view, reload);
                    
                    slider.Init(null, Vector3.zero, index, true, true);

                    m_BtnList.Add(levelSelectButton);

                    infoData.Add(levelInfo);
                    bool isNew = true;
                    // Marks this new button's child position as new, following the false entries
                    // that DestroyButton added for the old children.
                    m_NewList.Add(isNew);

                    index++;
                }
            }

            // スライド設定
            m_SlideFrame.ResetPosition();
            // Example: 6 levels give a range of 2 rows, or 360 in slide length; 3 levels give -1,
            // which is clamped to 0 and leaves nothing to scroll.
            m_SlideFrame.SetEnable(infoData.Count > SLIDE_BUTTON_MAX_PER_PAGE);
            int level_range = (infoData.Count - SLIDE_BUTTON_MAX_PER_PAGE);
            if (level_range < 0)
            {
                level_range = 0;
            }
            m_SlideFrame.SetSlideRange(DEFAULT_BUTTON_LENGTH * level_range);

            // スライド通知登録
            m_View.Controller.UiController.AddSlideEventReceiver(this);

            m_View.GetComponent<FlexibleScreen>().Refresh();
        }
        /// <summary>
        /// Returns true when no popup is open, leaving the back action to the caller. Otherwise it
        /// closes the popup, restores the level select title and returns false.
        /// </summary>
        public bool OnTouchBackButton()
        {
            if (null == this.m_HelpUserListPopup)
            {
                return true;
            }
	
            ClosePopup();
            this.m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_GUERRILLA_LEVEL_SELECT", this.m_guerrillaTitle));

            return false;    
        }
        /// <summary>
        /// Also works when no popup is open: it then only clears the field, re-enables sliding and
        /// registers for slide events again.
        /// </summary>
        public void ClosePopup()
        {
            if (null != this.m_HelpUserListPopup)
            {
                this.m_HelpUserListPopup.OnDestory();
                DestroyObject(this.m_HelpUserListPopup.gameObject);
            }
            this.m_HelpUserListPopup = null;

            if (null != this.m_SlideFrame)
            {
                this.m_SlideFrame.SetEnable(true);
            }

            if (null != this.m_View)
            {
                this.m_View.Controller.UiController.AddSlideEventReceiver(this);
            }
        }

        /// <summary>
        /// isNew turns on the clear and unlock effects on the last buttons; viewCount counts only
        /// the buttons actually scheduled, so skipped children do not add to the stagger.
        /// </summary>
        public void Show(bool isNew)
        {
            this.isVisible = true;

            // ゲリラ開始音
            App.PlaySound("PAGE");

            QuestContext context = QuestManager.I.GetGuerrillaContext();

            // The previous selection is kept before the reset to 1. It decides whether the last
            // button is delayed, and it is passed to ShowClearEffect, where it is clamped to at
            // least 1.
            int oldSelectedLevel = context.SelectedLevel;

            context.SelectedLevel = 1;

            int count = m_ButtonFeild.childCount;
            int viewCount = 0;
            int notFindCount = 0;     //ボタン未配置
            bool isClear = true;

            int unlockBtnIndex = -1;

            for (int i = 0; i < count; ++i)
            {
                Transform btn = m_ButtonFeild.GetChild(i);
                
                // Old children that are due for destruction are still found here until the frame
                // ends.
                LevelSelectButton levelSelectButton = btn.transform.Find("ButtonInner").GetComponent<LevelSelectButton>();
                
                if (m_SelectLevelID != levelSelectButton.GetStoryID()) continue;
                
                if (isNew)
                {
                    // With isNew, the last two children are flagged for effects. For example, with
                    // 5 children these are i = 3 and i = 4.
                    if (i == count - 1 || i== count - 2)
                    {
                        levelSelectButton.IsEffect = true;
                    }
                }

                if (btn == null)
                {
                    notFindCount++;
                }
                else
                { 
                    // Indexed by child position; the old buttons, destroyed at the end of the frame,
                    // still hold the first positions and their false entries.
                    if (m_NewList[i] == true)
                    {
                        float delay = 0;
                        float sendNotification = 0;
                        float bannerStringSet = 0;

                        // On the last child, a previous selection of 1 delays the appearance by
                        // 0.7 s. Any other previous selection clears its effect flag instead, so
                        // only the second to last button can play an effect.
                        if (isNew && i == count - 1)
                        {
                            if (oldSelectedLevel == 1)
                            {
                                delay = 0.7f;
                                sendNotification = 1.5f;
                            }
                            else
                            {
                                levelSelectButton.IsEffect = false;
                            }
                        }

                        levelSelectButton.StopAutoNewAnim();
                        // For example, the third animated button appears at 0.2 s, and a delayed
                        // last button that is the fourth animated one appears at 0.3 + 0.7 = 1.0
                        // s.
                        Util.SetTimeout(viewCount * 0.1f + delay, () =>
                        {
                            // Checked again when the timer fires, because the view may have left
                            // the level list during the delay.
                            if (m_View.Controller.GuerrillaListView.CurrentState() != GuerrillaListView.State.LEVEL_LIST)
                            {
                                return;
                            }
                            if (btn != null)
                            {
                                if (!btn.GetChild(0).gameObject.activeInHierarchy)
                                {
                                    btn.GetChild(0).gameObject.SetActive(true);
                                }

                                Tallafen.Common.SlideListItemBaseNonCollider s = btn.GetComponentInChildren<Tallafen.Common.SlideListItemBaseNonCollider>();
                                if (s != null)
                                {
                                    if (oldSelectedLevel < 1) oldSelectedLevel = 1;

                                    // The clear effect plays only for a new showing of a cleared
                                    // button that still has its effect flag set.
                                    if (isNew && levelSelectButton.IsClear() && levelSelectButton.IsEffect)
                                    {
                                        levelSelectButton.ShowClearEffect(oldSelectedLevel);
                                    }
                                }

                                // The unlock effect has the same conditions, but on the button
                                // being unlocked instead of cleared.
                                if (isNew && levelSelectButton.IsUnlock() && levelSelectButton.IsEffect)
                                {
                                    levelSelectButton.ShowUnlockEffect();
                                }

                                // The "new" animation is stopped here and restarted by Show's
                                // completion callback once the slide-in is done.
                                levelSelectButton.StopAutoNewAnim();
                                                               
                                s.Show(true, levelSelectButton.StartAutoNewAnim);                               
                            }
                        });


                        if (bannerStringSet > 0)
                        {
                            Util.SetTimeout(bannerStringSet, () =>
                            {
                                NetworkNative.goReview();
                            });
                        }

                        // Only counted for buttons that are actually scheduled, which keeps the
                        // delays of the new buttons consecutive.
                        viewCount++;
                    }

                    // クリア判定                
                    if (levelSelectButton.IsClear() == false)
                    {
                        isClear = false;
                    }
                }
            }
        }

        /// <summary>
        /// Like HideForce below, it hides every child, including buttons from any story; unlike
        /// HideForce it also clears isVisible.
        /// </summary>
        public void Hide()
        {
            this.isVisible = false;

            var count = m_ButtonFeild.childCount;
            for (int i = 0; i < count; ++i)
            {
                var btn = m_ButtonFeild.GetChild(i);
                if (btn != null)
                {
                    Tallafen.Common.SlideListItemBaseNonCollider s = btn.GetComponentInChildren<Tallafen.Common.SlideListItemBaseNonCollider>();
                    if (s != null) s.Hide(true);
                }
            };
        }

        /// <summary>
        /// Checks every link in the chain first, because the view or its controller may already be
        /// gone during teardown.
        /// </summary>
        void OnDestroy()
        {
            if (null != this.m_View && null != this.m_View.Controller && null != this.m_View.Controller.UiController)
            {
                this.m_View.Controller.UiController.RemoveSlideEventReceiver(this);
            }
        }

        #region ISlideEventReceiver

        public void OnMove(UnityEngine.Vector2 move)
        {
            this.m_SlideFrame.Move(move.y);
        }

        public UnityEngine.Object GetObject()
        {
            return this;
        }

        #endregion

        /// <summary>
        /// Appends one false entry per existing child before destroying it. Because Destroy is
        /// deferred, count stays valid for the whole loop and the children keep their positions
        /// until the frame ends.
        /// </summary>
        private void DestroyButton()
        {
            var count = m_ButtonFeild.childCount;
            for (int i = 0; i < count; ++i)
            {
                var btn = m_ButtonFeild.GetChild(i);

                bool isNew = false;
                this.m_NewList.Add(isNew);

                MonoBehaviour.Destroy(btn.gameObject);
            };
        }






        /// <summary>
        /// Calls HideForce on every slide item and leaves isVisible unchanged.
        /// </summary>
        public void HideForce()
        {
            var count = m_ButtonFeild.childCount;
            for (int i = 0; i < count; ++i)
            {
                var btn = m_ButtonFeild.GetChild(i);
                if (btn != null)
                {
                    Tallafen.Common.SlideListItemBaseNonCollider s = btn.GetComponentInChildren<Tallafen.Common.SlideListItemBaseNonCollider>();
                    if (s != null) s.HideForce();
                }
            };
        }

        #region Slide
        public void SetSlideNonActive()
        {
            this.m_SlideFrame.SetEnable(false);
        }

        /// <summary>
        /// Tweens the frame between two positions over 0.45 s with ease-out and turns the arrows
        /// back on when the tween finishes.
        /// </summary>
        private void SlideFrameToLastPoint(Tallafen.Common.SlideFrame frame, float from, float to)
        {
            iTween.ValueTo(frame.gameObject, iTween.Hash(
                "from", from,
                "to", to,
                "time", 0.45f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onupdate", (Action<float>)((val) =>
                {
                    frame.SetPosition(val);
                }),
                "oncomplete", new Action(() =>
                {
                    frame.SetArrowEnable(true);
                })));
        }

        #endregion


        /// <summary>
        /// Places the popup under the level list controller of the view, which is cast to
        /// GuerrillaListView, so m_View must really be one. The z offset of -350 puts the popup in
        /// front of the buttons, and the y offset of -500 lowers it.
        /// </summary>
        public void ShowPopup(QuestController.StageInfo stageInfo)
        {
            this.m_HelpUserListPopup = Instantiate(this.prefabs.helpUserListPopup, Vector3.zero, Quaternion.Euler(0, 0, 0)) as HelpUserListPopup;
            this.m_HelpUserListPopup.transform.parent = ((GuerrillaListView)(object)this.m_View).GetLevelListController().transform;
            this.m_HelpUserListPopup.transform.localPosition = Vector3.zero;
            Tallafen.Common.TransformWrapper.SetLocalPositionZ(this.m_HelpUserListPopup.transform, -350);
            Tallafen.Common.TransformWrapper.SetLocalPositionY(this.m_HelpUserListPopup.transform, -500);

            this.m_HelpUserListPopup.Init(this.m_View);
            // The close callback destroys the popup and clears the field. Like ClosePopup, it
            // re-enables sliding and puts the level select title back.
            this.m_HelpUserListPopup.Show(new Action(() =>
            {
                this.m_HelpUserListPopup.OnDestory();
                DestroyObject(this.m_HelpUserListPopup.gameObject);
                this.m_HelpUserListPopup = null;
                this.m_SlideFrame.SetEnable(true);
                this.m_View.Controller.UiController.AddSlideEventReceiver(this);
                this.m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_GUERRILLA_LEVEL_SELECT", this.m_guerrillaTitle));
            }), stageInfo, 3);

            // Sliding is disabled and the receiver unregistered while the popup is open, so drags
            // do not scroll the list behind it; the close paths turn both back on.
            this.m_SlideFrame.SetEnable(false);
            this.m_View.Controller.UiController.RemoveSlideEventReceiver(this);
            this.m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_FRIEND_SELECT"));
        }
    }
}
