/*
 * Runs the story gacha movie as a per-frame state machine over three stage components in a fixed
 * order: opening, character introduction, then ending. The static Play downloads the story gacha's
 * asset bundles, creates the movie prefab with a skip button, and initializes the three stages
 * before it sets state Start. Update then starts each stage and polls its IsPlaying to move on.
 * Clicks during playback can either start a white fade-out skip or jump straight to Finish. Finish
 * runs the callback once with the chosen menu type and destroys the movie object.
 */
namespace Tallafen.Episode
{
    using Tallafen.Common;
    using MenuType = Tallafen.Common.UiController.MenuType;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class StoryGachaPlayer : Singleton<StoryGachaPlayer>
    {
        /// <summary>
        /// Number of seconds counted down in the Ending stage before Screen.sleepTimeout is put
        /// back to the system setting. It is copied into m_sleepTimer each time Ending starts.
        /// </summary>
        private static float sleepBaseTimer = 15.0f;
        [SerializeField] private State m_state;
        private GameObject m_SkipButton;
        private GameObject m_Whiteout;
        /// <summary>
        /// Passed to the callback at Finish. It stays Quest unless the back button or the named
        /// collider sets it during playback.
        /// </summary>
        private MenuType m_SelectMenuType = MenuType.Quest;
        private Action<MenuType> m_Callback;

        [SerializeField] private Camera m_camera;
        [SerializeField] private StoryGacha_Opening m_Opening;
        [SerializeField] private StoryGacha_CharaIntroduction m_CharaIntroduction;
        [SerializeField] private StoryGacha_Ending m_Ending;
        [SerializeField] private float m_sleepTimer;

        public GameObject SkipButton
        {
            get { return m_SkipButton; }
        }

        /// <summary>
        /// Builds the whiteout overlay as a child of this object, on the Gacha2D layer. It stays in
        /// place for the Skip fade, which sets its alpha.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Create WhiteOut.
            GameObject template = (GameObject)Resources.Load("Prefabs/Whiteout");
            m_Whiteout = (GameObject)Instantiate(template);
            m_Whiteout.transform.parent = transform;
            m_Whiteout.transform.localPosition = new Vector3(0, 0, -495);
            m_Whiteout.layer = LayerMask.NameToLayer("Gacha2D");
            SpriteRenderer renderer =  m_Whiteout.GetComponent<SpriteRenderer>();
            // A sorting order of 100 draws the whiteout above sprites with a lower order in the
            // same sorting layer.
            renderer.sortingOrder = 100;
        }

        protected override void Init()
        {
        }

        /// <summary>
        /// Update has no case for Ready, Skipping or Halt. Ready idles until Play sets Start,
        /// Skipping waits for the fade tween's completion, and Halt keeps a destroyed player from
        /// firing the callback again.
        /// </summary>
        private enum State
        {
            Ready,
            Start,
            Opening,
            CharaIntroduction,
            Ending,
            Skip,
            Skipping,
            Finish,
            Halt,
        }

