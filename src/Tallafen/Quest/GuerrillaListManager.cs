/*
 * Builds a vertically sliding list of guerrilla stage buttons inside a slide frame and plays their
 * staggered show and hide animations. Init with a list clears the old buttons and creates one
 * button per info, spaced down the button field. It then sizes the slide range from how many
 * buttons exceed one page and registers with the view's UI controller, so drag events reach OnMove
 * and move the frame. Show reveals each child of the field 0.1 s apart, but only while the
 * guerrilla list view is still in its GUERRILLA_LIST state. If the field is empty when Show runs,
 * it sets isCountZeroRequest, and the next Init then calls Show itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen.Quest
{
    public class GuerrillaListManager : MonoBehaviour, Tallafen.Common.ISlideEventReceiver
    {
        [SerializeField]
        Tallafen.Common.SlideFrame m_SlideFrame;
        [SerializeField]
        Transform m_ButtonFeild;

        /// <summary>
        /// The list handed to the last Init call; Init builds its buttons from its parameter, not
        /// from this field.
        /// </summary>
        public List<QuestController.GuerrillaInfo> m_GuerrillaInfos;

        private const  int SLIDE_BUTTON_MAX_PER_PAGE = 3; // 1ページあたりのボタン数
        /// <summary>
        /// Init spaces the buttons by this value, while the slide range in Init is computed with
        /// SLIDE_BUTTON_LENGTH below.
        /// </summary>
        private const float SLIDE_BUTTON_BASE_LENGTH = 250; // ボタン1つの高さ
        private const float SLIDE_BUTTON_LENGTH = 260;     // ボタン間の余白含む高さ

        [Serializable]
        class Prefabs
        {
            public GameObject m_GuerrillaSelectButton;
        }
        [SerializeField]
        Prefabs prefabs;


        ViewBase<QuestController> m_View;

        List<QuestController.GuerrillaInfo> m_GuerrillaInfoAll = new List<QuestController.GuerrillaInfo>();
        public List<QuestController.GuerrillaInfo> GuerrillaInfoAll
        {
            get { return this.m_GuerrillaInfoAll; }
            set { this.m_GuerrillaInfoAll = value; }
        }

        public bool isToNext = true;	// 次へ進めるか
        public bool isFromPrev = true;	// 前から来たか
        /// <summary>
        /// When true, Show skips the page sound once and clears the flag again.
        /// </summary>
        public bool skipPlayInit = false;
        public bool isVisible = false;

        List<bool> m_NewList = new List<bool>();
        /// <summary>
        /// Set by Show when the button field has no children yet; Init reads it to run the deferred
        /// Show once the buttons exist.
        /// </summary>
        public bool isCountZeroRequest = false;
        // Use this for initialization
        void Awake()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Resets the frame to a disabled, hidden state at a -50 offset without creating any
        /// buttons.
        /// </summary>
        public void Init()
        {
            this.m_SlideFrame.Init(-50f);
            this.m_SlideFrame.SetEnable(false);
            this.m_SlideFrame.gameObject.SetActive(false);
        }

        /// <summary>
        /// ゲリラステージリストの生成
        /// </summary>
        public void Init(List<QuestController.GuerrillaInfo> guerrillaInfos, ViewBase<QuestController> view)
        {
            this.m_GuerrillaInfos = guerrillaInfos;
            this.m_SlideFrame.Init(-50f);
            this.m_SlideFrame.SetEnable(false);
            m_SlideFrame.gameObject.SetActive(false);
            
            m_View = view;

            if (m_ButtonFeild.childCount > 0)
            {
                // Destroy takes effect at the end of the frame, so childCount does not shrink
                // during this loop and GetChild(i) stays valid.
                for (int i = 0; i < m_ButtonFeild.childCount; i++)
                {
                    GameObject gbs = m_ButtonFeild.GetChild(i).gameObject;
                    MonoBehaviour.Destroy(gbs);
                }
            }
            for (int i = 0; i < guerrillaInfos.Count; ++i)
            {
                QuestController.GuerrillaInfo info = guerrillaInfos[i];
                
                GameObject go = Instantiate(prefabs.m_GuerrillaSelectButton, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;
                
                // The prefab is expected to carry its slide item and its GuerrillaSelectButton on
                // its first child.
                Tallafen.Common.SlideListItemBaseNonCollider slider = go.transform.GetChild(0).GetComponent<Tallafen.Common.SlideListItemBaseNonCollider>();

                go.transform.parent = m_ButtonFeild;
                go.transform.localPosition = Vector3.zero;
                // Each button sits one base length below the one before; for example the third
                // button (i = 2) goes to y = -500.
                Tallafen.Common.TransformWrapper.SetLocalPositionY(go.transform, -SLIDE_BUTTON_BASE_LENGTH * i);
                Tallafen.Common.TransformWrapper.SetLocalPositionX(go.transform, 0);

                GuerrillaSelectButton button = go.transform.GetChild(0).gameObject.GetComponent<GuerrillaSelectButton>();
                button.Init(info, m_View, info.title);

                slider.Init(null, Vector3.zero, i, true, true);
            }

            // スライド設定
            m_SlideFrame.ResetPosition();
            // Sliding is only enabled once there are more buttons than fit on one page, that is
            // more than 3.
            m_SlideFrame.SetEnable(guerrillaInfos.Count > SLIDE_BUTTON_MAX_PER_PAGE);
            m_SlideFrame.gameObject.SetActive(true);

            // Only the rows past the first page can be scrolled to. For example, 5 infos give 2
            // extra rows and a slide range of 520, while 2 infos give -1, which is clamped to 0.
            int guerrillaRange = (guerrillaInfos.Count - SLIDE_BUTTON_MAX_PER_PAGE);
            if (guerrillaRange < 0)
            {
                guerrillaRange = 0;
            }
            m_SlideFrame.SetSlideRange(SLIDE_BUTTON_LENGTH * guerrillaRange);

            // スライド通知登録
            m_View.Controller.UiController.AddSlideEventReceiver(this);

            m_View.GetComponent<FlexibleScreen>().Refresh();

            // Completes a Show that ran earlier while the field was empty, provided the controller
            // is still on the guerrilla list.
            if (this.isCountZeroRequest && m_View.Controller.CurrentState() == QuestController.State.GUERRILLA_LIST)
            {
                this.Show();
            }
        }

        public void Show()
        {
           
            // The else branch is also taken when m_View is null or the list view has left
            // GUERRILLA_LIST. In every case where the sound is not played, the skip flag is
            // consumed.
            if (!this.skipPlayInit && this.m_View != null && m_View.Controller.GuerrillaListView.CurrentState() == GuerrillaListView.State.GUERRILLA_LIST)
            {
                App.PlaySound("PAGE");
            }
            else
            {
                this.skipPlayInit = false;
            }
            
            this.isVisible = true;
            
            bool isClear = true;
            var count = m_ButtonFeild.childCount;
            
            if( count <= 0)
            {
                this.isCountZeroRequest = true;
            }
            else
            {
                this.isCountZeroRequest = false;
            }

            for (int i = 0; i < count; ++i)
            {
                var btn = m_ButtonFeild.GetChild(i);
                // The child named ButtonInner holds the button component; the lambda below
                // captures it together with btn.
                GuerrillaSelectButton guerrillaSelectButton = btn.transform.Find("ButtonInner").GetComponent<GuerrillaSelectButton>();

                // The delays are staggered by index. For example, 4 buttons appear at 0, 0.1, 0.2
                // and 0.3 s.
                Util.SetTimeout(i * 0.1f, () =>
                {
                    // Runs after the delay, so the state is checked again; if the user has left
                    // the list in the meantime, the button is not shown.
                    if (m_View.Controller.GuerrillaListView.CurrentState() != GuerrillaListView.State.GUERRILLA_LIST)
                    {
                        return;
                    }
                    // The child may have been destroyed (for example by a new Init) before the
                    // timer fires.
                    if (btn != null)
                    {
                        if (!btn.GetChild(0).gameObject.activeInHierarchy)
                        {
                            btn.GetChild(0).gameObject.SetActive(true);
                        }

                        Tallafen.Common.SlideListItemBaseNonCollider s = btn.GetComponentInChildren<Tallafen.Common.SlideListItemBaseNonCollider>();
                        if (s != null)
                        {
                            if (guerrillaSelectButton != null)
                            {
                                // The "new" animation is stopped first and restarted through
                                // Show's completion callback, so it runs only after the slide-in.
                                guerrillaSelectButton.StopAutoNewAnim();
                                s.Show(true, guerrillaSelectButton.StartAutoNewAnim);
                            }
                            else
                            {
                                s.Show(true);
                            }
                        }
                    };
                });
                
                // クリア判定
                if (btn != null && guerrillaSelectButton != null && guerrillaSelectButton.IsClear() == false)
                {
                    isClear = false;
                }
            };
        }

        /// <summary>
        /// Only hides the slide items; the buttons and the slide registration stay in place.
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
                    if (s != null) s.Hide(false);
                }
            };
        }

        /// <summary>
        /// Unregisters the slide receiver added in Init, so the UI controller no longer reports
        /// moves to this destroyed object.
        /// </summary>
        void OnDestroy()
        {
            if (null != m_View && null != m_View.Controller)
            {
                m_View.Controller.UiController.RemoveSlideEventReceiver(this);
            }
        }

        #region ISlideEventReceiver

        /// <summary>
        /// Only the vertical part of the drag is used, because the list scrolls vertically.
        /// </summary>
        public void OnMove(UnityEngine.Vector2 move)
        {
            m_SlideFrame.Move(move.y);
        }

        public UnityEngine.Object GetObject()
        {
            return this;
        }

        #endregion

        #region Popup

        /// <summary>
        /// Same reset as Init() but at a zero offset.
        /// </summary>
        public void InitSlide()
        {
            this.m_SlideFrame.Init(0f);
            this.m_SlideFrame.SetEnable(false);
            this.m_SlideFrame.gameObject.SetActive(false);
        }

        /// <summary>
        /// Makes sure each button's inner object is active, then marks its slide item with
        /// ForceHideSet.
        /// </summary>
        public void HideAllSet()
        {
            var count = m_ButtonFeild.childCount;
            for (int i = 0; i < count; ++i)
            {
                var btn = m_ButtonFeild.GetChild(i);
                if (btn != null)
                {
                    if (!btn.GetChild(0).gameObject.activeInHierarchy)
                    {
                        btn.GetChild(0).gameObject.SetActive(true);
                    }

                    Tallafen.Common.SlideListItemBaseNonCollider s = btn.GetComponentInChildren<Tallafen.Common.SlideListItemBaseNonCollider>();
                    if (s != null) s.ForceHideSet = true;
                }
            }
        }

        public void SetSlideNonActive()
        {
            this.m_SlideFrame.SetEnable(false);
        }

        #endregion

        #region Slide
        /// <summary>
        /// Tweens the frame from one position to another over 0.45 s with ease-out, setting the
        /// position on every step, and turns the frame's arrows back on when the tween ends.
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
    }
}
