/*
 * Handles the end of a battle and the frame-by-frame loop of BattleController. Update branches on
 * the shared state field, and most non-battle states call PauseTurn so turn timing does not
 * advance. UpdateTime counts down the time limit and raises warnings, then asks the judge manager
 * for a result at time-up. Win and loss paths (EndWin, LoseBattle, GiveUp, Retire) send results to
 * the server before closing or showing a result screen, and Continue restores the battle for
 * another try. AroundUnit steers a unit around obstacles, and the pinch and wheel handlers drive
 * camera zoom.
 */
using UnityEngine;
using System.Collections;
using System;
using ex2D;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Battle;
using Tallafen.Common;
using Tallafen.Coop;

    /// <summary>
    /// バトルシーンを基盤にUniityを操作する戦闘機能.
    /// 
    /// どのクラスを扱うにせよこのクラスの機能と干渉せずに
    /// 実現できることが望ましいというのがコンセプト.
    /// </summary>
    public partial class BattleController : Singleton<BattleController>, ISceneEventReceiver
    {
        /// <summary>
        /// バトル演出後処理.
        /// </summary>
        /// <returns>コルーチン.</returns>
        private IEnumerator waitUiResultStory()
        {
            // Started from Update while the state is BattleWinEffectEnd. It waits a frame at a
            // time until the result upload reports completion.
            while (!sendDataCompleted){
                yield return null;
            }

            // Setting the state moves Update into the BattleWin or BattleLose branch, which
            // forwards input to the result screen shown below.
            state = m_isWin ? State.BattleWin : State.BattleLose;

            if (IsPvp)
            {
                uiResultPvp.Show();
            }
            else
            {
                uiResultStory.Show();
            }
        }

        /// <summary>
        /// バトル演出後処理.
        /// </summary>
        /// <returns>コルーチン.</returns>
        private IEnumerator waitUiResultEvent()
        {
            // Counterpart of waitUiResultStory for event battles, started from Update in the
            // BattleEventResultWait state. It also waits for the upload before showing the event
            // result.
            while (!sendDataCompleted){
                yield return null;
            }

            state = State.BattleEventResult;
            uiResultEvent.Show();
        }

        /// <summary>
        /// 戦闘終了(勝利) 処理.
        /// </summary>
        protected void EndWin()
        {
            // Story and None both close the scene straight away with an empty scene name. Pvp
            // instead parks in WaitPvpResult, where Update only calls PauseTurn until something
            // else moves the state on.
            switch (m_resultType)
            {
                case ResultType.None:
                    Close(String.Empty, false);
                    break;
                case ResultType.Story:
                    Close(String.Empty, false);
                   break;
                case ResultType.Pvp:
                    state = State.WaitPvpResult;
                    break;
            }

            // Runs after every branch, so assets are unloaded whether or not the scene closed.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// True once either outcome flag is set. LoseBattle uses it to stop a second loss, and the
        /// timer warnings use it to skip queued effects after the battle ends.
        /// </summary>
        public bool m_isBattleEnd { get { return m_isWin || m_isLose; } }

        /// <summary>
        /// バトル内の残り時間を更新する.
        /// </summary>
        public bool UpdateTime()
        {
            // Remaining seconds are the limit minus the floor of m_turn * 0.2. For example, with
            // timeLimit 180 and m_turn 600, limit is 180 - 120 = 60, which fires the one-minute
            // warning.
            var limit = m_battleData.timeLimit - Mathf.FloorToInt(m_turn * 0.2f);

            // This is an else-if chain, so at most one warning fires per call. If limit has
            // already dropped to 20 before the one-minute flag was set, this branch fires first
            // and the 20-second warning waits for the next call.
            if (limit <= 60 && !m_isFlgTimer1)
            {
                // checkCanStart lets the queued effect be skipped if the battle has ended by the
                // time the queue reaches it.
                WholeEffectManager.Parameter param = new WholeEffectManager.Parameter()
                {
                    type = WholeEffectManager.Type.CautionTimer1,
                    checkCanStart = () => { return !this.m_isBattleEnd; }
                };
                App.PlaySound("BATTLE_LIMIT_1MINUTE");
                this.wholeEffectManager.PlayQueue(param);
                m_isFlgTimer1 = true;
            }
            else if (limit <= 20 && !m_isFlgTimer2)
            {
                WholeEffectManager.Parameter param = new WholeEffectManager.Parameter()
                {
                    type = WholeEffectManager.Type.CautionTimer2,
                    checkCanStart = () => { return !this.m_isBattleEnd; }
                };

                App.PlaySound("BATTLE_LIMIT_20SECOND");
                this.wholeEffectManager.PlayQueue(param);
                m_isFlgTimer2 = true;
            }
            else if (0 <= limit && limit <= 10 && !m_isFligSETimer)
            {
                // The 10-second sound plays while limit is between 0 and 10. The flag blocks
                // repeats until the callback given to Util.SetTimeout with 1f clears it, and then
                // the sound can play again.
                App.PlaySound("BATTLE_LIMIT_10SECOND");
                m_isFligSETimer = true;
                Util.SetTimeout(() =>
                {
                    m_isFligSETimer = false;
                }, 1f);
            }
            else if (limit < 0)
            {
                // At time-up the display is pinned at 0 rather than showing a negative value.
                uiMain.TimeBox.OnUpdateRemainTime(0);
                // The judge manager decides the time-up outcome. In every case, m_isTimeup and
                // m_isWin stop a later call from starting a second win or loss, because this
                // branch runs again on every call once limit is negative.
                var result = judgeManager.Execute(JudgeAction.TimeUp);

                switch (result)
                {
                    case JudgeResult.Win:
                        if (m_isTimeup) break;
                        if (m_isWin) break;
                        m_isTimeup = true;

                        WinBattle();
                        break;

                    case JudgeResult.Draw:
                        if (m_isTimeup) break;
                        if (m_isWin) break;
                        m_isTimeup = true;
                        // A draw is recorded in m_isDraw but is otherwise handled as a loss.
                        m_isDraw = true;
                        StartCoroutine(LoseBattle());
                        break;

                    case JudgeResult.Lose:
                        if (m_isTimeup) break;
                        if (m_isWin) break;
                        m_isTimeup = true;
                        StartCoroutine(LoseBattle());
                        break;

                    case JudgeResult.TimeUp_Lose:
                        // The skill and combine buttons are hidden before the guards, so this
                        // happens on every time-up call that returns this result.
                        uiMain.HideSkillButton();
                        uiMain.HideCombineButton();
                        if (m_isTimeup) break;
                        if (m_isWin) break;
                        m_isTimeup = true;
                        // Event battles end through their own path. Other battles queue the TimeUp
                        // effect ahead of the loss sequence.
                        if ( IsEventBattle() )
                        {
                            EndEventBattle();
                        }
                        else
                        {
                            WholeEffectManager.Parameter param = new WholeEffectManager.Parameter()
                            {
                                type = WholeEffectManager.Type.TimeUp,
                                oncomplete = () => { }
                            };

                            this.wholeEffectManager.PlayQueue(param);
                            StartCoroutine(LoseBattle() );
                        }

                        break;
                }

                // Returns false once time is up, and true while the battle clock is still running.
                return false;
            }

            uiMain.TimeBox.OnUpdateRemainTime(limit);
            return true;
        }

        public void GiveUp()
        {
            // In a multiplayer battle the coop session is closed before retiring.
            if ( IsMulti )
            {
                CoopManager.I.Close();
            }
            m_isRetire = true;
            // Passing true makes LoseBattle send the result and finish even when a continue would
            // otherwise be offered.
            StartCoroutine(LoseBattle(true));
        }
        
        public void Retire(string nextSceneName = "")
        {
            // Retire skips the loss effect and only uploads the result before closing.
            // nextSceneName is passed on to Close.
            StartCoroutine(_RetireBattle(nextSceneName));
        }

        /// <summary>
        /// 戦闘終了 (敗北) 処理.
        /// </summary>
        public IEnumerator LoseBattle(bool isGiveup = false)
        {
            // PauseTurn runs before the guard, so even a repeated call holds turn timing for this
            // frame.
            PauseTurn();

            // m_isBattleEnd check plus setting m_isLose makes the rest of this coroutine run at
            // most once until Continue clears the flags.
            if (m_isBattleEnd) yield break;
            m_isLose = true;

            {
                var stats = battleStats.GetBattleSideStats(battleData.ownSide);
                stats.result = BattleSideStats.Result.Lose;
            }
            {
                var stats = battleStats.GetBattleSideStats(BattleSide.Enemy);
                stats.result = BattleSideStats.Result.Win;
            }

            // InBattleWithoutAI still runs updateInBattle, so turns and collisions keep going
            // while the loss effect plays.
            state = State.InBattleWithoutAI;

            // Any open skill confirmation or combine popup is closed so it cannot take input after
            // the loss.
            if (uiConfirmSkill.IsActive())
            {
                uiConfirmSkill.OnBackKey();
            }

            if (m_uiCombinePopup != null && m_uiCombinePopup.IsOpen())
            {
                m_uiCombinePopup.Hide();
            }

            uiMain.HideCombineButton();
            uiMain.HideSkillButton();

            // Set by the Lose effect's oncomplete. The waits below need both this and the server
            // reply, so either one may finish first.
            bool isCompletedLoseAnimation = false;
            
            WholeEffectManager.Parameter param = new WholeEffectManager.Parameter();
            param.type = WholeEffectManager.Type.Lose;
            param.completedState = State.BattleLose;
            param.onstart.action = () =>
            {
                App.StopBgm();
                App.PlayJingle("BATTLE_LOSE");
                BattleVoice.I.RandomPlay(BattleVoice.VoiceType.Nina, BattleVoice.ActionType.Lose);
            };
            param.oncomplete = () =>
            {
                isCompletedLoseAnimation = true;
            };

            this.wholeEffectManager.PlayQueue(param);

            // Enemy and opponent units still in the field play their victory motion, and own and
            // partner units play their lose motion.
            m_units.Where(u => u.battleSide.Contains(BattleSide.Enemy_And_Opponent)).Where(u => u.inField).ToList().ForEach(u => u.Victory());
            m_units.Where(u => u.battleSide.Contains(BattleSide.Own_And_Partner)).Where(u => u.inField).ToList().ForEach(u => u.Lose());

            Singleton<BattleCameraMain>.I.SaveCameraData();

            // Sends the final result when the player gave up or no continue is allowed. The reply
            // is stored in QuestData under "QuestResult", and in PvP it also initialises the PvP
            // result screen.
            if ( isGiveup || m_canContinue == false )
            {
                JSONObject resultJson = null;
                SendData((JSONObject result) =>
                {
                    m_UiController.NativeSceneManager.GameData.QuestData.SetField("QuestResult", result);
                    resultJson = result;

                    if ( IsPvp )
                    {
                        uiResultPvp.Init(result);
                    }
                });

                // yield return 0 waits one frame per check until both the reply and the lose
                // animation are done.
                while ( resultJson == null || isCompletedLoseAnimation == false ){ yield return 0; }

                if ( IsPvp )
                {
                    if (uiConfirmSkill.IsActive())
                    {
                        uiConfirmSkill.OnBackKey();
                    }
                    
                    // In PvP, BattleWinEffectEnd makes Update hide the battle UI and start
                    // waitUiResultStory. Because m_isWin is false there, that coroutine sets
                    // BattleLose.
                    state = State.BattleWinEffectEnd;
                }
                else
                {
                    Close(String.Empty, false);
                }
            }
            else if (m_TutorialController != null)
            {
                // A tutorial battle offers no continue. Pressing OK tears down the battle objects,
                // clears the battle data and restarts the tutorial.
                ShowUi(false);
                PopupDialog.I.OpenOk(Util.Translate("BATTLE_TUTORIAL_CONTINUE"),
                (PopupDialog.ButtonType bType) =>
                {
                    DestroyBattleObjects();
                    UiController.GetInstance().NativeSceneManager.GameData.BattleData.Clear();
                    UiController.GetInstance().NativeSceneManager.TutorialManager.StartTutorial();
                });
            }
            else
            {
                JSONObject m_response = null;
                // 演出終わるのと通信のどちらが先に終わっても問題ないように。
                SendFailed((JSONObject response) =>
                {
                    m_response = response;
                });

                while (m_response == null || isCompletedLoseAnimation == false) { yield return 0; }

                ShowUi(false);

                OpenContinuePopup();
            }
        }

        private IEnumerator _RetireBattle(string nextSceneName = "")
        {
            JSONObject resultJson = null;
            this.SendData((JSONObject result) =>
            {
                this.m_UiController.NativeSceneManager.GameData.QuestData.SetField("QuestResult", result);
                resultJson = result;
            });

            while ( resultJson == null ) { yield return 0; }

            Close(nextSceneName, false);
        }

        private void SendFailed(System.Action<JSONObject> callback = null)
        {
            // The failure report carries only the battle key. The callback is optional and gets
            // the reply data as it is.
            Hashtable param = new Hashtable();
            param.Add("key", m_battleData.key);

            HTTP.AjaxRequest(
                    "story/failed",
                    param,
                    (data) =>
                    {
                        if (callback != null)
                        {
                            callback(data);
                        }
                    }
            );
        }

        /// <summary>
        /// Continue restores a lost battle in place. It clears outcome flags and stats, refills the
        /// own side, partially clears enemy statuses, restarts the clock, and then replays the
        /// start effects before returning to InBattle.
        /// </summary>
        public void Continue()
        {
            m_isLose = false;
            m_isTimeup = false;

            m_isWin = false;
            m_isDraw = false;

            DestroyUiContinue();

            Resources.UnloadUnusedAssets();

            {
                var stats = battleStats.GetBattleSideStats(battleData.ownSide);
                stats.result = BattleSideStats.Result.None;
            }
            {
                var stats = battleStats.GetBattleSideStats(BattleSide.Enemy);
                stats.result = BattleSideStats.Result.None;
            }

            var ownCrystals = crystals.Where(c => c.battleSide == BattleSide.Own).ToList();

            var crystalDatas = m_battleData.crystalDatas;
            var ownCrystalData = crystalDatas.Where(cd => cd.side == (int)BattleSide.Own).First();

            // If the own side holds no crystal, the last dominated crystal is taken back for the
            // own side at its base HP. Otherwise each own crystal is refilled to max HP. Either
            // way the ring is set fully to the own side.
            if (ownCrystals.Count == 0)
            {
                var ownCrystalBaseData = m_battleData.crystalBaseDatas.Where(c => c.side == (int)BattleSide.Own).First();
                this.m_lastDominatedCrystal.m_maxHpBase = ownCrystalBaseData.hp;
                this.m_lastDominatedCrystal.m_maxHp = this.m_lastDominatedCrystal.m_maxHpBase;
                this.m_lastDominatedCrystal.hp = this.m_lastDominatedCrystal.m_maxHp;
                this.m_lastDominatedCrystal.ChangeSideFast(BattleSide.Own);

                this.m_lastDominatedCrystal.dominateRing.SetRingValue(BattleSide.Own, 1, 0);
            }
            else
            {
                foreach ( var c in ownCrystals )
                {
                    c.hp = c.m_maxHp;
                    c.dominateRing.SetRingValue(BattleSide.Own, 1, 0);
                }
            }
            // Cleared after use, so the next loss starts tracking from scratch.
            m_lastDominatedCrystal = null;

            m_battleData.itemDatas.Clear();

            Unit.currentFollowUnits = new List<Unit>();

            m_tappedUnit = null;
            m_tapType = TapType.None;

            // Own and partner units are reset first. Then every unit, enemies included, is put
            // back to idle and has its status icons cleared.
            var ownUnits = m_units.Where(u => u.battleSide.Contains(BattleSide.Own_And_Partner)).ToList();
            foreach (var u in ownUnits)
            {
                ResetUnit(u);
            }

            foreach (var u in m_units)
            {
                u.state = Unit.State.Idel;
                u.unitModel.ChangeState(UnitModel.State.Idle);
                u.CopyNext();
                u.UnitStatusIcon.ClearStatusIcon(u);
            }

            m_battleAIs.ForEach((BattleAI ai) =>
            {
                ai.Reset();
            });

            var ownOrPartnerUnits = m_units.Where(u => u.battleSide.Contains(BattleSide.Own_And_Partner)).ToList();
            foreach (var u in ownOrPartnerUnits)
            {
                u.ClearStatus();
                u.hp = u.maxHp;
                u.speed = u.baseSpeed;

                u.RecoverSkill();
                u.ResumeMotion();

                // Only units whose startNum is between 1 and RegularCount return to the field. For
                // example, with RegularCount 3, startNum 0 or 4 stays hidden.
                if (0 < u.startNum && u.startNum <= this.RegularCount)
                {
                    u.inField = true;
                    u.gameObject.SetActive(true);
                    u.line.gameObject.SetActive(true);
                    u.thumbnail.gameObject.SetActive(true);
                }
                else
                {
                    u.inField = false;
                    u.gameObject.SetActive(false);
                }
            }

            var enemyUnits = m_units.Where(u => u.battleSide == BattleSide.Enemy).ToList();
            foreach (var u in enemyUnits)
            {
                // Enemies keep Poison and Stop statuses while every other status list is cleared.
                // Their HP is left as it was and only their speed is reset.
                var statusMap = u.GetStatusMap();
                foreach (var k in statusMap.Keys)
                {
                    if (k == UnitStatus.StatusType.Poison)
                    {
                    }
                    else if (k != UnitStatus.StatusType.Stop)
                    {
                        statusMap[k].Clear();
                    }
                }

                u.speed = u.baseSpeed;
            }

            InitUnitPos(ownCrystalData.id, true);

            uiMain.CharaThumbList.ChangeAtContinue();
            uiMain.CharaThumbList.UpdateCharaThumbList();
            uiMain.BattleUICombineGauge.GaugeMaxWithoutAnim();

            App.PlayBgm(this.battleData.bgmId);

            // The deadline is rebuilt so that UpdateTime's limit equals timeLimitBase again. For
            // example, m_turn 1000 and base 180 give timeLimit 380, and 380 - 200 = 180.
            m_battleData.timeLimit = Mathf.FloorToInt(m_turn * 0.2f) + m_battleData.timeLimitBase;

            m_cameraMain.ContinueCameraReset();

            // The StartCamera effect runs first. Its completion restores the UI and timer display,
            // then queues the Start effect, and only that effect's completion returns the state to
            // InBattle.
            wholeEffectManager.PlayQueue(WholeEffectManager.Type.StartCamera, null, () =>
            {
                Singleton<BattleCameraMain>.I.Zoom(Vector3.zero, 1f);
                ShowUi();
                UpdateTime();

                this.DestroyJudgeManager();

                m_isWin = false;
                m_isLose = false;
                m_isDraw = false;


                this.state = State.InWholeEffect;
                wholeEffectManager.PlayQueue(WholeEffectManager.Type.Start, null, () =>
                {
                    state = State.InBattle;
                });
            });

            // Effective circles left from the lost attempt are deactivated and destroyed, and the
            // list is emptied.
            foreach (EffectiveCircle ef in effectiveCircles)
            {
                ef.gameObject.SetActive(false);
                Destroy(ef.gameObject);
            }
            effectiveCircles.Clear();
        }

        /// <summary>
        /// 目的の場所に行くのに、周辺のユニットが邪魔する場合に、
        /// 目的地に行くために一番近道の方角を返す。
        /// </summary>
        public Vector2 AroundUnit(Unit unit, Vector2 nextDirection, BattleObject otherObject, List<Unit> objs)
        {
            // v points from the unit to the blocking object. The sign of the 2D cross product of v
            // and the intended direction picks which way to turn, and that side stays fixed for
            // all iterations.
            var v = otherObject.pos - unit.pos;

            var count = 0;

            var vectorZ = v.x * nextDirection.y - nextDirection.x * v.y;

            var hash = new HashSet<BattleObject>();
            while (true)
            {
                var theta = 0f;
                var speed = 1f;
                
                var dist = v.magnitude;
                speed = 1f;
                if (dist > otherObject.collisionSize)
                {
                    // Both distance cases rotate v by 2π/3, about 120 degrees. A negative cross
                    // product flips the rotation to the other side.
                    theta = Mathf.PI * 2 / 3; // 2π / 3
                }
                else
                {
                    theta = Mathf.PI * 2 / 3; // 2π / 3
                }
				
                if (vectorZ < 0) theta = -theta;

                // This is a standard 2D rotation of v by theta.
                var nextVector = new Vector2(
                    v.x * Mathf.Cos(theta) - v.y * Mathf.Sin(theta),
                    v.x * Mathf.Sin(theta) + v.y * Mathf.Cos(theta)
                );

                nextDirection = nextVector / nextVector.magnitude;

                // speed is always 1 here, so the probe position is one step of unit.speed along
                // the candidate direction.
                var nextPos = unit.pos + nextDirection * unit.speed * speed;

                bool isCollision = false;
                foreach (var obj in objs)
                {
                    // An object counts as blocking only if the probe position would hit it and the
                    // unit is not already overlapping it. The unit itself and objects out of the
                    // field are ignored.
                    if (obj != unit && obj.inField && obj.IsCollision(nextPos, unit.collisionSize) && !obj.IsCollision(unit.pos, unit.collisionSize))
                    {
                        // Meeting the same obstacle twice means the unit is circling, so it gets
                        // Vector2.zero and does not move.
                        if (hash.Contains(obj))
                        {
                            return Vector2.zero;
                        }
                        hash.Add(obj);

                        // The new obstacle becomes the one to steer around on the next pass.
                        v = obj.pos - unit.pos;
                        otherObject = obj;

                        isCollision = true;
                        break;
                    }
                }

                if (!isCollision) break;

                // count rises once per blocking hit, so the 22nd consecutive hit gives up with
                // Vector2.zero.
                if (count > 20)
                {
                    return Vector2.zero;
                }
                count++;
            }

            // Returns a unit vector, or zero when no way around was found.
            return nextDirection / nextDirection.magnitude;
        }
        #region マウス動作関連.

        /// <summary>
        /// クリックされたときのマウスの位置.
        /// </summary>
        public Vector3 startMousePosition
        {
            get
            {
                return m_startMousePosition;
            }
            set
            {
                m_startMousePosition = value;
            }
        }

        /// <summary>
        /// デルタタイムより前のマウスの位置.
        /// </summary>
        public Vector3 beforeMousePosition
        {
            get
            {
                return m_beforeMousePosition;
            }
            set
            {
                m_beforeMousePosition = value;
            }
        }

        /// <summary>
        /// 長押し判定ステータス.
        /// </summary>
        public LongTapStatus longTap
        {
            get { return m_longTap; }
            set { m_longTap = value; }
        }

        #endregion マウス動作関連.

        /// <summary>
        /// 戦闘が一時停止になっている間の時間.
        /// </summary>
        public void PauseTurn()
        {
            // Both turn timestamps move forward by this frame's delta, so their gap is unchanged
            // and a paused frame does not bring the next turn closer.
            var deltaTime = Time.deltaTime;
            executedTurnTime += deltaTime;
            nextTurnTime += deltaTime;
        }

        /// <summary>
        /// アプリサイクル - 更新。
        /// </summary>
        private void Update()
        {	
            // Outside PvP, a frame in which the UI controller dispatched an event skips all battle
            // processing.
            if (m_UiController.DispatchEvent() && !IsPvp) return;
            if (state == State.None)
            {
            }
            else if (IsPvp && state == State.InBattle && pauseStatus != null)
            {
                // In PvP, a pauseStatus of false during battle shows an error and closes the
                // battle when OK is pressed. Setting it to null makes this happen only once.
                if (!(bool)pauseStatus)
                {
                    PopupDialog.I.OpenOk(Util.Translate( "BATTLE_ERROR_PVP" ), ( PopupDialog.ButtonType type ) =>
                    {
                        Close( string.Empty, false );
                    });

                    pauseStatus = null;
                }
            }
            else if (state == State.Ready)
            {
                uiReady.HandleMouseButton();
            }
            else if (state == State.InBattle || state == State.InBattleWithoutAI || state == State.InBattleWithoutAppear)
            {
                updateInBattle();
            }
            else if (state == State.ConfirmSkill)
            {
                PauseTurn();
                uiConfirmSkill.HandleMouseButton();
            }
            else if (state == State.Menu ||
                     state == State.CombinePopup)
            {
                // In multiplayer the menu and combine popup do not stop the battle, so turns,
                // collisions and battle input keep running. In single player only combine input is
                // handled and time is paused.
                if (IsMulti)
                {
                    ExecuteTurn();

                    UpdateCollisionUnit();

                    HandleMouseButtonInBattle();
                }
                else
                {
                    if (m_combineManager != null)
                    {
                        m_combineManager.HandleMouseButton();
                    }
                    PauseTurn();
                }
            }
            else if (state == State.SkillEffect ||
                     state == State.InWholeEffect)
            {
                PauseTurn();
                wholeEffectManager.HandleMouseButton();
            }
            else if (state == State.BattleWinEffectEnd)
            {
                // The battle UI is hidden once, on the first frame this state is seen, before the
                // result coroutine is started.
                if (this.uiMain.gameObject.activeSelf)
                {
                    this.DisappearAllUnitUi();
                    this.uiMain.gameObject.SetActive(false);
                }

                StartCoroutine(waitUiResultStory());
            }
            else if (state == State.BattleWin)
            {
                PauseTurn();
                if (IsPvp)
                {
                    uiResultPvp.HandleMouseButton();
                }
                else
                {
                    uiResultStory.HandleMouseButton();
                }

            }
            else if (state == State.BattleLose)
            {
                PauseTurn();

                if (IsPvp)
                {
                    uiResultPvp.HandleMouseButton();
                }
            }
            else if (state == State.BattleEventResultWait)
            {
                if (this.uiMain.gameObject.activeSelf)
                {
                    this.DisappearAllUnitUi();
                    this.uiMain.gameObject.SetActive(false);
                }

                StartCoroutine(waitUiResultEvent());
            }
            else if (state == State.BattleEventResult)
            {
                PauseTurn();
                uiResultEvent.HandleMouseButton();
            }
            else if (state == State.InEpisode)
            {
                PauseTurn();
            }
            else if ( state == State.WaitPvpResult )
            {
                PauseTurn();
            }
            else if (state == State.TutorialReady || state == State.InTutorial)
            {
                // Tutorial states run only collision resolution. Each pair of in-field units is
                // checked once, because j starts at i + 1.
                for (var i = 0; i < m_units.Count; i++)
                {
                    if (!m_units[i].inField) continue;

                    for (var j = i + 1; j < m_units.Count; j++)
                    {
                        if (!m_units[j].inField) continue;

                        var c = m_units[i];
                        var o = m_units[j];

                        CalcCollistionWith(c, o);
                    }
                }
            }
            else if (state == State.InTutorialPause)
            {
                PauseTurn();
            }
            else if (state == State.InTips)
            {
                PauseTurn();
                this.battleStats.HandleTips();
            }
            else
            {
                PauseTurn();
            }
        }

        private void updateInBattle()
        {
            ExecuteTurn();

            UpdateCollisionUnit();

            // The skill confirmation gets input only while it is open and the own side is not
            // paused in a skill. Otherwise normal battle input and effect input are handled.
            if (!CheckPauseInSkill(BattleSide.Own) && uiConfirmSkill.IsActive())
            {
                uiConfirmSkill.HandleMouseButton();
            }
            else
            {
                HandleMouseButtonInBattle();
                wholeEffectManager.HandleMouseButton();
            }
        }

        #region Tap関連.

        /// <summary>
        /// 現在の操作種別.
        /// </summary>
        public TapType tapType
        {
            get { return m_tapType; }
            set { m_tapType = value; }
        }

        /// <summary>
        /// 画面をタップ開始した箇所のレイ.
        /// </summary>
        public Ray tapStartRay
        {
            get { return m_tapStartRay; }
            set { m_tapStartRay = value; }
        }

        /// <summary>
        /// タップされて操作可能になったユニット.
        /// </summary>
        public Unit tappedUnit
        {
            get { return m_tappedUnit; }
            set { m_tappedUnit = value; }
        }

        /// <summary>
        /// 現在タップされているサムネイル.
        /// </summary>
        public GameObject selectingThumb
        {
            get { return m_selectingThumb; }
            set { m_selectingThumb = value; }
        }


        private void ZoomByPinch(Vector3 pos, float distance)
        {
            m_cameraMain.Zoom(pos, distance);
        }

        /// <summary>
        /// マウスホイールからズーム操作が可能か判定.
        /// </summary>
        /// <returns>操作される場合はtrue. それ以外はfalse.</returns>
        public bool MouseWheel()
        {
            // The scroll is ignored unless the cursor ray hits the BattleCamera layer. The hit
            // point becomes the zoom centre.
            var deltaWheel = Input.GetAxis("Mouse ScrollWheel");
            if (deltaWheel != 0)
            {
                RaycastHit hit;
                Ray ray = m_cameraMain.ScreenPointToRay(Input.mousePosition);
                if (!Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, (int)GameLayer.BattleCamera))
                {
                    return false;
                }

                var maxSpeed = 1f;
                // Scroll is scaled down by 50, clamped to ±1 and offset by 1, so it becomes a zoom
                // factor near 1. For example, 0.1 gives 1.002 and -0.1 gives 0.998.
                deltaWheel /= 50;
                deltaWheel = Mathf.Clamp(deltaWheel, -maxSpeed, maxSpeed);
                deltaWheel += maxSpeed;
                ZoomByPinch(hit.point, deltaWheel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ピンチから操作が可能か判定.
        /// </summary>
        /// <returns>操作される場合はtrue. それ以外はfalse.</returns>
        public bool Pinch()
        {
            if (MouseWheel())
            {
                return true;
            }
            // A pinch needs exactly two touches, or the Fire2 button held, which GetTouchPositions
            // turns into a touch phase and two positions.
            if (Input.touchCount != 2 && !Input.GetButton("Fire2"))
            {
                return false;
            }

            var p1 = Vector2.zero;
            var p2 = Vector2.zero;

            var touchPhase = GetTouchPositions(out p1, out p2);

            var pos1 = (Vector2)m_cameraMain.ScreenToViewportPoint(p1);
            var pos2 = (Vector2)m_cameraMain.ScreenToViewportPoint(p2);

            // A stationary pinch reports no operation, so other input handling can continue.
            if (touchPhase == TouchPhase.Stationary) return false;

            switch (touchPhase)
            {
                case TouchPhase.Began:
                    {
                        // The starting distance is measured in viewport units so that later ratios
                        // do not depend on screen size. The pinch only becomes active when its
                        // midpoint hits the BattleCamera layer.
                        m_beforeDist = Vector3.Distance(pos1, pos2);

                        Ray ray = m_cameraMain.ScreenPointToRay(Vector3.Lerp(p1, p2, 0.5f));
                        RaycastHit hit;
                        if (!Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, (int)GameLayer.BattleCamera))
                        {
                            return false;
                        }

                        m_tapType = TapType.Pinch;
                    }
                    break;

                case TouchPhase.Moved:
                    {
                        var dist = Vector3.Distance(pos1, pos2);

                        var pinchCenter = Vector3.Lerp(p1, p2, 0.5f);
                        Ray ray = m_cameraMain.ScreenPointToRay(pinchCenter);
                        RaycastHit hit;
                        if (!Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, (int)GameLayer.BattleCamera))
                        {
                            return false;
                        }

                        var cameraPos = hit.point;
                        // Zoom gets the ratio of the current distance to the previous one, for
                        // example 0.36 / 0.3 = 1.2. Storing dist afterwards makes each frame's
                        // ratio relative to the frame before.
                        ZoomByPinch(cameraPos, dist / m_beforeDist);

                        m_beforeDist = dist;
                    }
                    break;

                case TouchPhase.Ended:
                    // Ending the pinch releases the tap type. Phases not listed, such as Canceled,
                    // still return true without changing it.
                    m_tapType = TapType.None;
                    break;
            }
            return true;
        }
        #endregion Tap関連.
    }
