/*
 * Runs the PvP battle result screen from the server's result JSON. Init stores that JSON, lays out
 * the screen for free or ranked battles and, for ranked results, builds the scrollable detail
 * rows. Show optionally tweens the win-effect camera and then steps the base-class enumerator that
 * ShowResultEnu returns. That enumerator is advanced by hand with MoveNext, from timers, animation
 * callbacks and taps, through four stages: frame opening, exp count-up, bonus boxes and the OK
 * button. After the OK tap, any special-bonus dialogs are shown in turn, followed by an optional
 * follow prompt, and then the battle is closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle
{
    /// <summary>
    /// Implements ISlideEventReceiver so the UI controller can forward drags to OnMove; the
    /// registration happens in SetResultDetails.
    /// </summary>
    public class BattleUIResultPvp : BattleUIResultBase, ISlideEventReceiver
    {
        /// <summary>
        /// The shown code only ever assigns Idle, which is also the enum's default value; a mouse
        /// release is acted on only while the state is Idle.
        /// </summary>
        private enum State
        {
            Idle,
            HandleEvent,
        }

        /// <summary>
        /// Stores what was under the pointer on mouse down so that the mouse up can act on it; it
        /// is reset to None after every release.
        /// </summary>
        private enum TapType
        {
            None,
            OK,
            DETAIL,
        }

        [SerializeField] Prefab m_prefab;
        [SerializeField] Sprite m_winIcon;
        [SerializeField] Sprite m_loseIcon;
        /// <summary>
        /// Own and enemy status blocks, both filled by ShowStatus through the same lambda.
        /// </summary>
        [SerializeField] Status m_EnemyStatus;
        [SerializeField] Status m_OwnStatus;

        [SerializeField] TextMesh m_textBaseExp;
        [SerializeField] TextMesh m_textWinningStreakNum;
        [SerializeField] TextMesh m_winningStreakExp;
        [SerializeField] TextMesh m_winningStreakDetail;
        [SerializeField] TextMesh m_honorExp;
        [SerializeField] TextMesh m_sumExp;
        [SerializeField] GameObject m_maxExpText;
        [SerializeField] GameObject m_IncentiveBonus;
        [SerializeField] ResultClearIncentive m_clearIncentivePrefab;
        private GameObject m_clearIncentiveBox;
        /// <summary>
        /// Rewritten for every incentive in ShowGetItems, so after the loop it holds the result for
        /// the last incentive only.
        /// </summary>
        private bool getIncentiveFlg;
        [SerializeField] FollowConfirm m_followConfirmPrefab;
        private FollowConfirm m_followConfirm;
        [SerializeField] CharaThumbCommon m_charaThumbPrefab;
        private CharaThumbCommon m_charaThumb;
        [SerializeField] GameObject m_innerFrame;
        [SerializeField] GameObject m_resultBestFrame;
        [SerializeField] TextMesh m_resultBestNum;
        [SerializeField] GameObject m_resultBestBonus;
        [SerializeField] GameObject m_resultTotalFrame;
        [SerializeField] TextMesh m_resultTotalNum;
        [SerializeField] GameObject m_resultTotalBonus;
        [SerializeField] GameObject m_detailButton;
        [SerializeField] ResultDetail m_detailItemPrefab;
        [SerializeField] GameObject m_detailFiled;
        [SerializeField] SlideFrame m_SlideFrame;
        [SerializeField] ScrollBar m_ScrollBar;
        [SerializeField] GameObject m_DetailFrameEX2D;

        [SerializeField] GameObject m_StatusBar;
        [SerializeField] exSpriteBorder m_ResultFrame;
        [SerializeField] GameObject m_ResultBorder;
        [SerializeField] GameObject m_SumExpObj;
        [SerializeField] GameObject m_IncentiveObj;

        [SerializeField] EventDispatcher m_ResultDetailCamera;
        /// <summary>
        /// Set first in Init and read by almost every other method, so Init must run before Show,
        /// the tap handlers or OnMove.
        /// </summary>
        public JSONObject ResultJson { get; private set; }
        /// <summary>
        /// Stays null unless the result is ranked and carries a non-null resultView; ShowInnerFrame
        /// checks this null to decide whether to turn on the detail camera and scrolling.
        /// </summary>
        private List<ResultDetail> resultDetails;
        /// <summary>
        /// Gates OnMove; it becomes true 0.5 s after the frame starts opening, and only when detail
        /// rows exist.
        /// </summary>
        private bool m_isScroll;
        /// <summary>
        /// Four rows fit in the view; a row is 50 units tall, the same value the detail frame maths
        /// in SetResultDetails hard-codes.
        /// </summary>
        private readonly int MAX_VIEW_ITEM_SIZE = 4;
        private readonly float ITEM_HEIGHT = 50;
        List<GameObject> m_clearIncentiveList = new List<GameObject>();
        float m_buttonDownPosX;
        /// <summary>
        /// Last alpha pushed to the renderers, so Update tints them again only when m_Alpha
        /// changes.
        /// </summary>
        float m_PreAlpha;
        State CurrentState;
        TapType m_tapType;

        int CurrentPage = 1;
        private readonly float SWIPE_BOUNDARY = 30;

        /// <summary>
        /// Makes the OK flow run once; later OK taps only replay the button animation.
        /// </summary>
        protected bool isHelpPopup;

        void Awake()
        {
            _Awake();
        }

        /// <summary>
        /// When the detail camera's dispatcher consumes an event, the alpha sync is skipped for
        /// that frame and catches up on a later one.
        /// </summary>
        void Update()
        {
            if (m_ResultDetailCamera.DispatchEvent())
            {
                return;
            }

            if (m_PreAlpha == m_Alpha)
            {
                return;
            }

            // Rebuilds each colour with its own RGB and the shared alpha, so the whole panel fades
            // as one.
            foreach (var textMesh in m_TextMeshSet)
            {
                textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, m_Alpha);
            }

            foreach (var exSprite in m_ExSpriteBorderSet)
            {
                exSprite.color = new Color(exSprite.color.r, exSprite.color.g, exSprite.color.b, m_Alpha);
            }

            foreach (var spriteRender in m_SpriteRendererSet)
            {
                spriteRender.color = new Color(spriteRender.color.r, spriteRender.color.g, spriteRender.color.b, m_Alpha);
            }

            m_PreAlpha = m_Alpha;
        }

        /// <summary>
        /// Order matters: ResultJson must be stored before anything reads it, and the object stays
        /// inactive until ShowInnerFrame switches it on 0.1 s later.
        /// </summary>
        public override void Init(JSONObject resultJson)
        {
            ResultJson = resultJson;

            gameObject.SetActive(false);

            battleController.ClosePvp(false);

            InitColorSet();

            // Slide frame and scroll bar start at offset 0 with the bar enabled; the free-battle
            // branch below disables the bar again.
            m_SlideFrame.Init(0);
            m_ScrollBar.Init(0);
            m_ScrollBar.SetEnable(true);
            m_winningStreakDetail.gameObject.SetActive(false);
            // Calling the iterator method runs none of its body; the first MoveNext, from Show,
            // starts ShowInnerFrame.
            m_ShowResultEnumerator = ShowResultEnu();

            // フリー対戦の場合
            if (battleController.IsPvpFree)
            {
                m_ScrollBar.SetEnable(false);
                // Free battles have no exp summary: the status bar drops to y -190, and the exp
                // and incentive blocks are hidden.
                m_StatusBar.transform.localPosition = new Vector3(m_StatusBar.transform.localPosition.x, -190, m_StatusBar.transform.localPosition.z);
                m_ResultBorder.SetActive(false);
                m_SumExpObj.SetActive(false);
                m_IncentiveObj.SetActive(false);
                // The result frame survives only when incentives are present; it then shrinks to
                // height 230 at y -270, while a missing or null field hides it.
                if (!ResultJson.HasField("incentives") || ResultJson.GetField("incentives").type == JSONObject.Type.NULL)
                {
                    m_ResultFrame.gameObject.SetActive(false);
                }
                else
                {
                    m_ResultFrame.height = 230;
                    m_ResultFrame.gameObject.transform.localPosition = new Vector3(m_ResultFrame.gameObject.transform.localPosition.x, -270, m_ResultFrame.gameObject.transform.localPosition.z);
                }
            }
            else
            {
                // Detail rows are built only for a non-null resultView; otherwise resultDetails
                // stays null and no scrolling is enabled.
                if (ResultJson.HasField("resultView") && ResultJson.GetField("resultView").type != JSONObject.Type.NULL)
                {
                    SetResultDetails();
                    foreach (var detail in resultDetails)
                    {
                        detail.gameObject.SetActive(true);
						detail.SetRightValue();
                    }
                }
                // With no incentives, the ranked layout hides the border and the incentive block
                // and grows the frame to height 360.
                if (!ResultJson.HasField("incentives") || ResultJson.GetField("incentives").type == JSONObject.Type.NULL)
                {
                    m_ResultBorder.SetActive(false);
                    m_ResultFrame.height = 360;
                    m_IncentiveObj.SetActive(false);
                } 
            }
            // Positions are reset after SetResultDetails may have changed the slide range and bar
            // size.
            m_SlideFrame.ResetPosition();
            m_ScrollBar.ResetPosition();
            // The max-exp label stays hidden until CheckMaxExp runs at the end of the count-up.
            m_maxExpText.SetActive(false);
            m_detailButton.SetActive(false);
        }

        /// <summary>
        /// Refresh comes from the base class; the camera tween must finish before the result
        /// sequence starts, because its oncomplete makes the first MoveNext.
        /// </summary>
        public override void Show()
        {
            Refresh();

            var winEffect = battleController.wholeEffectManager.Get(WholeEffectManager.Type.Win);
            if (winEffect != null)
            {
                var winCamera = winEffect.transform.FindChild("Camera").gameObject;

                // Over 0.5 s, val runs from 0 to 1, moving the camera's y from 1.5 to -0.35 and
                // its z from -5 to -7; at val 0.5, y is 0.575 and z is -6.
                iTween.ValueTo(
                    winCamera
                    , iTween.Hash(
                          "from", 0f
                        , "to", 1f
                        , "time", 0.5f
                        , "easetype", iTween.EaseType.linear
                        , "onupdate", (System.Action<float>)((val) =>
                        {
                            winCamera.transform.SetLocalPositionY(1.5f + -1.85f * val);
                            winCamera.transform.SetLocalPositionZ(-5.0f + -2f * val);
                        }
                    )
                        , "oncomplete", (System.Action)(() =>
                        {
                            winCamera.GetComponent<Camera>().depth = 0;
                            m_ShowResultEnumerator.MoveNext();
                        }
                    )));


            }
            else
            {
                // Without a win effect, for example after a loss, the sequence starts at once.
                m_ShowResultEnumerator.MoveNext();
            }
        }

        /// <summary>
        /// Lays the rows out top-down, 50 units apart, and adds an empty 50-unit slot, counted as a
        /// row, where a run of etcExp keys begins and where it ends. For the keys A, etcExp,
        /// etcExp, B: A sits at y 0, a gap follows (pvpStart=1), the two etcExp rows sit at -100
        /// and -150, another gap follows (pvpEnd=4), and B sits at -250, giving a count of 6.
        /// </summary>
        private void SetResultDetails()
        {
            resultDetails = new List<ResultDetail>();
            float pvpStart = 0;
            float pvpEnd = 0;
            float posY = 0;
            int detailItemCount = 0;

            string preTag = string.Empty;

            m_ScrollBar.SetHeight(175);
            m_ScrollBar.SetBaseObject(m_SlideFrame.OriginTrans);
            
            foreach (var detailItem in ResultJson.GetField("resultView").list)
            {
                // A run of etcExp keys is found only by comparing each key with the one before it;
                // if there are several runs, pvpStart and pvpEnd end up describing the last one.
                if (detailItem.GetField("key").str == "etcExp" && preTag != "etcExp")
                {
                    pvpStart = detailItemCount;
                    posY -= ITEM_HEIGHT;
                    detailItemCount++;
                }

                if (detailItem.GetField("key").str != "etcExp" && preTag == "etcExp")
                {
                    pvpEnd = detailItemCount;
                    posY -= ITEM_HEIGHT;
                    detailItemCount++;
                }

                preTag = detailItem.GetField("key").str;

                // Each row is created at x -2000 with its y taken from posY, then parented under
                // the detail field and initialised with its JSON entry.
                var detailObj = (ResultDetail)Instantiate(m_detailItemPrefab, new Vector2(-2000, posY), Quaternion.identity);
                detailObj.transform.parent = m_detailFiled.transform;
                detailObj.Init(detailItem, battleController.UiController);
                resultDetails.Add(detailObj);

                posY -= ITEM_HEIGHT;
                detailItemCount++;
            }

            // バトル結果に反映されるものを枠で囲う
            if(pvpStart != 0)
            {
                // When the run reaches the end of the list, the last slot closes the frame, and
                // one extra slot is counted as trailing space.
                if (pvpEnd == 0)
                {
                    pvpEnd = detailItemCount - 1;
                    detailItemCount++;
                }

                m_DetailFrameEX2D.SetActive(true);
                // For the example above, the frame's y is 1*-50+20 = -30 and its height is
                // (4-1+1)*50+20 = 220, covering both gaps and the etcExp rows.
                m_DetailFrameEX2D.transform.localPosition = new Vector3(0,  pvpStart * -50 + 20, 0);
                var frame = m_DetailFrameEX2D.GetComponent<exSpriteBorder>();
                frame.height = ((pvpEnd - pvpStart) + 1) *50 + 20;
                // The frame is drawn by the detail camera, the same camera whose dispatcher Update
                // polls.
                frame.renderCamera = m_ResultDetailCamera.camera;
            }
            else
            {
                m_DetailFrameEX2D.SetActive(false);
            }

            // Scrolling is enabled only when the count, gaps included, is more than four.
            m_SlideFrame.SetEnable(detailItemCount > MAX_VIEW_ITEM_SIZE);
            m_ScrollBar.SetEnable(detailItemCount > MAX_VIEW_ITEM_SIZE);

            var over = detailItemCount - MAX_VIEW_ITEM_SIZE;

            // When everything fits, the slide range is 0 and the bar size is left unchanged; for a
            // count of 6, over is 2, the range is 100 and the bar scale is 4/6, about 0.67.
            if(over < 0)
            {
                over = 0;
            }
            else
            {
                var barScale = (float)MAX_VIEW_ITEM_SIZE / (float)detailItemCount;
                m_ScrollBar.SetBarSize(barScale);
            }
            
            m_SlideFrame.SetSlideRange(ITEM_HEIGHT * over);
            // Drags are delivered from here on, but OnMove ignores them until m_isScroll is set.
            battleController.UiController.AddSlideEventReceiver(this);
        }

        /// <summary>
        /// Each yield waits for a MoveNext: from the 0.5 s timer in ShowInnerFrame, from the
        /// count-up completion and from the bonus-box delay. A tap while isPlayingResult is true
        /// also calls MoveNext, so a stage can begin before its timer or animation has finished.
        /// </summary>
        protected override IEnumerator ShowResultEnu()
        {
            ShowInnerFrame();

            yield return null;

            // Set after the first pause, so taps during the frame opening do not advance the
            // sequence; ShowOkButton clears it.
            isPlayingResult = true;

            // count up        
            CountUp(m_sumExp, "exp", onStart: () => { }, () =>
            {
                m_ShowResultEnumerator.MoveNext();
                CheckMaxExp();
            });

            yield return null;

            ShowGetItems(() =>
            {
                m_ShowResultEnumerator.MoveNext();
            });

            yield return null;

            ShowOkButton();
        }

        /// <summary>
        /// SetPage resets the tap state first. The 0.1 s timer activates and fills the panel, sets
        /// alpha to zero and opens the frame animation, and the 0.5 s timer resumes the sequence.
        /// </summary>
        protected override void ShowInnerFrame()
        {
            SetPage(CurrentPage);

            Util.SetTimeout(0.1f, () =>
            {
                transform.SetLocalPositionZ(50000);

                gameObject.SetActive(true);

                ShowStatus();

                SetAlpha0();

                m_wakuAnimator.SetTrigger("open");
            });

            Util.SetTimeout(0.5f, () =>
            {
                // resultDetails is non-null only when ranked rows were built, so free battles and
                // empty results never turn on the detail camera or scrolling.
                if (resultDetails != null)
                {
                    // 下の枠のカメラオンになるとタップ処理できないので、ここでやる。
                    m_ResultDetailCamera.gameObject.SetActive(true);
                    m_isScroll = true;
                }

                m_ShowResultEnumerator.MoveNext();
            });
        }

        void ShowStatus()
        {
            // Fills one side's block from three sources: a profile JSON (name, rank, leader
            // chara), a PvP stats JSON (battle, win and streak counts) and the battle side, which
            // chooses the power total and the result icon.
            Action<Status, JSONObject, JSONObject, BattleSide> showSingleStatus = (statusObj, my, statusJson, side) =>
            {
                var units = battleController.units.Where(u => u.battleSide == side).ToList();
                var power = 0;

                foreach (var unit in units)
                {
                    power += (int)unit.unitFolder.attack;
                    power += (int)unit.unitFolder.hp;
                }

                // The counts are read as integers from the stats JSON and shown as plain numbers.
                statusObj.m_battleNum.text = statusJson.GetField("totalBattleCount").i.ToString();
                statusObj.m_winNum.text = statusJson.GetField("totalWinCount").i.ToString();
                statusObj.m_winStreakNum.text = statusJson.GetField("consecutiveVictories").i.ToString();
                statusObj.m_maxWinStreakNum.text = statusJson.GetField("maxConsecutiveVictories").i.ToString();

                // A draw shows the lose icon on both sides. Otherwise the enemy icon follows
                // m_isLose, so the enemy shows the win icon when the own side lost.
                if (BattleSideHelper.IsSameSideWith(side, BattleSide.Own))
                {
                    statusObj.m_battlePower.SetText(battleController.MySumPower.ToString());
                    if (battleController.m_isDraw)
                    {
                        statusObj.m_winLoseIcon.sprite = m_loseIcon;
                    }
                    else
                    {
                        statusObj.m_winLoseIcon.sprite = battleController.m_isWin ? m_winIcon : m_loseIcon;
                    }
                }
                else
                {
                    statusObj.m_battlePower.SetText(battleController.EnemySumPower.ToString());
                    if (battleController.m_isDraw)
                    {
                        statusObj.m_winLoseIcon.sprite = m_loseIcon;
                    }
                    else
                    {
                        statusObj.m_winLoseIcon.sprite = battleController.m_isLose ? m_winIcon : m_loseIcon;
                    }
                }
                // A new thumbnail is made on every call and placed beside the power text at a
                // fixed offset and 0.9 scale. It is moved to this panel's layer so that the same
                // camera renders it.
                statusObj.m_charaThumb = (CharaThumbCommon)Instantiate(m_prefab.m_charaThumb);
                statusObj.m_charaThumb.transform.parent = statusObj.m_battlePower.transform.parent;
                statusObj.m_charaThumb.transform.SetLocalPosition(-227, -8.8f, -1);
                statusObj.m_charaThumb.transform.SetLocalScale(0.9f, 0.9f, 1);
                statusObj.m_name.GetComponent<AutoResizeTextMesh>().SetText(my.GetField("nm").str);
                statusObj.m_level.text = "Rank." + my.GetField("lv").i.ToString();
                statusObj.m_charaThumb.ShowChara(my.GetField("lC").GetField("chara"));
                var layer = LayerMask.LayerToName(gameObject.layer);
                Util.ChangeLayersRecursively(statusObj.m_charaThumb.transform, layer);
                statusObj.m_charaThumb.gameObject.layer = gameObject.layer;
            };

            // Both blocks are filled inside the model callback, so they appear only once the own
            // profile is available. The enemy profile comes from targetMy in the result JSON.
            MyModelManager.I.GetModel(MyModel =>
            {
                showSingleStatus(m_OwnStatus, MyModel, ResultJson.GetField("pvpUserStatus"), BattleSide.Own);
				showSingleStatus(m_EnemyStatus, ResultJson.GetField("targetMy"), ResultJson.GetField("targetPvpUserStatus"), BattleSide.Enemy);
            });
        }

        /// <summary>
        /// Stops sound, reads the field as an integer, runs onStart and animates the number; when
        /// the animation ends, the exact final value is written so that the text never stops on an
        /// intermediate number.
        /// </summary>
        protected void CountUp(TextMesh text, string fieldName, Action onStart = null, Action onComplete = null)
        {
            App.StopSound();

            var num = ResultJson.GetField(fieldName).i;

            onStart();

            CountUpAnimation(text, num, () =>
            {
                text.text = num.ToString();
                onComplete();
            });
        }
        
        /// <summary>
        /// Same flow as CountUp, but the target number is passed in rather than read from
        /// ResultJson.
        /// </summary>
        protected void CountUpDetail(TextMesh text, int num, Action onStart = null, Action onComplete = null)
        {
            App.StopSound();

            onStart();

            CountUpAnimation(text, num, () =>
            {
                text.text = num.ToString();
                onComplete();
            });
        }

        /// <summary>
        /// A missing maxExpFlg counts as false, so the label stays hidden.
        /// </summary>
        private void CheckMaxExp()
        {
            var maxExpFlg = false;

            if (ResultJson.HasField("maxExpFlg"))
            {
                maxExpFlg = ResultJson.GetField("maxExpFlg").b;
            }

            m_maxExpText.SetActive(maxExpFlg);
        }
        
        /// <summary>
        /// Keeps an incentive if it has a non-null chara or item, a money value above 0, or a
        /// charaExp value above 0. For example, chara and item both null, money 0 and no charaExp
        /// means it is dropped. All boxes are built before the bonus sound plays once.
        /// </summary>
        void ShowGetItems(Action onComplete = null)
        {
            App.StopSound();

            getIncentiveFlg = false;
            m_CountSeNum = 0;
            m_clearIncentiveList.Clear();

            // クリアボーナス
            List<JSONObject> clearIncentiveItems = new List<JSONObject>();
            if (ResultJson.HasField("incentives") && ResultJson.GetField("incentives").type != JSONObject.Type.NULL)
            {
                JSONObject incentives = ResultJson.GetField("incentives");

                foreach (var incentive in incentives.list)
                {
                    // The money and charaExp numbers are cast to int before the comparison, so a
                    // value such as 0.5 counts as 0 and does not qualify.
                    getIncentiveFlg = !(incentive.GetField("chara").type == JSONObject.Type.NULL && incentive.GetField("item").type == JSONObject.Type.NULL)
                         || (incentive.HasField("money")
                             && !(incentive.GetField("money").type == JSONObject.Type.NULL)
                             && (int)incentive.GetField("money").n > 0)
                         || (incentive.HasField("charaExp")
                             && !(incentive.GetField("charaExp").type == JSONObject.Type.NULL)
                             && (int)incentive.GetField("charaExp").n > 0);

                    if (getIncentiveFlg)
                    {
                        clearIncentiveItems.Add(incentive);
                    }
                }
            }

            if (0 < clearIncentiveItems.Count)
            {
                App.StopSound();
                var maxCount = clearIncentiveItems.Count;
                for (var i = 0; i < maxCount; i++)
                {
                    var incentiveBox = new GameObject();
                    incentiveBox = CreateIncentiveBox(clearIncentiveItems[i], i, maxCount);
                    // ClearIncentiveList追加
                    m_clearIncentiveList.Add(incentiveBox);
                }
                App.PlaySound("BATTLE_RESULT_BONUS");
            }

            // The next stage resumes after 1.5 s when boxes were shown, giving their delayed
            // count-ups time to run, or after 0.5 s otherwise.
            var delay = 0.5f;

            if (0 < clearIncentiveItems.Count)
            {
                delay = 1.5f;
            }

            Util.SetTimeout(delay, () =>
            {
                onComplete();
            });

        }
        
        /// <summary>
        /// The parameter here is a single incentive, not the whole result. Slot x positions: one
        /// box at 0; two boxes at -100 and 100; three at -150, 0 and 150; four or more all at 0.
        /// The box sits at y -40 under the incentive bonus object.
        /// </summary>
        GameObject CreateIncentiveBox(JSONObject ResultJson, int No, int MaxCount)
        {
            var Incentive = ResultJson;
            GameObject ClearIncentiveBox = null;

            var isChara = false;

            ClearIncentiveBox = new GameObject();
            ClearIncentiveBox.name = "ClearIncentiveBox";
            ClearIncentiveBox.transform.parent = m_IncentiveBonus.transform;

            var posX = 0f;

            if (MaxCount == 2)
            {
                if (No == 0){
                    posX = -100f;
                }
                else
                {
                    posX = 100f;
                }
            }
            else if (MaxCount == 3)
            {
                if (No == 0)
                {
                    posX = -150f;
                }
                else if (No == 2)
                {
                    posX = 150f;
                }
            }

            var yOffset = -40f;
            // Chara rewards are initialised with a y offset of -30 instead of -40, and they skip
            // the delayed count-up below.
            if (Incentive.HasField("chara") && Incentive.GetField("chara").type != JSONObject.Type.NULL)
            {
                yOffset = -30f;
                isChara = true;
            }

            ClearIncentiveBox.transform.localPosition = new Vector3(posX, -40, 0);
            var clearIncentive = Instantiate(m_clearIncentivePrefab) as ResultClearIncentive;
            clearIncentive.transform.parent = ClearIncentiveBox.transform;
            clearIncentive.transform.localPosition = new Vector3(0, -30, -1);
            // Forced onto the BattleUI layer, unlike the thumbnails in ShowStatus, which copy this
            // object's layer.
            clearIncentive.gameObject.layer = LayerMask.NameToLayer("BattleUI");
            clearIncentive.Init(Incentive, yOffset);

            if ( ! isChara)
            {
                Util.SetTimeout(1.5f, () =>
                {
                    // Child 0 is the prefab instance added above, since the box is created fresh
                    // with that one child.
                    var clearIncentiveLocal = ClearIncentiveBox.transform.GetChild(0).gameObject.GetComponent<ResultClearIncentive>();

                    // The count-up runs only for positive amounts and ends by writing the exact
                    // value.
                    if (clearIncentiveLocal.m_itemNum > 0)
                    {
                        CountUpAnimation(clearIncentiveLocal.m_itemNumText, clearIncentiveLocal.m_itemNum, () =>
                        {
                            clearIncentiveLocal.m_itemNumText.text = clearIncentiveLocal.m_itemNum.ToString();
                        });
                    }
                });
            }
            
            return ClearIncentiveBox;
        }
        
        /// <summary>
        /// Builds one box per entry of ei.Incentives under the best-result bonus object, all at the
        /// same slot x and at y -20, and returns the last one. isChara becomes true if any entry
        /// has a chara, which suppresses the delayed count-up, and that count-up touches only the
        /// last box.
        /// </summary>
        GameObject CreateIncentiveBestBox(EventIncentive ei, int No, int MaxCount)
        {
            GameObject ClearIncentiveBox = null;
            var isChara = false;

            foreach (var Incentive in ei.Incentives)
            {
                ClearIncentiveBox = new GameObject();
                ClearIncentiveBox.name = "ClearIncentiveBox";
                ClearIncentiveBox.transform.parent = m_resultBestBonus.transform;

                var posX = 0f;

                if (MaxCount == 2)
                {
                    if (No == 0)
                    {
                        posX = -100f;
                    }
                    else
                    {
                        posX = 100f;
                    }
                }
                else if (MaxCount == 3)
                {
                    if (No == 0)
                    {
                        posX = -150f;
                    }
                    else if (No == 2)
                    {
                        posX = 150f;
                    }
                }

                var yOffset = -40f;
                if (Incentive.HasField("chara") && Incentive.GetField("chara").type != JSONObject.Type.NULL)
                {
                    yOffset = -30f;
                    isChara = true;
                }

                ClearIncentiveBox.transform.localPosition = new Vector3(posX, -20, 0);
                var clearIncentive = Instantiate(m_clearIncentivePrefab) as ResultClearIncentive;
                clearIncentive.transform.parent = ClearIncentiveBox.transform;
                clearIncentive.transform.localPosition = new Vector3(0, -30, -1);
                clearIncentive.gameObject.layer = LayerMask.NameToLayer("BattleUI");
                clearIncentive.Init(Incentive, yOffset);
            }

            if ( ! isChara)
            {
                Util.SetTimeout(1.5f, () =>
                {
                    var clearIncentive = ClearIncentiveBox.transform.GetChild(0).gameObject.GetComponent<ResultClearIncentive>();

                    if (clearIncentive.m_itemNum > 0)
                    {
                        CountUpAnimation(clearIncentive.m_itemNumText, clearIncentive.m_itemNum, () =>
                        {
                            clearIncentive.m_itemNumText.text = clearIncentive.m_itemNum.ToString();
                        });
                    }
                });
            }

            return ClearIncentiveBox;

        }

        /// <summary>
        /// Identical to CreateIncentiveBestBox except that the boxes are parented under the
        /// total-result bonus object.
        /// </summary>
        GameObject CreateIncentiveTotalBox(EventIncentive ei, int No, int MaxCount)
        {
            GameObject ClearIncentiveBox = null;
            var isChara = false;

            foreach (var Incentive in ei.Incentives)
            {
                ClearIncentiveBox = new GameObject();
                ClearIncentiveBox.name = "ClearIncentiveBox";
                ClearIncentiveBox.transform.parent = m_resultTotalBonus.transform;

                var posX = 0f;

                if (MaxCount == 2)
                {
                    if (No == 0)
                    {
                        posX = -100f;
                    }
                    else
                    {
                        posX = 100f;
                    }
                }
                else if (MaxCount == 3)
                {
                    if (No == 0)
                    {
                        posX = -150f;
                    }
                    else if (No == 2)
                    {
                        posX = 150f;
                    }
                }

                var yOffset = -40f;
                if (Incentive.HasField("chara") && Incentive.GetField("chara").type != JSONObject.Type.NULL)
                {
                    yOffset = -30f;
                    isChara = true;
                }

                ClearIncentiveBox.transform.localPosition = new Vector3(posX, -20, 0);
                var clearIncentive = Instantiate(m_clearIncentivePrefab) as ResultClearIncentive;
                clearIncentive.transform.parent = ClearIncentiveBox.transform;
                clearIncentive.transform.localPosition = new Vector3(0, -30, -1);
                clearIncentive.gameObject.layer = LayerMask.NameToLayer("BattleUI");
                clearIncentive.Init(Incentive, yOffset);
            }

            if ( ! isChara)
            {
                Util.SetTimeout(1.5f, () =>
                {
                    var clearIncentive = ClearIncentiveBox.transform.GetChild(0).gameObject.GetComponent<ResultClearIncentive>();

                    if (clearIncentive.m_itemNum > 0)
                    {
                        CountUpAnimation(clearIncentive.m_itemNumText, clearIncentive.m_itemNum, () =>
                        {
                            clearIncentive.m_itemNumText.text = clearIncentive.m_itemNum.ToString();
                        });
                    }
                });
            }

            return ClearIncentiveBox;

        }

        /// <summary>
        /// Moves the OK button into view at y -580 and ends playback, so taps stop advancing the
        /// sequence and only act as button presses.
        /// </summary>
        protected virtual void ShowOkButton()
        {
            m_resultOkButton.transform.localPosition = new Vector3(0, -580, -1);
            isPlayingResult = false;
        }

        /// <summary>
        /// Sets the state back to Idle, which HandleMouseButton requires before it acts on a
        /// release.
        /// </summary>
        public void SetPage(int page)
        {
            CurrentState = State.Idle;
        }

        /// <summary>
        /// The press decides the action and the release fires it, without a second raycast:
        /// pressing OK and releasing elsewhere still runs OnOkButton. A press during playback also
        /// advances the result sequence.
        /// </summary>
        public override void HandleMouseButton()
        {
            if (Input.GetMouseButtonDown(0) && isPlayingResult)
            {
                m_ShowResultEnumerator.MoveNext();
            }

            if (Input.GetMouseButtonDown(0))
            {
                // Recorded on every press.
                m_buttonDownPosX = Input.mousePosition.x;

                // 何をタップしたか
                var touchObject = BattleUIButton.Raycast(Input.mousePosition);
                switch (touchObject)
                {
                    // OKボタン
                    case BattleUIButton.Type.ResultOk:
                        m_tapType = TapType.OK;
                        ResetTrigger();
                        m_resultButtonAnimator.SetTrigger("touchStart");
                        break;

                    // もっと詳しくボタン
                    case BattleUIButton.Type.ResultDetail:
                        m_tapType = TapType.DETAIL;
                        break;
                    default:
                        break;
                }
            }

            if (Input.GetMouseButtonUp(0) && CurrentState == State.Idle)
            {
                switch (m_tapType)
                {
                    // OKボタン
                    case TapType.OK:
                        OnOkButton();
                        break;
                    // もっと詳しくを押す
                    case TapType.DETAIL:
                        OnDetailButton();
                        break;
                }

                m_tapType = TapType.None;
            }
        }

        /// <summary>
        /// The button animation replays on every tap, but the popup and close flow starts only once
        /// because of isHelpPopup. After the special-bonus dialogs, a 1 s wait follows before the
        /// follow prompt or the close.
        /// </summary>
        protected virtual void OnOkButton()
        {
            ResetTrigger();
            m_resultButtonAnimator.SetTrigger("touch");

            if (isHelpPopup)
            {
                return;
            }

            isHelpPopup = true;
            App.PlaySound("OK");

            Action onComplete = () =>
            {
                Util.SetTimeout(1.0f, () =>
                {
                    if (m_clearIncentiveBox != null)
                    {
                        Destroy(m_clearIncentiveBox);
                    }

                    // The follow prompt appears only when helpUser is present, helpUserStatus is 0
                    // and helpUserAbleFollow is true; closing the prompt is what closes the
                    // battle.
                    if (
                        ResultJson.HasField("helpUser")
                        && ResultJson.GetField("helpUserStatus").i == 0
                        && ResultJson.HasField("helpUserAbleFollow")
                        && ResultJson.GetField("helpUserAbleFollow").b)
                    {
                        // The null check keeps a second prompt from being created.
                        if (m_followConfirm == null)
                        {
                            m_followConfirm = Instantiate(m_followConfirmPrefab) as FollowConfirm;
                            m_followConfirm.Init(ResultJson.GetField("helpUser"), () =>
                            {
                                battleController.Close();
                            });
                            m_followConfirm.transform.localPosition = new Vector3(0, 0, -100);
                        }
                    }
                    else
                    {
                        battleController.Close();
                    }
                });
            };

            ShowSpecialBonusPopup(onComplete);
        }

        /// <summary>
        /// A missing or empty pvpSpecialBonus list goes straight to endCallback; otherwise each
        /// message is shown in turn.
        /// </summary>
        private void ShowSpecialBonusPopup(Action endCallback)
        {
            if (ResultJson.HasField("pvpSpecialBonus") && ResultJson.GetField("pvpSpecialBonus").list.Count > 0)
            {
                ArrayList bonusList = ResultJson.GetField("pvpSpecialBonus").list;
                ShowSpecialBonusRecursively(bonusList, 0 , endCallback);
            }
            else
            {
                endCallback();
            }
        }

        /// <summary>
        /// The next dialog opens only from the previous dialog's OK callback, so only one is on
        /// screen at a time. The caller starts at index 0 with a non-empty list, and each step
        /// checks index+1 before recursing, so the index stays in range.
        /// </summary>
        private void ShowSpecialBonusRecursively( ArrayList bonusList, int index, Action endCallback)
        {
            var bonus = (JSONObject)bonusList[index];

            PopupDialog.I.OpenOk(bonus["message"].str, tmp => 
                {
                    if (bonusList.Count > index + 1)
                    {
                        ShowSpecialBonusRecursively(bonusList, index + 1,endCallback);
                    }
                    else
                    {
                        endCallback();
                    }
                });

        }

        void OnDetailButton()
        {
            battleController.UiController.WebViewManager.setPvP();
            // The etcExpFlg string from the result is appended as the detail query value of the
            // web view path.
            battleController.UiController.WebViewManager.Open("/pvp/result-detail?detail="+ ResultJson.GetField("etcExpFlg").str, null, true);
        }

        /// <summary>
        /// Only the vertical component of the drag is used: the slide frame moves, and the scroll
        /// bar is set from the frame origin's new y so the two stay in step.
        /// </summary>
        public void OnMove(Vector2 move)
        {
            if (m_isScroll)
            {
                m_SlideFrame.Move(move.y);
                m_ScrollBar.SetPosition(m_SlideFrame.OriginTrans.localPosition.y);
            }
        }

        /// <summary>
        /// Returns this component as the object behind the slide receiver.
        /// </summary>
        public UnityEngine.Object GetObject()
        {
            return this;
        }

        /// <summary>
        /// Groups the prefab references for the inspector; only the thumbnail prefab is held here.
        /// </summary>
        [System.Serializable]
        class Prefab
        {
            public CharaThumbCommon m_charaThumb;
        }

        /// <summary>
        /// UI references for one side's status block. The thumbnail is marked non-serialized
        /// because ShowStatus creates it at runtime.
        /// </summary>
        [System.Serializable]
        class Status
        {
            public AutoResizeTextMesh m_battlePower;
            public TextMesh m_name;
            public TextMesh m_level;
            public TextMesh m_battleNum;
            public TextMesh m_winNum;
            public TextMesh m_winStreakNum;
            public TextMesh m_maxWinStreakNum;
            public SpriteRenderer m_winLoseIcon;
            [System.NonSerialized] public CharaThumbCommon m_charaThumb;
        }
    }
}
