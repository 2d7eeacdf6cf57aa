/*
 * Runs the ending sequence as a small state machine on a Singleton<EndingPlayer> component. The
 * static Play builds asset keys from the ending metadata, has them resolved and downloaded, then
 * instantiates the ending prefab and a skip button. It then hands the callback and metadata to the
 * prefab's EndingPlayer, calls SetUp and sets state to Start. Update then moves Start to Executing
 * to Finish to Halt, or from Executing through Skip and Skipping to Finish. Along the way it
 * starts BGM, watches the animator and the skip button, fades to white on skip, and finally
 * invokes the callback and destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Episode
{
    public class EndingPlayer : Singleton<EndingPlayer>
    {
        /// <summary>
        /// Update checks these states in order within one frame, so a state set in an earlier block
        /// is handled by a later block in the same frame. Ready, Skipping and Halt have no block:
        /// Ready waits for Play to set Start, Skipping waits for the tween's oncomplete, and Halt
        /// keeps the Finish work from running twice.
        /// </summary>
        public enum State
        {
            Ready,
            Start,
            Executing,
            Skip,
            Skipping,
            Finish,
            Halt,
        }

        /// <summary>
        /// エンディング画面で利用するカメラ.
        /// </summary>
        [SerializeField]
        UnityEngine.Camera m_camera;

        /// <summary>
        /// 開始or終了状態.
        /// </summary>
        [SerializeField]
        State m_state;

        /// <summary>
        /// コールバック.
        /// </summary>
        Action m_callback;

        /// <summary>
        /// Full-screen overlay created in Awake as a child of this object; the skip branch fades
        /// its alpha up to cover the screen.
        /// </summary>
        GameObject whiteout;

        private List<EndingMeta> m_EndingMetaList;
        private List<EndingCharaMeta> m_EndingCharaMetaList;

        /// <summary>
        /// コールバックを設定します.
        /// </summary>
        public Action callback
        {
            // Write-only; the stored action runs once, when the Finish block is handled.
            set
            {
                this.m_callback = value;
            }
        }

        /// <summary>
        /// 開始or終了状態を設定します.
        /// </summary>
        public State state
        {
            // Play sets Start only after SetUp, so the sequence never begins before the child
            // components are filled.
            set
            {
                this.m_state = value;
            }
        }

        /// <summary>
        /// Singletonのラベルを設定するための初期化メソッドを呼び出し、初期化処理を記述します. 
        /// </summary>
        protected override void Awake()
        {
            // The base Awake runs first, then the overlay is built, so the overlay exists before
            // any Update can reach the skip branch.
            base.Awake();

            var prefab = Resources.Load("Prefabs/Whiteout") as GameObject;

            whiteout = GameObject.Instantiate(prefab) as GameObject;
            whiteout.transform.parent = gameObject.transform;
            // The overlay is placed at local z -495 under this object.
            whiteout.transform.localPosition = new Vector3(0, 0, -495);

            var sprite = whiteout.GetComponent<SpriteRenderer>();
            // Sorting order 100 draws the overlay above sprites that share its sorting layer and
            // have a lower order.
            sprite.sortingOrder = 100;
        }

        /// <summary>
        /// エンディング画面は繰り返し呼ばれるため、何もさせない様にしています.
        /// </summary>
        protected override void Init()
        { }

        /// <summary>
        /// 更新処理を記述します.
        /// </summary>
        public void Update()
        {
            // 開始状態の場合.
            if (this.m_state == State.Start)
            {
                // Switching to Executing first makes the Start work (BGM and camera lookup) run
                // exactly once.
                this.m_state = State.Executing;

                // Starts BGM 3 at volume 0.7, looping; 0.7 is also the starting volume that the
                // skip fade scales down from.
                App.PlayBgm(3, 0.7f, true);

                // Replaces the serialized camera with the child named "EndingCamera"; a missing
                // child throws here. The click raycast below depends on this camera.
                this.m_camera = this.gameObject.transform.FindChild("EndingCamera").gameObject.GetComponent<UnityEngine.Camera>();
            }

            // 操作状態の場合.
            if (this.m_state == State.Executing)
            {
                // The animator's base layer reaching the state named "finish" ends playback
                // normally, bypassing the fade.
                var animator = this.gameObject.GetComponent<Animator>();
                var stateinfo = animator.GetCurrentAnimatorStateInfo(0);

                // The finish check wins over a click in the same frame, so a click on the last
                // frame does not start a fade.
                if (stateinfo.IsName("Base Layer.finish"))
                {
                    this.m_state = State.Finish;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    // RaycastAll returns every 3D collider along the ray, not only the nearest, so
                    // the skip button is still found behind other colliders.
                    Ray ray = this.m_camera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity);

                    foreach (RaycastHit hit in hits)
                    {
                        string hitObjectName = hit.collider.name; //ここで取れたnameの名前をもとにボタンの処理を分岐する.
                        // "SkipButton(Clone)" is the name Unity gives the SkipButton prefab
                        // instantiated in Play. Each matching hit plays the sound and sets Skip
                        // again.
                        if (hitObjectName != null && hitObjectName.StartsWith("SkipButton(Clone)"))
                        {
                            App.PlaySound("OK", 1, false);
                            this.m_state = State.Skip;
                        }
                    }

                }
            }

            // スキップ状態の場合.
            if (this.m_state == State.Skip)
            {
                // Skipping is set at once so the tween is started only once. Update then idles
                // until oncomplete sets Finish.
                this.m_state = State.Skipping;

                var fadeRenderer = whiteout.GetComponent<SpriteRenderer>();
                // Alpha is zeroed before the overlay is activated, so it does not flash at the
                // prefab's own colour.
                fadeRenderer.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

                whiteout.SetActive(true);

                float duration = 2.0f;

                // Tweens a value from 0 to 2 over 2 seconds with iTween's default easing, since
                // none is given here.
                iTween.ValueTo(whiteout, iTween.Hash(
                  "name", "whiteout",
                  "from", 0f,
                  "to", duration,
                  "time", duration,
                  "onupdate", (Action<float>)((val) =>
                  {
                      float max = 0.6666667f; // 1.5秒でマックスに

                      // Alpha is val times 2/3, clamped to 1. For example, val 0.75 gives alpha
                      // 0.5 and BGM volume (1 - 0.5) × 0.7 = 0.35. From val 1.5 on, alpha is 1 and
                      // the volume is 0.
                      float a = val * max;
                      if (a > 1.0f) a = 1.0f;
                      float bgm = (1.0f - a) * 0.7f;


                      fadeRenderer.color = new Color(1.0f, 1.0f, 1.0f, a);
                      App.PlayBgm(3, bgm, true);
                  }),
                  "oncomplete", (Action)(() =>
                  {
                      // At the end of the tween BGM stops and Finish is set; the next Update then
                      // runs the Finish block.
                      App.StopBgm();
                      this.m_state = State.Finish;
                  })
                ));


            }

            // 終了状態の場合.
            if (this.m_state == State.Finish)
            {
                // Halt is set before the callback and Destroy, so neither repeats while the object
                // is still alive this frame.
                this.m_state = State.Halt;

                if (m_callback != null) m_callback(); // エンディング再生後、元の画面へ戻る

                // オブジェクトを破棄します.
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// エンディング動画の再生処理.
        /// </summary>
        /// <param name="endingId"></param>
        /// <param name="endingMetaList"></param>
        /// <param name="endingCharaMetaList"></param>
        /// <param name="callback"></param>
        public static void Play(int endingId, List<EndingMeta> endingMetaList, List<EndingCharaMeta> endingCharaMetaList, Action callback)
        {
            // Collects asset keys to download: BGM 3 first, then one background and up to three
            // character keys for each ending meta, then one character key per party member. Ids
            // are parsed after a two-character prefix for backgrounds and a one-character prefix
            // for characters. int.Parse throws on a non-numeric remainder, and duplicates are not
            // removed here.
            var astKvs = new List<AstKv>();
            // BGM
            astKvs.Add(AstHelper.Create(Ast.Bgm, 3));

            // 背景 & 立ち絵
            foreach (EndingMeta endingMeta in endingMetaList) {

                if (endingMeta.bgId != null && endingMeta.bgId.Trim().Length > 0) {
                  astKvs.Add(AstHelper.Create(Ast.EpisodeBackground, int.Parse(endingMeta.bgId.Substring(2))));
                }
                if (endingMeta.picChara1Id != null && endingMeta.picChara1Id.Trim().Length > 0) {
                  astKvs.Add(AstHelper.Create(Ast.EpisodeCharacter, int.Parse(endingMeta.picChara1Id.Substring(1))));
                }
                if (endingMeta.picChara2Id != null && endingMeta.picChara2Id.Trim().Length > 0) {
                  astKvs.Add(AstHelper.Create(Ast.EpisodeCharacter, int.Parse(endingMeta.picChara2Id.Substring(1))));
                }
                if (endingMeta.picCharaCenterId != null && endingMeta.picCharaCenterId.Trim().Length > 0) {
                  astKvs.Add(AstHelper.Create(Ast.EpisodeCharacter, int.Parse(endingMeta.picCharaCenterId.Substring(1))));
                }
            }

            foreach (EndingCharaMeta charaMeta in endingCharaMetaList) {
                astKvs.Add(AstHelper.Create(Ast.Characters, charaMeta.charaImageId));
            }

              // The prefab is built only inside the innermost callback, after bundle infos are
              // created, bundles are downloaded and the loading screen has handled the result.
              // SetUp therefore runs after the download chain reports back.
              BundleInfoUtil.CreateBundleInfos(astKvs, (bundlesInfos) =>
              {
                  EpisodePlayer.DownloadBundles(bundlesInfos, (result, error) =>
                  {
                      AssetBundleLoadingScreen.GetInstance().OnComplete(result, error, () => {
                          UiController uiController = UiController.GetInstance();
                          uiController.NativeSceneManager.HideLoadingScreenWithoutFade(null);
                          //ここでエンディング再生

                          GameObject prefab = Resources.Load("Prefabs/Ending/EndingMovie") as GameObject;
                          GameObject endingMovie = GameObject.Instantiate(prefab) as GameObject;

                          /* スキップボタン用 */
                          GameObject skipButton_prefab = Resources.Load("Prefabs/Ending/SkipButton") as GameObject;
                          var skipButton = GameObject.Instantiate(skipButton_prefab) as GameObject;
                          skipButton.transform.parent = endingMovie.transform;
                          // The skip button becomes a child of the ending movie at local (-240,
                          // 520, -490). The Executing raycast finds it by its instance name.
                          skipButton.transform.localPosition = new Vector3(-240, 520, -490);

                          // Instantiate has already run this instance's Awake, so its whiteout
                          // overlay exists. The callback and SetUp come before Start, because the
                          // Start transition happens on the next Update.
                          EndingPlayer endingPlayer = endingMovie.GetComponent<EndingPlayer>();
                          endingPlayer.callback = callback;
                          endingPlayer.SetUp(endingMetaList, endingCharaMetaList);
                          endingPlayer.state = State.Start;
                      });
                  });
              });

        }

        static private EndingMeta getEndingMeta(List<EndingMeta> endingMetaList, int index)
        {
            // Plain index lookup; an index outside the list throws.
            return endingMetaList[index];
        }

        static private GameObject getChildObject(GameObject baseObject, params string[] childNames)
        {
            foreach (string objectName in childNames) {
                // Walks one child level per name. For example, ("A", "B") returns child B of child
                // A. A missing name makes FindChild return null, and .gameObject then throws.
                baseObject = baseObject.transform.FindChild(objectName).gameObject;
            }
            return baseObject;
        }

        public void SetUp(List<EndingMeta> endingMetaList, List<EndingCharaMeta> endingCharaMetaList) {
            m_EndingMetaList = endingMetaList;
            m_EndingCharaMetaList = endingCharaMetaList;

            // Keys are each meta's number. A later meta with the same number replaces an earlier
            // one.
            var endingMetaMap = new Dictionary<int, EndingMeta>();
            foreach (EndingMeta endingMeta in endingMetaList) {
                endingMetaMap[endingMeta.number] = endingMeta;
            }

          // The title uses meta number 1 and is left unset when the list has no such entry.
          if (endingMetaMap.ContainsKey(1))
          {
            GetComponentInChildren<Ending_Title>().SetUp(endingMetaMap[1]); //タイトル
          }
            // Each background, character and cast component picks its own entry from the map by
            // its serialized number. The party components below receive the whole list instead.
            foreach (Ending_Background endingBackground in GetComponentsInChildren<Ending_Background>()) {
                endingBackground.SetUp(endingMetaMap); // 背景
            }

            foreach (Ending_Chara endingChara in GetComponentsInChildren<Ending_Chara>()) {
                endingChara.SetUp(endingMetaMap); // キャラクター
            }

            foreach (Ending_Cast endingCast in GetComponentsInChildren<Ending_Cast>()) {
                endingCast.SetUp(endingMetaMap); // キャスト表示
            }

            foreach (Ending_PartyMember partyMember in GetComponentsInChildren<Ending_PartyMember>()) {
                partyMember.SetUp(endingCharaMetaList);
            }

            foreach (Ending_PartyCast partyMember in GetComponentsInChildren<Ending_PartyCast>()) {
                partyMember.SetUp(endingCharaMetaList);
            }
        }

    }
}
