/*
 * Runs the character's speech bubble. NinaWord pairs a line with a face, NinaBrain gives a line a
 * selection weight, and NinaTalk opens and closes a bubble by tweening its frame width between 0
 * and its default width. A state of OPEN, CLOSE or HIDE decides what a tap or a Talk call does. An
 * open bubble closes first, and the request is replayed from the close callback. A closed bubble
 * opens with the next queued line, or with a weighted random pick when the queue is empty. A
 * hidden one ignores both. Rapid taps counted by OnLock switch the next pick to the angry table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tallafen.Farm;


namespace Tallafen.Farm
{
    /// <summary>
    /// ニーナの台詞
    /// 
    /// </summary>
    public class NinaWord
    {
        /// <summary>
        /// 顔
        /// </summary>
        public enum FaceType
        {
            NORMAL,
            WORRIED,
            SMILE,
            BLINK,
            ANGRY,
        }

        FaceType m_Face;

        string m_Word;

        /// <summary>
        /// 顔
        /// </summary>
        public FaceType Face { get { return m_Face; } }

        /// <summary>
        /// 台詞テキスト
        /// </summary>
        public string Word { get { return m_Word; } }

        public NinaWord(FaceType face, string word)
        {
            m_Face = face;
            m_Word = word;
        }
    }

    /// <summary>
    /// ニーナの台詞テーブル
    /// </summary>
    public class NinaBrain
    {
        NinaWord m_NinaWord;

        /// <summary>
        /// Relative chance: a line with weight 3 is picked three times as often as a line with
        /// weight 1 in the same list.
        /// </summary>
        int m_Weight;

        /// <summary>
        /// ニーナの台詞
        /// </summary>
        public NinaWord NinaWord { get { return m_NinaWord; } }

        /// <summary>
        /// 選ばれる重み
        /// </summary>
        public int Weight { get { return m_Weight; } }

        public NinaBrain(NinaWord word, int weight)
        {
            m_NinaWord = word;
            m_Weight = weight;
        }
    }

    /// <summary>
    /// NinaTalk.cs
    /// ニーナのおしゃべり
    /// 
    /// </summary>
    public partial class NinaTalk : MonoBehaviour
    {
        enum State
        {
            OPEN, CLOSE, HIDE,
        }
        const float m_BlinkInterval = 5f;

        /// <summary>
        /// Starts as CLOSE; Show sets CLOSE and Hide sets HIDE at once, without waiting for their
        /// slides to finish.
        /// </summary>
        State m_State = State.CLOSE;

        NinaWord m_CurNinaWord;
        NinaWord m_SampleNinaWord;

        /// <summary>
        /// Queued lines, shown in order before any random pick; Reset empties the queue.
        /// </summary>
        List<NinaWord> m_NinaWordList = new List<NinaWord>();

        [SerializeField]
        TextMesh m_WordText;
        [SerializeField]
        exSpriteBorder m_FrameBrd;
        /// <summary>
        /// Read in Init and used as the target width when opening.
        /// </summary>
        float m_FrameDefaultWidth;

        [SerializeField]
        Nina m_Nina;

        [SerializeField]
        AnimationCurve m_OpenAnimeEase;
        [SerializeField]
        AnimationCurve m_CloseAnimeEase;

        /// <summary>
        /// Seconds until the next blink while the bubble is closed.
        /// </summary>
        float m_BlinkTimer = m_BlinkInterval;

        /// <summary>
        /// Normal weighted table; when it is empty, Call falls back to the sample line.
        /// </summary>
        List<NinaBrain> m_NinaBrain = new List<NinaBrain>();

        /// <summary>
        /// Time of the last touch start on the character; LateUpdate skips its close-on-click when
        /// this equals the current Time.time.
        /// </summary>
        float m_LockTime;

        /// <summary>
        /// When true, LateUpdate no longer closes the bubble on clicks.
        /// </summary>
        public bool m_IsTutorial = false;

        /// <summary>
        /// Table used after rapid tapping; when it is empty, Call uses a fixed translated angry
        /// line.
        /// </summary>
        List<NinaBrain> m_NinaBrainOko = new List<NinaBrain>();

        /// <summary>
        /// Time of the previous touch start, used to measure the gap between taps.
        /// </summary>
        float m_MeijinTime = 0;
        /// <summary>
        /// Number of touch starts in a row, each under 0.3 s after the previous one.
        /// </summary>
        int m_MeijinCount = 0;
        bool m_IsOko = false;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init()
        {
            this.gameObject.SetActive(true);
            // The default width must be read before the frame is collapsed to 0, or the bubble
            // would open to zero width.
            m_FrameDefaultWidth = m_FrameBrd.width;
            m_FrameBrd.width = 0;
            m_WordText.gameObject.SetActive(false);
            m_Nina.Init(this);
            // Built once and reused whenever the normal table gives no line.
            m_SampleNinaWord = new NinaWord(NinaWord.FaceType.SMILE, Util.Translate("SAMPLE_KOUME_WORD"));
            m_FrameBrd.gameObject.SetActive(true);
        }

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            // Close collapses the bubble and Show slides the panel back and sets CLOSE; after that
            // the queue and the current line are dropped.
            Close();
            Show();
            m_NinaWordList = new List<NinaWord>();
            m_CurNinaWord = null;
        }

        /// <summary>
        /// 押下時アクション
        /// </summary>
        public void OnTouch()
        {
            switch (m_State)
            {
                case State.OPEN:
                    // The callback runs after the 0.1 s close tween. If lines are queued, it calls
                    // OnTouch again, which now sees CLOSE and opens the next line, so one tap
                    // moves straight on to the next queued line.
                    Close(() =>
                    {
                        if (m_NinaWordList.Count > 0)
                        {
                            OnTouch();
                        }
                    });
                    // The state changes at once, before the close tween ends.
                    m_CurNinaWord = null;
                    m_State = State.CLOSE;
                    break;
                case State.CLOSE:
                    if (m_NinaWordList.Count > 0)
                    {
                        m_CurNinaWord = m_NinaWordList[0];
                        m_NinaWordList.RemoveAt(0);
                    }
                    else
                    {
                        // With nothing queued, a line is chosen by weight from the tables.
                        m_CurNinaWord = Call();
                    }
                    Open(m_CurNinaWord);
                    m_State = State.OPEN;
                    break;
                case State.HIDE:
                    break;
            }
        }

        /// <summary>
        /// タッチ機能をオフにする時間を作る
        /// </summary>
        public void OnLock()
        {
            m_LockTime = Time.time;
            // A tap within 0.3 s of the previous one extends the streak. For example, 17 taps 0.2
            // s apart take the count from 0 to 16 on the 17th tap and set the angry flag; any
            // slower tap resets the count to 0.
            if ((Time.time - m_MeijinTime) < 0.3f)
            {
                ++m_MeijinCount;
                if (m_MeijinCount >= 16)
                {
                    // The flag stays set until Call uses it, even if the tapping stops.
                    m_IsOko = true;
                }
            }
            else
            {
                m_MeijinCount = 0;
            }
            m_MeijinTime = Time.time;
        }

        /// <summary>
        /// 遅延更新
        /// </summary>
        private void LateUpdate()
        {
            if (m_IsTutorial == false)
            {
                // Any left click closes the bubble unless the panel is hidden; a click in the same
                // frame as a touch start on the character is left to OnTouch.
                if (Input.GetMouseButtonDown(0) && m_State != State.HIDE)
                {
                    if (m_LockTime == Time.time)
                    {
                        return;
                    }
                    this.Close();
                    m_State = State.CLOSE;
                }
            }
            m_BlinkTimer -= Time.deltaTime;
            // Blinks only while closed: the blink face shows for 0.1 s, then the normal face,
            // every 5 s. The timer keeps counting down in the other states, so the first blink
            // after closing can come at once.
            if (m_State == State.CLOSE && m_BlinkTimer < 0)
            {
                DrawFace(NinaWord.FaceType.BLINK);
                Util.SetTimeout(() =>
                {
                    DrawFace(NinaWord.FaceType.NORMAL);
                }, 0.1f);
                m_BlinkTimer = m_BlinkInterval;
            }
        }

        /// <summary>
        /// ニーナの喋る機能
        /// </summary>
        /// <returns></returns>
        NinaWord Call()
        {
            NinaWord ret = null;
            // A pending angry flag is cleared and used for this one pick.
            if (m_IsOko == true)
            {
                m_IsOko = false;
                ret = ChoiceWord(m_NinaBrainOko);
                if (ret == null)
                {
                    ret = new NinaWord(NinaWord.FaceType.ANGRY, Util.Translate("OKO_KOUME_WORD"));
                }
            }
            else
            {
                ret = ChoiceWord(m_NinaBrain);
                if (ret == null)
                {
                    ret = m_SampleNinaWord;
                }
            }
            return ret;
        }

        /// <summary>
        /// ニーナ台詞選択アルゴリズム
        /// </summary>
        /// <param name="brainList"></param>
        /// <returns></returns>
        NinaWord ChoiceWord(List<NinaBrain> brainList)
        {
            // Picks w evenly from 1 to the total weight and returns the first entry whose running
            // sum reaches w. With weights 2, 1 and 3 (total 6), w of 1–2 gives the first entry, 3
            // the second, and 4–6 the third.
            if (brainList.Count < 1)
            {
                return null;
            }
            int weightMax = 0;
            foreach (var kvp in brainList)
            {
                weightMax += kvp.Weight;
            }
            int w = UnityEngine.Random.Range(0, weightMax) + 1;
            int nowWeight = 0;
            foreach (var kvp in brainList)
            {
                nowWeight += kvp.Weight;
                if (w <= nowWeight)
                {
                    return kvp.NinaWord;
                }
            }
            // Reached when all weights are 0: w is then 1, no running sum reaches it, and Call
            // uses its fallback.
            return null;
        }

        /// <summary>
        /// ニーナの台詞をJSONで追加
        /// </summary>
        /// <param name="json"></param>
        public void AddJson(string json)
        {
            var istream = new JSONInStream(json);
            // Each element of the infos array is handed to ReadInfo along with its index.
            istream.List("infos", new Action<int, JSONInStream>(ReadInfo));
        }

        /// <summary>
        /// ニーナの台詞を追加
        /// </summary>
        /// <param name="word"></param>
        public void Add(string word)
        {
            Add(word, NinaWord.FaceType.NORMAL);
        }

        /// <summary>
        /// ニーナの台詞を追加
        /// </summary>
        /// <param name="word"></param>
        public void Add(string word, NinaWord.FaceType face)
        {
            // A queued line is not shown until the next tap on a closed bubble.
            m_NinaWordList.Add(new NinaWord(face, word));
        }

        /// <summary>
        /// ニーナに特定の台詞を喋らせる
        /// </summary>
        /// <param name="word"></param>
        public void Talk(string word)
        {
            Talk(word, NinaWord.FaceType.NORMAL);
        }

        /// <summary>
        /// ニーナに特定の台詞を喋らせる
        /// </summary>
        /// <param name="word"></param>
        public void Talk(string word, NinaWord.FaceType face)
        {
            // Works like OnTouch but shows the given line instead of the queue; when the bubble is
            // open, it closes and then retries from the close callback.
            switch (m_State)
            {
                case State.OPEN:
                    Close(() =>
                    {
                        this.Talk(word, face);
                    });
                    m_CurNinaWord = null;
                    m_State = State.CLOSE;
                    break;
                case State.CLOSE:
                    m_CurNinaWord = new NinaWord(face, word);
                    Open(m_CurNinaWord);
                    m_State = State.OPEN;
                    break;
                // While hidden, the line is dropped, not queued.
                case State.HIDE:
                    break;
            }
        }

        /// <summary>
        /// 画面外へ格納
        /// </summary>
        public void Hide()
        {
            iTween.Stop(this.gameObject);
            Vector3 fromPos = this.gameObject.transform.localPosition;
            // The hidden position is 160 units below the parent's origin; x and z also go to 0.
            Vector3 toPos = Vector3.down * 160;
            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", 0.2f,
                "onupdate", (Action<float>)(val =>
                {
                    Vector3 nowPos = Vector3.Lerp(fromPos, toPos, val);
                    this.gameObject.transform.localPosition = nowPos;
                })
            ));
            // The state changes at once, so taps are ignored while the slide runs.
            m_State = State.HIDE;
        }

        /// <summary>
        /// 画面表示へ戻す
        /// </summary>
        public void Show()
        {
            iTween.Stop(this.gameObject);
            Vector3 fromPos = this.gameObject.transform.localPosition;
            // The shown position is 114 units above the parent's origin, with x and z at 0.
            Vector3 toPos = Vector3.up * 114;
            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", 0.2f,
                "onupdate", (Action<float>)(val =>
                {
                    Vector3 nowPos = Vector3.Lerp(fromPos, toPos, val);
                    this.gameObject.transform.localPosition = nowPos;
                })
            ));
            // Always ends in CLOSE, so the next tap opens a line.
            m_State = State.CLOSE;
        }

        /// <summary>
        /// 閉まっているか判定する
        /// </summary>
        /// <returns></returns>
        public bool IsHide()
        {
            return m_State == State.HIDE;
        }

        /// <summary>
        /// 顔指定
        /// </summary>
        /// <param name="face"></param>
        void DrawFace(NinaWord.FaceType face)
        {
            // Sprite names are built as Nina_ plus the enum name, for example Nina_SMILE, so each
            // face needs a matching atlas entry.
            m_Nina.SetImage("Nina_" + face.ToString());
        }

        /// <summary>
        /// 吹き出し開ける
        /// </summary>
        /// <param name="ninaWord"></param>
        void Open(NinaWord ninaWord)
        {
            iTween.Stop(m_FrameBrd.gameObject);
            // Tweens from the current width, so an interrupted open or close continues from where
            // it stopped. For example, at width 40 with a default of 200, the frame grows by 160.
            float curWidth = m_FrameBrd.width;
            float difWidth = m_FrameDefaultWidth - curWidth;
            iTween.ValueTo(m_FrameBrd.gameObject, iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", 0.2f,
                "onupdate", (Action<float>)(val =>
                {
                    // The curve reshapes the progress, so the width follows curve(val) rather than
                    // val.
                    val = m_OpenAnimeEase.Evaluate(val);
                    m_FrameBrd.width = curWidth + difWidth * val;
                }),
                "oncomplete", (Action)(() =>
                {
                    // The text and face appear only once the frame has finished opening.
                    m_WordText.gameObject.SetActive(true);
                    m_WordText.text = ninaWord.Word;
                    DrawFace(ninaWord.Face);

                })
            ));
        }

        /// <summary>
        /// 吹き出し閉じる
        /// </summary>
        void Close()
        {
            Close(null);
        }

        /// <summary>
        /// 吹き出し閉じる
        /// </summary>
        /// <param name="callback"></param>
        void Close(Action callback)
        {
            // The text hides and the face resets at once, before the 0.1 s shrink starts.
            m_WordText.gameObject.SetActive(false);
            DrawFace(NinaWord.FaceType.NORMAL);
            iTween.Stop(m_FrameBrd.gameObject);
            float curWidth = m_FrameBrd.width;
            float difWidth = 0 - curWidth;
            iTween.ValueTo(m_FrameBrd.gameObject, iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", 0.1f,
                "onupdate", (Action<float>)(val =>
                {
                    val = m_CloseAnimeEase.Evaluate(val);
                    m_FrameBrd.width = curWidth + difWidth * val;
                }),
                "oncomplete", (Action)(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }

                })
            ));
        }
    }
}
