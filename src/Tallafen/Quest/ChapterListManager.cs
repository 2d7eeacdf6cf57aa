/*
 * Builds the chapter button list and animates it in and out. Init replaces every child of the
 * button field with a fresh button per chapter, spaced 180 units apart, and sizes the slide frame
 * to the overflow beyond four buttons. Show and Hide only toggle those children. Show staggers
 * their entry through timeouts that check isVisible, so a Hide in between stops the pending
 * entries. Vertical drags reach the list through OnMove, because the manager registers itself as a
 * slide event receiver on the view's UiController.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Quest
{
    /// <summary>
    /// The chapter list: one button per chapter (chapter 0 gets the episode button), shown one
    /// after another with the slide animation and scrolled with the slide frame.
    /// </summary>
    public class ChapterListManager : MonoBehaviour, Common.ISlideEventReceiver
    {
        /// <summary>
        /// Number of buttons that fit without scrolling; any more than this enables the slide
        /// frame.
        /// </summary>
        private const int SLIDE_BUTTON_MAX_PER_PAGE = 4;
        /// <summary>
        /// Vertical spacing between buttons, and also the scroll distance added for each
        /// overflowing button.
        /// </summary>
        private const float DEFAULT_BUTTON_LENGTH = 180.0f;
        private const float DEFAULT_SLIDE_Y = -80.0f;

        public bool isToNext = true;	// 次へ進めるか
        public bool isFromPrev = true;	// 前から来たか
        /// <summary>
        /// Set by Show and cleared by Hide and HideAllSet; Init reshows the rebuilt buttons only
        /// while this is true.
        /// </summary>
        public bool isVisible;
        /// <summary>
        /// The next Show reads this flag and then resets it, so it skips the entry animation only
        /// once.
        /// </summary>
        public bool skipPlayInit;		// 出現演出を飛ばす

        [SerializeField] private Common.SlideFrame m_SlideFrame;
        [SerializeField] private Transform m_ButtonFeild;
        [SerializeField] Prefabs prefabs;

        private ViewBase<QuestController> m_View;

        /// <summary>
        /// Puts the slide frame back to its origin and lets the next Show play its entry again.
        /// </summary>
        public void InitSlide()
        {
            skipPlayInit = false;
            m_SlideFrame.Init(DEFAULT_SLIDE_Y);
            m_SlideFrame.SetSlideRange(0.0f);
            m_SlideFrame.SetEnable(false);
        }

        /// <summary>
        /// Rebuilds the buttons from the chapters in list order; the chapter with id 0 gets the
        /// chapter 0 button.
        /// </summary>
        public void Init(List<QuestController.ChapterInfo> chapterInfos, ViewBase<QuestController> view)
        {
            m_View = view;
            // Old buttons must go first, because Show and the slide range count every child of the
            // button field.
            DestroyButton();

            for (var i = 0; i < chapterInfos.Count; i++)
            {
                var info = chapterInfos[i];
                GameObject obj;
                if (info.chapterId == 0)
                {
                    obj = Instantiate(prefabs.m_ChapterZeroButton, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;
                    obj.transform.GetChild(0).GetComponent<ChapterZeroButton>().Init(info, view);
                }
                else
                {
                    obj = Instantiate(prefabs.m_ChapterSelectButton, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;
                    obj.transform.GetChild(0).GetComponent<ChapterSelectButton>().Init(info, view);
                }
                obj.transform.parent = m_ButtonFeild;
                obj.transform.localPosition = Vector3.zero;
                // Button i sits at y = -180 * i, so the third button (i = 2) is at -360.
                Common.TransformWrapper.SetLocalPositionY(obj.transform, -DEFAULT_BUTTON_LENGTH * i);
                obj.transform.GetChild(0).GetComponent<Common.SlideListItemBaseNonCollider>().Init(null, Vector3.zero, i, true, true, 1.0f);
            }

            m_SlideFrame.ResetPosition();
            m_SlideFrame.SetEnable(chapterInfos.Count > SLIDE_BUTTON_MAX_PER_PAGE);
            // The range covers only the buttons past the fourth: 6 chapters give 180 * 2 = 360,
            // while 3 chapters give 0 and the frame stays disabled.
            m_SlideFrame.SetSlideRange(DEFAULT_BUTTON_LENGTH * Mathf.Max(0, chapterInfos.Count - SLIDE_BUTTON_MAX_PER_PAGE));

            m_View.Controller.UiController.AddSlideEventReceiver(this);

            // 表示中なら作り直したボタンを出す
            if (isVisible)
            {
                Show();
            }
        }

        /// <summary>
        /// Buttons slide in 0.1 s apart; with skipPlayInit they appear at once.
        /// </summary>
        public void Show()
        {
            isVisible = true;
            // m_View is only set by Init, so a Show before any Init skips registration and the
            // slide-frame check and only runs the loop below.
            if (m_View != null)
            {
                m_View.Controller.UiController.AddSlideEventReceiver(this);
                m_SlideFrame.SetEnable(m_ButtonFeild.childCount > SLIDE_BUTTON_MAX_PER_PAGE);
            }

            bool isAnim = !skipPlayInit;
            skipPlayInit = false;
            for (var i = 0; i < m_ButtonFeild.childCount; i++)
            {
                var btn = m_ButtonFeild.GetChild(i);
                var sli = btn.GetChild(0).GetComponent<Common.SlideListItemBaseNonCollider>();
                if (sli == null) continue;
                var chapterButton = btn.GetChild(0).GetComponent<ChapterSelectButton>();
                // Without animation, each button appears at once, in the same frame.
                if (!isAnim)
                {
                    sli.gameObject.SetActive(true);
                    sli.Show(false);
                    continue;
                }
                // Button i starts after i * 0.1 s, so the fourth button (i = 3) waits 0.3 s.
                Util.SetTimeout(i * 0.1f, () => {
                    // 途中で隠されたら出さない
                    if (!isVisible || sli == null) return;
                    sli.gameObject.SetActive(true);
                    if (chapterButton != null)
                    {
                        // The new-mark animation is stopped for the slide, and StartAutoNewAnim is
                        // handed to the slide's Show; buttons without a ChapterSelectButton just
                        // slide.
                        chapterButton.StopAutoNewAnim();
                        sli.Show(true, chapterButton.StartAutoNewAnim);
                    }
                    else
                    {
                        sli.Show(true);
                    }
                });
            }
        }

        /// <summary>
        /// Slides every button out and clears isVisible, which also cancels entries still waiting
        /// on their timeouts.
        /// </summary>
        public void Hide()
        {
            isVisible = false;
            for (var i = 0; i < m_ButtonFeild.childCount; i++)
            {
                var sli = m_ButtonFeild.GetChild(i).GetComponentInChildren<Common.SlideListItemBaseNonCollider>();
                if (sli != null) sli.Hide(true);
            }
        }

        /// <summary>
        /// Hides every button at once, without the slide.
        /// </summary>
        public void HideAllSet()
        {
            isVisible = false;
            for (var i = 0; i < m_ButtonFeild.childCount; i++)
            {
                var sli = m_ButtonFeild.GetChild(i).GetComponentInChildren<Common.SlideListItemBaseNonCollider>();
                if (sli != null) sli.HideForce();
            }
        }

        public void SetSlideNonActive()
        {
            m_SlideFrame.SetEnable(false);
        }

        private void DestroyButton()
        {
            for (var i = 0; i < m_ButtonFeild.childCount; i++)
            {
                Destroy(m_ButtonFeild.GetChild(i).gameObject);
            }
            // Unity defers Destroy until the end of the frame, so detaching empties the field now,
            // and only the new buttons are counted afterwards.
            m_ButtonFeild.DetachChildren();
        }

        void OnDestroy()
        {
            if (m_View != null && m_View.Controller != null && m_View.Controller.UiController != null)
            {
                m_View.Controller.UiController.RemoveSlideEventReceiver(this);
            }
        }

        /// <summary>
        /// Only the vertical component of the drag scrolls the frame.
        /// </summary>
        public void OnMove(Vector2 move)
        {
            m_SlideFrame.Move(move.y);
        }

        public Object GetObject()
        {
            return this;
        }

        [System.Serializable]
        class Prefabs
        {
            public GameObject m_ChapterSelectButton;
            public GameObject m_ChapterZeroButton;
        }
    }
}