        public void Update()
        {
            switch (m_state)
            {
                case State.Start:
                    // Start lasts a single frame: it starts the opening, switches to Opening and
                    // begins background music at volume 0.7.
                    m_Opening.Play();
                    m_state = State.Opening;
                    App.PlayBgm(1, 0.7f, true);

                    break;

                // Each playback stage ends its own component and starts the next one in the same
                // frame as soon as IsPlaying reports false.
                case State.Opening:
                    if (!m_Opening.IsPlaying())
                    {
                        m_state = State.CharaIntroduction;
                        m_Opening.OnEnd();
                        m_CharaIntroduction.Play();
                    }

                    break;

                case State.CharaIntroduction:
                    if (!m_CharaIntroduction.IsPlaying())
                    {
                        m_state = State.Ending;
                        m_sleepTimer = sleepBaseTimer;
                        m_CharaIntroduction.OnEnd();
                        m_Ending.Play();
                    }

                    break;

                case State.Ending:
                    if (!m_Ending.IsPlaying())
                    {
                        m_Ending.OnEnd();
                        m_state = State.Finish;
                    }

                    // The countdown runs only while the state is Ending. At 60 frames per second,
                    // 15 seconds is about 900 frames.
                    if (m_sleepTimer <= 0)
                    {
                        Screen.sleepTimeout = SleepTimeout.SystemSetting;
                    }
                    else
                    {
                        m_sleepTimer -= Time.deltaTime;
                    }

                    break;

                // Skip lasts a single frame. It notifies every stage and then moves to Skipping,
                // which is not one of the input-checked states, so the skip button cannot restart
                // the fade.
                case State.Skip:
                    m_state = State.Skipping;
                    m_Opening.OnSkip();
                    m_CharaIntroduction.OnSkip();
                    m_Ending.OnSkip();

                    // return to menu.
                    SpriteRenderer fadeRenderer = m_Whiteout.GetComponent<SpriteRenderer>();
                    fadeRenderer.color = new Color(1, 1, 1, 0);
                    m_Whiteout.SetActive(true);
                    float interval = 2f;
                    iTween.ValueTo(m_Whiteout, iTween.Hash("name", "whiteout",
                        "from", 0f,
                        "to", interval, "time", interval,
                        "onupdate", (Action<float>)((val) =>
                        {
                            // The tween value goes from 0 to 2 over 2 seconds, and dividing by 1.5
                            // makes the overlay fully white at 1.5 seconds. For example, val 0.75
                            // gives opacity 0.5 and music volume (1 - 0.5) * 0.7 = 0.35. Opacity
                            // stays at 1 and volume at 0 for the last half second.
                            float opacity = Mathf.Clamp01(val * (1f / 1.5f));
                            float volume = (1f - opacity) * 0.7f;
                            fadeRenderer.color = new Color(1, 1, 1, opacity);
                            App.PlayBgm(3, volume, true);
                        }),
                        "oncomplete", (Action)(() =>
                        {
                            App.StopBgm();
                            m_state = State.Finish;
                        })
                     ));
                    break;

                case State.Finish:
                    // Halt is set before the callback so that nothing can run the Finish branch
                    // twice. Destroy then removes the movie root that holds this component.
                    m_state = State.Halt;
                    if (m_Callback != null)
                    {
                        m_Callback(m_SelectMenuType);
                    }
                    Destroy(gameObject);
                    break;
            }

            // Input check.
            if (m_state == State.Opening ||
                    m_state == State.CharaIntroduction ||
                    m_state == State.Ending)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    Ray ray = m_camera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit[] hit = Physics.RaycastAll(ray, Mathf.Infinity);
                    // RaycastAll returns every collider along the ray. When several of them match,
                    // the one handled last in the array decides the state.
                    foreach (RaycastHit h in hit)
                    {
                        string name = h.collider.name;
                        if (name != null)
                        {
                            // Unity names instantiated objects with a "(Clone)" suffix, which is
                            // why the skip button created in Play is matched by this prefix.
                            if (name.StartsWith("SkipButton(Clone)"))
                            {
                                App.PlaySound("OK", 1f, false);
                                m_state = State.Skip;
                            }
                            else if (name == "saigo:polySurface113")
                            {
                                // A click on this collider ends the movie at once, without the
                                // fade, and asks for the Gacha menu.
                                m_SelectMenuType = MenuType.Gacha;
                                m_state = State.Finish;
                            }
                            else if (name == "BackButton")                // modoru                                
                            {
                                m_SelectMenuType = MenuType.Quest;
                                m_state = State.Finish;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the entry point; the movie starts only when the download and the loading
        /// screen's completion handler have run. The asset list holds only the story gacha id, and
        /// the character count goes to the introduction and ending stages.
        /// </summary>
        public static void Play(int storyGachaId, int numberOfCharacters, Action<MenuType> callback)
        {
            List<AstKv> astKvList = new List<AstKv>();
            astKvList.Add(AstHelper.Create(Ast.StoryGacha, storyGachaId));

            BundleInfoUtil.CreateBundleInfos(astKvList,
                    (List<BundleInfo> bundlesInfos) =>
                    {
                        EpisodePlayer.DownloadBundles(bundlesInfos, 
                                (bool result, string error) => {
                                    AssetBundleLoadingScreen.GetInstance().OnComplete(result, error,
                                        (Action)(() =>
                                        {
                                            UiController runtime = UiController.GetInstance();
                                            runtime.NativeSceneManager.HideLoadingScreenWithoutFade(null);

                                            GameObject rootObject = (GameObject)Resources.Load("Prefabs/StoryGacha/StoryGachaMovie");
                                            GameObject storyGachaMovie = (GameObject)Instantiate(rootObject);
                                            // The movie root is placed at (1000, 1000, 1000) in
                                            // world space. The skip button is then parented to it
                                            // and given a local position.
                                            storyGachaMovie.transform.position = Vector3.one * 1000;

                                            GameObject skipButtonTemplate = (GameObject)Resources.Load("Prefabs/StoryGacha/SkipButton");
                                            GameObject skipButton = (GameObject)Instantiate(skipButtonTemplate);
                                            skipButton.transform.parent = storyGachaMovie.transform;
                                            skipButton.transform.localPosition = new Vector3(-240, 520, -490);

                                            // The StoryGachaPlayer used here is the component on
                                            // the new prefab instance, and its serialized stage
                                            // references come from that prefab.
                                            StoryGachaPlayer storyGachaPlayer = storyGachaMovie.GetComponent<StoryGachaPlayer>();
                                            storyGachaPlayer.m_Opening.Init(storyGachaId);
                                            storyGachaPlayer.m_CharaIntroduction.Init(storyGachaId, numberOfCharacters);
                                            storyGachaPlayer.m_Ending.Init(storyGachaId, numberOfCharacters);
                                            storyGachaPlayer.m_Callback = callback;
                                            storyGachaPlayer.m_SkipButton = skipButton;
                                            // State is set last, so by the time Update sees Start
                                            // the three stages are initialized and the callback
                                            // and skip button are set.
                                            storyGachaPlayer.m_state = State.Start;
                                        })
                                     );
                                 }
                             );
                    }
                );
        }
    }
}
