/*
 * Runs one story episode end to end as a per-frame state machine, then chains the optional ending,
 * trailer and story-gacha screens before handing control back to the caller. A Play variant
 * records the section, episode number, header and footer visibility, the loading-screen and input
 * flags, and the caller's callback, then arms setParameter. Update then leaves Preparing and loads
 * the episode data, fetching it and downloading its asset bundles when no EpisodeInfo is held, and
 * moves to Executing, where it drives EpisodePlayer.HandleEvent each frame. When the player
 * reports Finish, DoEnding, DoTrailer and DoStoryGacha run in that order, each continuing from the
 * previous one's completion callback, and DoCallback restores the BGM volume and the event
 * dispatcher and then calls the callback. The Finish state then destroys the object, except in the
 * chapter-zero flow, where the object is destroyed only once a trailer has played.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ex2D.Detail;
using Tallafen.Common;
using Tallafen.Quest;


namespace Tallafen.Episode
{
    /// <summary>
    /// シーン連続コントローラーを制御するクラス
    /// </summary>
    public class EpisodeController : Singleton<EpisodeController>
    {
        /// <summary>
        /// Starts at 99; nothing in this class reads or changes it apart from the LastChapterId
        /// property.
        /// </summary>
        private int m_LastChapterId = 99;

        public int LastChapterId
        {
            get
            {
                return m_LastChapterId;
            }
            set
            {
                m_LastChapterId = value;
            }
        }

        /// <summary>
        /// Update reacts only to Preparing, Executing, Error and Finish; Access acts as a wait
        /// while episode data loads, and Ending as a wait while the ending, trailer and gacha
        /// screens run.
        /// </summary>
        public enum State
        {
            Preparing,
            SetParameter,
            Access,
            Executing,
            Ending,
            Finish,
            Error,
        }

        private EpisodePlayer m_episodePlayer;

        private UiController m_UiController;

        [SerializeField]
        private int sectionId;

        [SerializeField]
        private int episodeNo;

        [SerializeField]
        private int endingId = EpisodeInfo.ENDING_NONE_ID;

        [SerializeField]
        private int trailerId = EpisodeInfo.TRAILER_NONE_ID;

        [SerializeField]
        private int storyGachaId = EpisodeInfo.STORY_GACHA_NONE_ID;

        [SerializeField]
        public bool storyGachaSkip;

        [SerializeField]
        private int numberOfStoryGachaCharacters;

        [SerializeField]
        private EpisodeInfo episodeInfo;

        private bool headerVisible;

        private bool footerVisible;

        /// <summary>
        /// The caller's completion action, invoked by DoCallback once the post-episode chain
        /// finishes or the Error state is reached; it may be null.
        /// </summary>
        private Action callback;

        /// <summary>
        /// Set by Play and checked by Update in Preparing, so the episode starts loading on a later
        /// frame rather than inside the Play call.
        /// </summary>
        private bool setParameter;

        private bool showNowLoading;

        private List<EndingMeta> endingMetaList = new List<EndingMeta>();

        private List<EndingCharaMeta> endingCharaMetaList = new List<EndingCharaMeta>();

        /// <summary>
        /// The BGM volume read when Play is called and put back by DoCallback, so volume changes
        /// made during the episode don't outlive it.
        /// </summary>
        private float m_originalBgmVolume;

        /// <summary>
        /// Maps a scene type id to its callback; PreparingEpisodeData hands this map to each new
        /// EpisodePlayer.
        /// </summary>
        private Dictionary<int, Action<EpisodeScenePlayer>> m_episodeSceneCallbacks = new Dictionary<int, Action<EpisodeScenePlayer>>();

        [SerializeField]
        private State m_state;

        /// <summary>
        /// When false, Play switches off the SlideEventCamera's EventDispatcher for the length of
        /// the episode.
        /// </summary>
        private bool enableEventDispatcher;
        /// <summary>
        /// Play sets this to true; the PlayNotResetEventDispatcher variants clear it afterwards, so
        /// DoCallback leaves a disabled dispatcher off.
        /// </summary>
        private bool resetEventDispatcher;

        public EpisodePlayer episodePlayer
        {
            get
            {
                return m_episodePlayer;
            }
            set
            {
                m_episodePlayer = value;
            }
        }

        /// <summary>
        /// EpisodeSceneのStartメソッドが呼ばれる際のコールバックを設定する
        /// </summary>
        public void SetEpisodeSceneCallback(int episodeSceneTypeId, Action<EpisodeScenePlayer> callBack)
        {
            // Dictionary.Add throws on a duplicate key, so any existing entry is removed first; a
            // second registration for the same id replaces the first.
            if (m_episodeSceneCallbacks.ContainsKey(episodeSceneTypeId))
            {
                RemoveEpisodeSceneCallback(episodeSceneTypeId);
            }
            m_episodeSceneCallbacks.Add(episodeSceneTypeId, callBack);
        }

        /// <summary>
        /// EpisodeSceneのStartメソッドが呼ばれる際のコールバックを削除する
        /// </summary>
        public void RemoveEpisodeSceneCallback(int episodeSceneTypeId)
        {
            m_episodeSceneCallbacks.Remove(episodeSceneTypeId);
        }

        /// <summary>
        /// EpisodeSceneのStartメソッドが呼ばれる際のコールバッ取得
        /// </summary>
        public System.Action<EpisodeScenePlayer> GetEpisodeSceneCallback(int episodeSceneTypeId)
        {
            // Returns null rather than throwing when no callback is registered for the id.
            if (m_episodeSceneCallbacks.ContainsKey(episodeSceneTypeId))
            {
                return m_episodeSceneCallbacks[episodeSceneTypeId];
            }
            return null;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Init()
        {
            m_UiController = UiController.GetInstance();
        }

        /// <summary>
        /// フェードアウトした後開始
        /// </summary>
        public void PlayWithFade(int sectionId, int episodeNo, bool headerVisible, bool footerVisible, bool showNowLoading, bool enableEventDispatcher, Action callback)
        {
            // Play runs only after the fade-out completes, so none of the episode is set up while
            // the screen is still visible.
            m_UiController.FadeOut(()=> 
            {
                Play(sectionId, episodeNo, headerVisible, footerVisible, showNowLoading, enableEventDispatcher, callback);
            });
        }

        /// <summary>
        /// セクションID,エピソード番号を指定し、イベントを順に再生する
        /// </summary>
        public void Play(int sectionId, int episodeNo, bool headerVisible, bool footerVisible, bool showNowLoading, bool enableEventDispatcher, Action callback)
        {
            // All settings are stored before InitParam resets the state to Preparing; the closing
            // setParameter = true is what lets Update begin loading.
            m_UiController = UiController.GetInstance();
            this.sectionId = sectionId;
            this.episodeNo = episodeNo;
            this.headerVisible = headerVisible;
            this.footerVisible = footerVisible;
            this.showNowLoading = showNowLoading;
            this.enableEventDispatcher = enableEventDispatcher;
            this.resetEventDispatcher = true;
            this.m_originalBgmVolume = App.GetCurrentBgmVolume();
            this.callback = callback;

            // The dispatcher is found by name under SlideEventView; DoCallback uses the same
            // lookup to switch it back on.
            if (!this.enableEventDispatcher)
            {
                Util.HandleEventDispatcher(false, new string[] {
                    m_UiController.SlideEventView.transform.FindChild("SlideEventCamera").GetComponent<EventDispatcher>().name,
                }
                );
            }

            InitParam();
            setParameter = true;
        }

        public void PlayWithEpisodeInfo(EpisodeInfo episodeInfo, bool headerVisible, bool footerVisible, bool showNowLoading, bool enableEventDispatcher, Action callback)
        {
            // Stored before Play so that SetEpisodeData uses this info directly instead of
            // fetching the episode by section id and number.
            this.episodeInfo = episodeInfo;
            Episode ep = episodeInfo.episode;
            Play(ep.sectionId, ep.episodeNo, headerVisible, footerVisible, showNowLoading, enableEventDispatcher, callback);
        }

        public void PlayNotResetEventDispatcher(int sectionId, int episodeNo, bool headerVisible, bool footerVisible, bool showNowLoading, bool enableEventDispatcher, Action callback)
        {
            Play(sectionId, episodeNo, headerVisible, footerVisible, showNowLoading, enableEventDispatcher, callback);
            // This must follow Play, because Play itself sets resetEventDispatcher to true.
            resetEventDispatcher = false;
        }

        public void PlayNotResetEventDispatcher(EpisodeInfo episodeInfo, bool headerVisible, bool footerVisible, bool showNowLoading, bool enableEventDispatcher, Action callback)
        {
            PlayWithEpisodeInfo(episodeInfo, headerVisible, footerVisible, showNowLoading, enableEventDispatcher, callback);
            resetEventDispatcher = false;
        }

        /// <summary>
        /// アセットバンドルを全て取得し終わった後の処理
        /// </summary>
        private void OnCompleteBundleDownload(bool result, string error)
        {
            //アセットバンドルの読み込み画面を非表示
            AssetBundleLoadingScreen.GetInstance().OnComplete(result, error, () =>
            {
                // Runs as the loading screen's completion action and repeats the tail of
                // SetEpisodeData's local branch: it hides the loading screen, starts the player
                // and switches to Executing.
                m_UiController = UiController.GetInstance();

                //hide the loading screen when the episode is ready
                if (this.showNowLoading)
                {
                    m_UiController.NativeSceneManager.HideLoadingScreenWithoutFade(null);
                }


                //イベントを実行
                m_episodePlayer.state = EpisodePlayer.State.Start;

                m_state = State.Executing;
            });
        }

        private void InitParam()
        {
            this.m_state = State.Preparing;
            this.m_UiController = UiController.GetInstance();
            this.m_UiController.SetHeaderVisible(this.headerVisible);
            this.m_UiController.SetFooterVisible(this.footerVisible);
        }

        private void Update()
        {
            switch (m_state)
            {
                case State.Preparing:
                    // Preparing is left only once Play has armed setParameter; the state moves to
                    // Access before SetEpisodeData runs, so an asynchronous fetch is not started
                    // again on the next frame.
                    if (setParameter)
                    {
                        m_state = State.Access;
                        SetEpisodeData();
                    }
                    break;
                case State.Access:
                    break;
                case State.Executing:
                    // The player is created by PreparingEpisodeData, so these null checks cover
                    // the frames before it exists.
                    if (m_episodePlayer != null)
                    {
                        m_episodePlayer.HandleEvent();
                    }

                    // DoFinish moves the state to Ending, so this branch fires once per episode.
                    if (m_episodePlayer != null && m_episodePlayer.state == EpisodePlayer.State.Finish)
                    {
                        DoFinish();
                    }
                    break;
                case State.Error:
                    // DoCallback sets Finish first, so the callback fires only once from this
                    // state.
                    DoCallback();
                    break;
                case State.Finish:

                    // Outside the chapter-zero flow, the controller is destroyed on the first
                    // frame after DoCallback has run.
                    if (ChapterZeroButton.isChapter0 == false)
                    {
                        Destroy(this.gameObject);
                    }
                    else
                    {
                        // Example: with a trailer, DoTrailer's completion has set isTrailerPlayed,
                        // so the chapter-zero flag is cleared and the object destroyed; without
                        // one, the state stays in Ending, which Update ignores, and the story
                        // talks are cleared instead.
                        m_state = State.Ending;
                        if (isTrailerPlayed)
                        {
                            ChapterZeroButton.isChapter0 = false;
                            Destroy(this.gameObject);
                        }
                        else
                        {
                            //トレイラーに移行する際に台詞が残らないようクリア
                            EpisodeSceneStoryPlayer episodeSceneStoryPlayer = m_episodePlayer.episodeScenePlayers[EpisodeScene.SCENE_TYPE_STORY] as EpisodeSceneStoryPlayer;
                            episodeSceneStoryPlayer.ClearTalks();
                        }
                        // Cleared on both branches so the next Finish pass starts with no trailer
                        // marked as played.
                        isTrailerPlayed = false;
                    }
                    break;
            }
        }

        private void DoCallback()
        {
            this.m_UiController = UiController.GetInstance();

            // The state becomes Finish before the caller's callback runs, so Update's Finish
            // handling follows on the next frame.
            m_state = State.Finish;
            App.SetBgmVolume(m_originalBgmVolume);

            // Sets the UI controller's default timeout to 15 seconds as the episode ends.
            m_UiController.SetDefaultTimeout(15f);

            // Re-enables only what Play disabled, and only when no PlayNotResetEventDispatcher
            // call asked to keep it off.
            if (!this.enableEventDispatcher && this.resetEventDispatcher)
            {
                Util.HandleEventDispatcher(true, new string[] {
                    m_UiController.SlideEventView.transform.FindChild("SlideEventCamera").GetComponent<EventDispatcher>().name,
                }
                );
            }

            if (callback != null)
            {
                callback();
            }
        }

        private void DoFinish()
        {
            // Ending stops Update from driving the player while the post-episode screens play.
            m_state = State.Ending;
            DoEnding();
        }

        private void DoEnding()
        {
            // Each stage runs only when its id differs from the EpisodeInfo "none" constant, and
            // otherwise passes straight to the next stage; each next stage starts from the
            // previous stage's completion callback.
            if (endingId != EpisodeInfo.ENDING_NONE_ID)
            {
                EndingPlayer.Play(endingId, endingMetaList, endingCharaMetaList, ()=> 
                {
                    DoTrailer();
                });
            }
            else
            {
                DoTrailer();
            }
        }

        private void DoTrailer()
        {

            if (trailerId != EpisodeInfo.TRAILER_NONE_ID)
            {
                 // In chapter zero, a fade-in is scheduled one second after the trailer starts and
                 // runs alongside it.
                 if(ChapterZeroButton.isChapter0)
                {
                    Util.SetTimeout(1f, () =>
                     {
                        m_UiController.FadeIn(() =>
                        {
                        });
                    });
                }

                TrailerPlayer.Play(trailerId, ()=> 
                {
                    // Recorded so that Update's Finish handling can tell the chapter-zero trailer
                    // has played.
                    if (ChapterZeroButton.isChapter0 == true)
                    {
                        isTrailerPlayed = true;
                    }
                    DoStoryGacha();
                });
            }
            else
            {
                DoStoryGacha();
            }
        }

        private void DoStoryGacha()
        {
            // storyGachaSkip is a public field and lets a caller suppress the gacha even when the
            // episode defines one.
            if (!storyGachaSkip && storyGachaId != EpisodeInfo.STORY_GACHA_NONE_ID)
            {
                StoryGachaPlayer.Play(storyGachaId, numberOfStoryGachaCharacters, (UiController.MenuType menuType) =>
                {
                    switch (menuType)
                    {
                        // Choosing the gacha menu opens the gacha screen preset to this scenario
                        // and does not call DoCallback, so the caller's callback is not invoked
                        // and the state stays Ending.
                        case UiController.MenuType.Gacha:
                            Gacha.GachaController.m_InitialType = Gacha.Data.GachaType.SCENARIO;
                            Gacha.GachaController.m_InitialScenarioId = storyGachaId;
                            m_UiController.OnChangeMenu(UiController.MenuType.Gacha, true);
                            break;
                        // Any other menu choice ends the episode normally through DoCallback.
                        default:
                            DoCallback();
                            break;
                    }
                });
            }
            else
            {
                DoCallback();
            }
        }

        /// <summary>
        /// 再生するエピソードデータをセットする
        /// </summary>
        private void SetEpisodeData()
        {
            this.m_UiController = UiController.GetInstance();

            //show now loading when the episode is not ready
            if (this.showNowLoading)
            {
                m_UiController.NativeSceneManager.ShowLoadingScreenWithoutFade(false, null);
            }

            // With no EpisodeInfo held, the episode is fetched, the player built, then its asset
            // bundles downloaded; Update waits in Access until OnCompleteBundleDownload switches
            // to Executing.
            if (this.episodeInfo == null)
            {
                EpisodePlayer.GetEpisode(sectionId, episodeNo, (EpisodeInfo episodeInfo) =>
                {
                    PreparingEpisodeData(episodeInfo);

                    //force prepare the episode asset bundles
                    var team = EpisodePlayer.CreateEpisodeBundleInfo(episodeInfo.episode);
                    var b = team.toAstKvs();
                    BundleInfoUtil.CreateBundleInfos(b, bundlesInfos =>
                    {
                        EpisodePlayer.DownloadBundles(bundlesInfos, OnCompleteBundleDownload);
                    });

                });
            }
            else
            {
                // With the info already held nothing is downloaded, so the player starts within
                // this same call.
                PreparingEpisodeData(this.episodeInfo);
                if (this.showNowLoading)
                {
                    m_UiController.NativeSceneManager.HideLoadingScreenWithoutFade(null);
                }
                m_episodePlayer.state = EpisodePlayer.State.Start;
                m_state = State.Executing;
            }
        }

        private void PreparingEpisodeData(EpisodeInfo episodeInfo)
        {
            // A new player is built for each episode; the scene players are reached by fixed child
            // paths under TitleView, StoryView and SimpleView on this object, so renaming those
            // children in the hierarchy breaks the lookup.
            m_episodePlayer = new EpisodePlayer(episodeInfo.episode);
            m_episodePlayer.episodeSceneCallbacks = m_episodeSceneCallbacks;
            m_episodePlayer.username = episodeInfo.username;
            m_episodePlayer.charaNames = episodeInfo.charanames;

            //シーンの要素取得、リスト保持

            //タイトルシーン
            GameObject titleView = base.gameObject.transform.FindChild("TitleView").gameObject;
            GameObject titleScene = titleView.transform.FindChild("EpisodeSceneTitlePlayer").gameObject;
            EpisodeSceneTitlePlayer episodeSceneTitlePlayer = titleScene.GetComponent<EpisodeSceneTitlePlayer>();

            //ストーリーシーン
            GameObject storyView = base.gameObject.transform.FindChild("StoryView").gameObject;
            GameObject storyScene = storyView.transform.FindChild("EpisodeSceneStoryPlayer").gameObject;
            EpisodeSceneStoryPlayer episodeSceneStoryPlayer = storyScene.GetComponent<EpisodeSceneStoryPlayer>();

            //シンプル（簡素）シーン
            GameObject simpleView = base.gameObject.transform.FindChild("SimpleView").gameObject;
            GameObject simpleScene = simpleView.transform.FindChild("EpisodeSceneSimplePlayer").gameObject;
            EpisodeSceneSimplePlayer episodeSceneSimplePlayer = simpleScene.GetComponent<EpisodeSceneSimplePlayer>();

            //リストに登録
            m_episodePlayer.episodeScenePlayers.Add(EpisodeScene.SCENE_TYPE_TITLE, episodeSceneTitlePlayer);
            // Keyed by scene type; Update looks up the story player by SCENE_TYPE_STORY to clear
            // its talks.
            m_episodePlayer.episodeScenePlayers.Add(EpisodeScene.SCENE_TYPE_STORY, episodeSceneStoryPlayer);
            m_episodePlayer.episodeScenePlayers.Add(EpisodeScene.SCENE_TYPE_SIMPLE, episodeSceneSimplePlayer);

            // The post-episode ids and ending lists are copied here, so DoEnding, DoTrailer and
            // DoStoryGacha use the values of the most recently prepared episode.
            endingId = episodeInfo.endingId;
            trailerId = episodeInfo.trailerId;
            storyGachaId = episodeInfo.storyGachaId;
            numberOfStoryGachaCharacters = episodeInfo.numberOfStoryGashaCharacters;
            endingMetaList = episodeInfo.endingMetaList;
            endingCharaMetaList = episodeInfo.endingCharaMetaList;
        }

        private void OnApplicationPause(bool paused)
        {
            // Only pausing is handled: the device sleep timeout reverts to the system setting, and
            // resuming changes nothing.
            if (paused) {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }
        }

        //1回再生したかどうか
        private bool isTrailerPlayed = false;

        //スキップしたかどうか
        public bool isSkipped = false;
    }
}
