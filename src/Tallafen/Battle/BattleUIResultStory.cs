/*
 * Drives the story-battle result window. Init stores the result JSON, fills the detail texts and
 * builds the ShowResultEnu iterator, and Show starts it, either at once or after sliding the
 * win-effect camera away. Each count-up step advances the iterator from its own completion
 * callback. A tap during playback advances it early, so the paired Complete method writes the
 * final value. After the reward step the OK button is placed, and a later OK tap closes the
 * battle, sometimes through a follow prompt. Arrow taps page the inner frame horizontally.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Battle
{
    public class BattleUIResultStory : BattleUIResultBase
    {
        [SerializeField] TextMesh m_textBaseExp;
        [SerializeField] TextMesh m_textDestroyNum;

        // 経験値
        [SerializeField] TextMesh m_textExp;
        /// <summary>
        /// Shown only when maxExpFlg is true, which is checked after the total has been counted up.
        /// </summary>
        [SerializeField] GameObject m_maxExpText;

        [SerializeField]
        TextMesh m_destroyedExp;
        [SerializeField]
        TextMesh m_destroyedDetail;


        [SerializeField]
        TextMesh m_clearTimeExp;
        [SerializeField]
        TextMesh m_clearTimeDetail;

        [SerializeField]
        TextMesh m_followExp;


        [SerializeField]
        TextMesh m_etcExp;
        [SerializeField]
        TextMesh m_sumExp;
        
        /// <summary>
        /// Init overwrites this from detail.isBestClearTime and uses false when that key is absent.
        /// When detail itself is missing, the serialized value is kept. It controls the best-time
        /// icon in the clear-time step.
        /// </summary>
        [SerializeField]
        bool m_isBestClearTime;

        /// <summary>
        /// Parent for both the first-clear bonus and the incentive box; their positions are in its
        /// local space.
        /// </summary>
        [SerializeField]
        GameObject m_firstClear;

        [SerializeField]
        FirstClearBonus m_firstClearBonusPrefab;
        /// <summary>
        /// Instance created by CreateFirstClearBonus; ShowGetItemsComplete speeds up its Animator.
        /// </summary>
        FirstClearBonus m_firstClearBonus;

        [SerializeField]
        ResultClearIncentive m_clearIncentivePrefab;
        /// <summary>
        /// Container built in CreateIncentiveBox. Its only child is the ResultClearIncentive
        /// instance, which the reward timeout reads through GetChild(0). It is destroyed once OK is
        /// accepted.
        /// </summary>
        protected GameObject m_clearIncentiveBox;

        /// <summary>
        /// Set in ShowGetItems and read again by its delayed callback and by ShowGetItemsComplete,
        /// so they describe what was actually created.
        /// </summary>
        bool getFirstClearFlg = false;
        bool getIncentiveFlg = false;

        [SerializeField]
        FollowConfirm m_followConfirmPrefab;
        /// <summary>
        /// Kept so that OnOkButton creates at most one follow prompt.
        /// </summary>
        FollowConfirm m_followConfirm;

        [SerializeField]
        CharaThumbCommon m_charaThumbPrefab;
        CharaThumbCommon m_charaThumb;

        /// <summary>
        /// Set by Init, and every later step reads its values from here, so Init must run before
        /// Show.
        /// </summary>
        public JSONObject ResultJson
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the pages side by side; SetPage slides it along local X in steps of 700.
        /// </summary>
        [SerializeField]
        GameObject m_innerFrame;

        /// <summary>
        /// One indicator per page; its Count is the number of pages.
        /// </summary>
        [SerializeField]
        List<SpriteRenderer> m_pages;

        [SerializeField]
        SpriteRenderer m_ArrowLeft;

        [SerializeField]
        SpriteRenderer m_ArrowRight;

        [SerializeField]
        Sprite m_spritePageOff;

        [SerializeField]
        Sprite m_spritePageOn;

        [SerializeField]
        GameObject m_ClearBestTimeIcon;

        /// <summary>
        /// 1-based page index, changed only when a page slide finishes.
        /// </summary>
        int CurrentPage = 1;

        float m_buttonDownPosX;

        /// <summary>
        /// Last alpha pushed to the colour sets; Update compares against it so colours are
        /// rewritten only when the alpha changes.
        /// </summary>
        float m_PreAlpha;

        /// <summary>
        /// HandleEvent while a page slide runs; tap releases are ignored until this returns to
        /// Idle.
        /// </summary>
        State CurrentState;

        readonly float SWIPE_BOUNDARY = 30f;

        private static int AnimatorIdleState =
            Animator.StringToHash("Base Layer.Idle");
        private static int AnimatorTitleAnimationState =
            Animator.StringToHash("Base Layer.TitleAnimation");
        private static int AnimatorLoginState =
            Animator.StringToHash("Base Layer.Login");
        private static int AnimatorNoLoginState =
            Animator.StringToHash("Base Layer.NoLogin");

        void Awake()
        {
            _Awake();
        }

        /// <summary>
        /// Copies m_Alpha into the alpha channel of every collected text, border sprite and sprite
        /// renderer while keeping their RGB, so one value fades the window's contents. It does
        /// nothing when the alpha equals the last applied value.
        /// </summary>
        void Update()
        {
            if (m_PreAlpha == m_Alpha) return;

            foreach (TextMesh tm in m_TextMeshSet)
            {
                tm.color = new Color(tm.color.r, tm.color.g, tm.color.b, m_Alpha);
            }

            foreach (exSpriteBorder esp in m_ExSpriteBorderSet)
            {
                esp.color = new Color(esp.color.r, esp.color.g, esp.color.b, m_Alpha);
            }

            foreach (SpriteRenderer sr in m_SpriteRendererSet)
            {
                sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, m_Alpha);
            }

            m_PreAlpha = m_Alpha;
        }

        public override void Init( JSONObject resultJson )
        {
            ResultJson = resultJson;
            // The window stays inactive until ShowInnerFrame reveals it after its delay.
            gameObject.SetActive( false );

            InitColorSet();

            var detail = ResultJson.GetField( "detail" );
            if( detail != null )
            {
                m_textBaseExp.text = System.Convert.ToString( detail.GetField( "baseExp" ).n );
                m_textDestroyNum.text = System.Convert.ToString( detail.GetField( "destroyCount" ).n );


                m_destroyedDetail.text = System.Convert.ToString(detail.GetField( "destroyCount" ).n) + "体　×" + System.Convert.ToString(detail.GetField( "baseExp" ).n) + "pt";
                m_destroyedDetail.gameObject.SetActive(false);

                // A clearTime of 83 gives "83秒".
                m_clearTimeDetail.text = System.Convert.ToString(detail.GetField( "clearTime" ).n) +"秒";
                m_clearTimeDetail.gameObject.SetActive(false);

                m_isBestClearTime = detail.HasField("isBestClearTime") ? detail.GetField("isBestClearTime").b : false;
            }
            // A fresh iterator on each Init, so a second Init restarts the sequence; nothing runs
            // until Show calls MoveNext.
            m_ShowResultEnumerator = ShowResultEnu();

            m_maxExpText.SetActive(false);
            
            m_ClearBestTimeIcon.SetActive(false);
        }

        public override void Show()
        {
            Refresh();

            WholeEffectObject winEffect = battleController.wholeEffectManager.Get(WholeEffectManager.Type.Win);
            //リザルト画面は文字用Camera上に表示してるので、ステージ用のCameraをズラす
            if( winEffect != null )
            {
                var winCamera = winEffect.transform.FindChild("Camera").gameObject;
                // Over 0.5 s the camera moves linearly from local Y 1.5, Z -5 to Y -0.35 (1.5 -
                // 1.85) and Z -7 (-5 - 2). On completion its depth drops to 0, and the first
                // MoveNext runs ShowInnerFrame.
                iTween.ValueTo(winCamera, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", 0.5f,
                    "easetype", iTween.EaseType.linear,
                    "onupdate", (Action<float>)((val) =>
                    {
                        winCamera.transform.SetLocalPositionY(1.5f - 1.85f * val);
                        winCamera.transform.SetLocalPositionZ(-5f - 2f * val);
                    }),
                    "oncomplete", (Action)(() =>
                    {
                        winCamera.camera.depth = 0f;

                        m_ShowResultEnumerator.MoveNext();
                    })
                ));
            }
            else
            {
                // Without a win effect the sequence starts at once.
                m_ShowResultEnumerator.MoveNext();
            }
        }

        /// <summary>
        /// Each yield waits for one MoveNext. A step's animation starts before a yield and its
        /// Complete method runs after it, so whichever comes first, the animation callback or a
        /// tap, ends that step on its final value. The order is clear time, defeated enemies,
        /// follow bonus, other bonus, total, rewards, then the OK button. Once the iterator has
        /// ended, further MoveNext calls do nothing.
        /// </summary>
        protected override IEnumerator ShowResultEnu()
        {
            ShowInnerFrame();
            yield return null;

            // From here on, taps in HandleMouseButton advance the sequence; the frame-opening step
            // above cannot be skipped this way.
            isPlayingResult = true;
            ClearTimeCountUpAnimation();
            yield return null;
            ClearTimeCountUpAnimationComplete();
            DestroyCountUpAnimation();
            yield return null;
            DestroyCountUpAnimationComplete();
            FollowCountUpAnimation();
            yield return null;
            FollowCountUpAnimationComplete();
            EtcCountUpAnimation();
            yield return null;
            EtcCountUpAnimationComplete();
            SumCountUpAnimation();
            yield return null;
            SumCountUpAnimationComplete();
            ShowGetItems();
            yield return null;
            ShowGetItemsComplete();

            ShowOkButton();
            yield break;
        }

        /// <summary>
        /// SetPage with the current page only refreshes the indicators and arrows and sets the
        /// state to Idle. Both timeouts start together, so the iterator advances 0.4 s after the
        /// window is activated and its open trigger fires.
        /// </summary>
        protected override void ShowInnerFrame()
        {
            SetPage(CurrentPage);

            float m_start = 0.1f;
            const float m_animation = 0.5f;

            Util.SetTimeout(m_start, () =>
            {
                transform.SetLocalPositionZ( 50000 ); // カメラ対策
                gameObject.SetActive( true );
                SetAlpha0(); // リザルト画面を一旦透明にして、対象内部オブジェクトのみα値を変えることで、ウインドウだけ表示させながら、文字の演出も制御可能に
                m_wakuAnimator.SetTrigger( "open" );
            });

            Util.SetTimeout(m_animation, () =>
            {
                m_ShowResultEnumerator.MoveNext();
            });
        }

        /// <summary>
        /// Shows the count-times-base line, then counts m_destroyedExp up to destroyExp; the
        /// callback starts the next iterator step.
        /// </summary>
        protected void DestroyCountUpAnimation()
        {
            App.StopSound();

            int destroyExp = ResultJson.GetField( "destroyExp" ).i;

            m_destroyedDetail.gameObject.SetActive(true);

            CountUpAnimation( m_destroyedExp, destroyExp, () =>
            {
                m_ShowResultEnumerator.MoveNext();
            } );
        }

        /// <summary>
        /// Stops any tween on the text object only when the value is nonzero, then writes the exact
        /// value, so a skipped count still shows the server figure.
        /// </summary>
        protected void DestroyCountUpAnimationComplete()
        {
            int destroyExp = ResultJson.GetField( "destroyExp" ).i;
            if( destroyExp != 0 )
            {
                iTween.Stop( m_destroyedExp.gameObject );
            }
            m_destroyedExp.text = destroyExp.ToString();
        }

        protected void ClearTimeCountUpAnimation()
        {
            App.StopSound();

            int clearTimeExp = ResultJson.GetField( "clearTimeExp" ).i;

            m_clearTimeDetail.gameObject.SetActive(true);

            // The best-time icon appears with the clear-time line only when the result flagged a
            // best time.
            if (m_isBestClearTime)
            {
                m_ClearBestTimeIcon.SetActive(true);
            }
            CountUpAnimation( m_clearTimeExp, clearTimeExp, () =>
            {
                m_ShowResultEnumerator.MoveNext();
            } );
        }
        
        /// <summary>
        /// Same stop-then-write finish as the destroy step, for the clear-time bonus.
        /// </summary>
        protected void ClearTimeCountUpAnimationComplete()
        {
            int clearTimeExp = ResultJson.GetField( "clearTimeExp" ).i;
            if( clearTimeExp != 0 )
            {
                iTween.Stop( m_clearTimeExp.gameObject );
            }
            m_clearTimeExp.text = clearTimeExp.ToString();
        }


        private void FollowCountUpAnimation()
        {
            App.StopSound();

            // The follow row counts up to mutualFollowExp.
            int FollowExp = ResultJson.GetField("mutualFollowExp").i;

            CountUpAnimation(m_followExp, FollowExp, () =>
            {
                m_ShowResultEnumerator.MoveNext();
            });
        }

        private void FollowCountUpAnimationComplete()
        {
            App.StopSound();

            int FollowExp = ResultJson.GetField("mutualFollowExp").i;
            if (FollowExp != 0)
            {
                iTween.Stop(m_followExp.gameObject);
            }
            m_followExp.text = FollowExp.ToString();
        }

        protected void EtcCountUpAnimation()
        {
            int etcExp = ResultJson.GetField( "etcExp" ).i;

            CountUpAnimation( m_etcExp, etcExp, () =>
            {
                m_ShowResultEnumerator.MoveNext();
            } );
        }

        /// <summary>
        /// Writes the exact etcExp, stopping any tween first when the value is nonzero.
        /// </summary>
        protected void EtcCountUpAnimationComplete()
        {
            int etcExp = ResultJson.GetField( "etcExp" ).i;
            if( etcExp != 0 )
            {
                iTween.Stop( m_etcExp.gameObject );
            }
            m_etcExp.text = etcExp.ToString();
        }

        protected void SumCountUpAnimation()
        {
            App.StopSound();

            int exp = ResultJson.GetField( "exp" ).i;
            CountUpAnimation( m_sumExp, exp, () =>
            {
                m_ShowResultEnumerator.MoveNext();
            } );
        }

        protected void SumCountUpAnimationComplete()
        {
            // exp is the total shown in the sum row; the max-exp notice is decided only after this
            // final value is written.
            int exp = ResultJson.GetField( "exp" ).i;
            if( exp != 0 )
            {
                iTween.Stop( m_sumExp.gameObject );
            }
            m_sumExp.text = exp.ToString();
            CheckMaxExp();
        }

        /// <summary>
        /// A missing maxExpFlg counts as false and hides the notice.
        /// </summary>
        private void CheckMaxExp()
        {
            bool flag = false;
            if( ResultJson.HasField( "maxExpFlg" ) )
            {
                flag = ResultJson.GetField( "maxExpFlg" ).b;
            }


            m_maxExpText.SetActive( flag );

        }

        /// <summary>
        /// Decides which reward displays exist, creates them and lays them out. After a delay it
        /// counts up the incentive item number and advances the iterator.
        /// </summary>
        protected void ShowGetItems()
        {
            App.StopSound();

            getFirstClearFlg = false;
            getIncentiveFlg = false;

            var firstClear = ResultJson.GetField("firstClear");
            getFirstClearFlg = firstClear != null;

            // An incentive counts when the incentive object exists and has a non-null chara or
            // item, or a positive money, charaExp, golemPoint or specialExp. Zero or null amounts
            // alone create no box.
            getIncentiveFlg = ResultJson.HasField("incentive")
                && (ResultJson.GetField("incentive").GetField("chara").type != JSONObject.Type.NULL || ResultJson.GetField("incentive").GetField("item").type != JSONObject.Type.NULL || (ResultJson.GetField("incentive").HasField("money") && ResultJson.GetField("incentive").GetField("money").type != JSONObject.Type.NULL && (int)ResultJson.GetField("incentive").GetField("money").n > 0) || (ResultJson.GetField("incentive").HasField("charaExp") && ResultJson.GetField("incentive").GetField("charaExp").type != JSONObject.Type.NULL && (int)ResultJson.GetField("incentive").GetField("charaExp").n > 0) || (
					    ResultJson.GetField ("incentive").HasField ("golemPoint") && ResultJson.GetField ("incentive").GetField ("golemPoint").type != JSONObject.Type.NULL && (int)ResultJson.GetField ("incentive").GetField ("golemPoint").n > 0) || (
					    ResultJson.GetField ("incentive").HasField ("specialExp") && ResultJson.GetField ("incentive").GetField ("specialExp").type != JSONObject.Type.NULL && (int)ResultJson.GetField ("incentive").GetField ("specialExp").n > 0));


            // Only a positive golemPoint or specialExp selects the smaller incentive-box offset
            // below.
            bool IsIncentiveCharaExp = ResultJson.HasField("incentive")
                && (
                    (ResultJson.GetField("incentive").HasField("golemPoint") && ResultJson.GetField("incentive").GetField("golemPoint").type != JSONObject.Type.NULL && (int)ResultJson.GetField("incentive").GetField("golemPoint").n > 0)
                    || (ResultJson.GetField("incentive").HasField("specialExp") && ResultJson.GetField("incentive").GetField("specialExp").type != JSONObject.Type.NULL && (int)ResultJson.GetField("incentive").GetField("specialExp").n > 0));

            if( getIncentiveFlg )
            {
                m_clearIncentiveBox = CreateIncentiveBox(ResultJson);
            }

            if( getFirstClearFlg )
            {
                // With both rewards, the first-clear bonus moves to x -180 and the incentive box
                // to x 60 when golemPoint or specialExp is set, otherwise x 100. With a first
                // clear alone the bonus stays at x 0 and plays its own sound; the incentive box
                // plays its sound in CreateIncentiveBox.
                float m_x = 0;
                if( getIncentiveFlg )
                {
                    m_x = -180;
                    if (IsIncentiveCharaExp)
                    {
                        m_clearIncentiveBox.transform.SetLocalPositionX(60);
                    }
                    else
                    {
                        m_clearIncentiveBox.transform.SetLocalPositionX(100);
                    }
                    
                }
                else
                {
                    App.PlaySound("BATTLE_RESULT_FIRST_CLEAR");
                }

                CreateFirstClearBonus(m_x);
            }

            // The wait before advancing is 1.5 s when any reward was created, otherwise 0.5 s.
            float changeLayerTime = 0.5f;
            if( getFirstClearFlg || getIncentiveFlg )
            {
                changeLayerTime = 1.5f;
            }

            Util.SetTimeout( changeLayerTime, () =>
            {
                if( getIncentiveFlg )
                {
                    // Child 0 is the ResultClearIncentive made in CreateIncentiveBox. Its item
                    // number counts up without advancing the iterator, and the callback writes the
                    // final text.
                    var clearIncentive = this.m_clearIncentiveBox.transform.GetChild(0).gameObject.GetComponent<ResultClearIncentive>();
                    if (clearIncentive.m_itemNum > 0)
                    {                        
                        CountUpAnimation(clearIncentive.m_itemNumText, clearIncentive.m_itemNum, () =>
                        {
                            clearIncentive.m_itemNumText.text = clearIncentive.m_itemNum.ToString();
                        });
                    }
                }
                // This advance runs even when no reward was shown, so the sequence moves past this
                // step in every case.
                m_ShowResultEnumerator.MoveNext();
            } );
        }

        /// <summary>
        /// Speeds the reward animators up tenfold, so a tap fast-forwards them instead of cutting
        /// them off.
        /// </summary>
        protected void ShowGetItemsComplete()
        {
            if( getFirstClearFlg )
            {
                m_firstClearBonus.GetComponent<Animator>().speed = 10f; // スキップ
            }
            if( getIncentiveFlg )
            {
                var animators = m_clearIncentiveBox.GetComponentsInChildren<Animator>();
                if( animators != null )
                {
                    for( int i = 0; i < animators.Length; ++i )
                    {
                        animators[i].speed = 10f; // スキップ
                    }
                }
            }
        }

        /// <summary>
        /// Builds an empty container under m_firstClear at (0, -20, 0) and puts the prefab instance
        /// inside it at (0, -30, -1) on the BattleUI layer with the incentive JSON. It assigns
        /// m_clearIncentiveBox itself, and the caller stores the same object again.
        /// </summary>
        GameObject CreateIncentiveBox(JSONObject ResultJson)
        {
            App.StopSound();

            JSONObject incentive = ResultJson.GetField( "incentive" );

            m_clearIncentiveBox = new GameObject();
            m_clearIncentiveBox.name = "ClearIncentiveBox";
            m_clearIncentiveBox.transform.parent = m_firstClear.transform;
            m_clearIncentiveBox.transform.localPosition = new Vector3( 0, -20, 0 );

            var clearIncentive = ( ResultClearIncentive )Instantiate( m_clearIncentivePrefab );
            clearIncentive.transform.parent = m_clearIncentiveBox.transform;
            clearIncentive.transform.localPosition = new Vector3( 0, -30, -1 );
            clearIncentive.gameObject.layer = LayerMask.NameToLayer( "BattleUI" );
            clearIncentive.Init( incentive, -40 );
            App.PlaySound("BATTLE_RESULT_BONUS");

            return m_clearIncentiveBox;
        }

        /// <summary>
        /// Reads the integer type, id and num from firstClear and places the bonus under
        /// m_firstClear at (x, -10, 0); x comes from ShowGetItems.
        /// </summary>
        void CreateFirstClearBonus( float x )
        {
            JSONObject firstClear = ResultJson.GetField( "firstClear" );

            m_firstClearBonus = ( FirstClearBonus )Instantiate( m_firstClearBonusPrefab );
            m_firstClearBonus.Init( firstClear.GetField( "type" ).i, firstClear.GetField( "id" ).i, firstClear.GetField( "num" ).i );
            m_firstClearBonus.transform.parent = m_firstClear.transform;
            m_firstClearBonus.transform.localPosition = new Vector3( x, -10, 0 );
        }

        /// <summary>
        /// Final step: the OK button moves into view, and clearing isPlayingResult stops taps from
        /// advancing the sequence.
        /// </summary>
        protected virtual void ShowOkButton()
        {
            m_resultOkButton.transform.localPosition = new Vector3(0, -580, -1);
            isPlayingResult = false;
        }

        /// <summary>
        /// Blocks tap releases until UpdatePageIcon runs. Page n sits at local X (n - 1) × -700, so
        /// going from page 1 to 2 eases from 0 to -700 over 0.5 s. CurrentPage changes only when
        /// the slide completes; asking for the current page updates the icons at once.
        /// </summary>
        public void SetPage( int page )
        {
            CurrentState = State.HandleEvent;
            if( CurrentPage == page )
            {
                UpdatePageIcon( page );
                return;
            }

            float from = ( CurrentPage - 1 ) * -700;
            float to = ( page - 1 ) * -700;

            iTween.ValueTo( m_innerFrame, iTween.Hash(
                    "from", from,
                    "to", to,
                    "time", 0.5f,
                    "easetype", iTween.EaseType.easeInOutBack,
                    "onupdate", (Action<float>)( ( val ) => {
                m_innerFrame.transform.SetLocalPositionX( val );
            } ),
                "oncomplete", ( Action )( () => {
                UpdatePageIcon( page );
            } )
                    ) );
        }

        public void SetPreviousPage()
        {
            if( CurrentPage == 1 )
            {
                return;
            }

            SetPage( CurrentPage - 1 );
        }

        /// <summary>
        /// Pages run from 1 to m_pages.Count, and requests past either end do nothing.
        /// </summary>
        public void SetNextPage()
        {
            if( CurrentPage >= m_pages.Count )
            {
                return;
            }

            SetPage( CurrentPage + 1 );
        }

        /// <summary>
        /// Lights the indicator at index page - 1. The left arrow hides on page 1 and the right
        /// arrow on the last page; with 3 pages, both show on page 2. Setting Idle here re-enables
        /// tap releases.
        /// </summary>
        void UpdatePageIcon( int page )
        {
            for( int i = 0; i < m_pages.Count; i++ )
            {
                m_pages[i].sprite = ( i == page - 1 ) ? m_spritePageOn : m_spritePageOff;
            }
                
            m_ArrowLeft.gameObject.SetActive( page != 1 && !(m_pages.Count == 1) );
            m_ArrowRight.gameObject.SetActive( page < m_pages.Count );

            CurrentPage = page;
            CurrentState = State.Idle;
        }

        private enum State
        {
            Idle,
            HandleEvent
        }

        private enum TapType
        {
            None,
            OK,
            ARROW_RIGHT,
            ARROW_LEFT
        }

        TapType m_tapType;
        /// <summary>
        /// A press while the result plays advances the iterator and skips the current count. A
        /// press also records which result button it hit. The action happens on release, and only
        /// when no page slide is running. A press that hits none of these buttons leaves the
        /// recorded type unchanged.
        /// </summary>
        public override void HandleMouseButton()
        {
            if( Input.GetMouseButtonDown( 0 ) && isPlayingResult )
            {
                m_ShowResultEnumerator.MoveNext();
            }

            if( Input.GetMouseButtonDown( 0 ) )
            {
                m_buttonDownPosX = Input.mousePosition.x;

                switch( BattleUIButton.Raycast( Input.mousePosition ) )
                {
                    case BattleUIButton.Type.ResultOk:
                        m_tapType = TapType.OK;
                        ResetTrigger();
                        m_resultButtonAnimator.SetTrigger( "touchStart" );
                        break;
                    case BattleUIButton.Type.ResultArrowLeft:
                        m_tapType = TapType.ARROW_LEFT;
                        break;
                    case BattleUIButton.Type.ResultArrowRight:
                        m_tapType = TapType.ARROW_RIGHT;
                        break;
                }
            }

            if( Input.GetMouseButtonUp( 0 ) && CurrentState == State.Idle )
            {
                switch( m_tapType )
                {
                    case TapType.OK:
                        OnOkButton();
                        break;
                    case TapType.ARROW_LEFT:
                        SetPreviousPage();
                        break;
                    case TapType.ARROW_RIGHT:
                        SetNextPage();
                        break;
                }
                // Cleared after each handled release, so the next action needs a fresh press on a
                // button.
                m_tapType = TapType.None;
            }
        }

        /// <summary>
        /// Latches on the first accepted OK tap; later taps only replay the touch animation.
        /// </summary>
        protected bool isHelpPopup = false;
        protected virtual void OnOkButton()
        {
            ResetTrigger();
            m_resultButtonAnimator.SetTrigger( "touch" );

            if( isHelpPopup )
            {
                return;
            }
            isHelpPopup = true;
            App.PlaySound( "OK" );

            // One second after the tap, the incentive box is removed and the battle closes, either
            // directly or through the follow prompt.
            Util.SetTimeout( 1.0f, () =>
            {
                if( m_clearIncentiveBox != null )
                {
                    Destroy( m_clearIncentiveBox );
                }

                // 「向こうにフォローされていない」かつ「こちらはフォロー可能」なら「フォローしますか？」ポップアップを表示
                if( ResultJson.HasField( "helpUser" ) &&
                    ResultJson.GetField( "helpUserStatus" ).i == 0 &&
                    ResultJson.HasField( "helpUserAbleFollow" ) &&
                    ResultJson.GetField( "helpUserAbleFollow" ).b )
                {
                    // At most one prompt is created. It gets the helpUser JSON and a callback that
                    // closes the battle.
                    if( m_followConfirm == null )
                    {
                        m_followConfirm = ( FollowConfirm )Instantiate( m_followConfirmPrefab );
                        m_followConfirm.Init( ResultJson.GetField( "helpUser" ), () =>
                                              {
                            battleController.Close( "", false );
                        } );
                        m_followConfirm.transform.localPosition = new Vector3( 0, 0, -100 );
                    }
                }
                else
                {
                    battleController.Close( "", false );
                }
            } );
        }
    }
} // Tallafen.Battle
