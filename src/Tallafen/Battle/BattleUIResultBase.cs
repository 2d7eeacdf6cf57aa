/*
 * Base class for battle result screens. _Awake binds the UI camera and fetches the OK button's
 * animator. InitColorSet collects every descendant's text, border and sprite components so
 * SetAlpha0 can make them all transparent. CountUpAnimation tweens a number label from 0 to a
 * target with a shared sound counter. Init, Show, ShowResultEnu and ShowInnerFrame are empty
 * virtual hooks for subclasses. InitColorSet must fill the sets before SetAlpha0 has any effect,
 * and _Awake must run before ResetTrigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Tallafen.Common;
using System;

namespace Tallafen.Battle
{
    public class BattleUIResultBase : BattleUI
    {
        [SerializeField]
        protected GameObject m_resultOkButton;
        /// <summary>
        /// Set in _Awake from m_resultOkButton, so it is null until then.
        /// </summary>
        protected Animator m_resultButtonAnimator;
        /// <summary>
        /// Although serialized, _Awake replaces it with the Animator on this object.
        /// </summary>
        [SerializeField]
        protected Animator m_wakuAnimator;

        /// <summary>
        /// Number of count-up tweens that have started and not yet completed; it gates the count
        /// sound.
        /// </summary>
        protected int m_CountSeNum = 0;
        [SerializeField]
        protected float m_Alpha = 0f;
        protected bool isPlayingResult = false;
        protected IEnumerator m_ShowResultEnumerator;

        public BattleUIResultBase()
        {
        }

        /// <summary>
        /// Keeps each colour's RGB and sets only alpha to 0, for the components InitColorSet
        /// gathered.
        /// </summary>
        protected void SetAlpha0()
        {
            foreach (TextMesh t in m_TextMeshSet)
            {
                t.color = new Color(t.color.r, t.color.g, t.color.b, 0f);
            }
            foreach (exSpriteBorder t in m_ExSpriteBorderSet)
            {
                t.color = new Color(t.color.r, t.color.g, t.color.b, 0f);
            }
            foreach (SpriteRenderer t in m_SpriteRendererSet)
            {
                t.color = new Color(t.color.r, t.color.g, t.color.b, 0f);
            }
        }

        /// <summary>
        /// Filled by InitSetRecursively; HashSet stores each component at most once.
        /// </summary>
        protected HashSet<TextMesh> m_TextMeshSet = new HashSet<TextMesh>();
        protected HashSet<exSpriteBorder> m_ExSpriteBorderSet = new HashSet<exSpriteBorder>();
        protected HashSet<SpriteRenderer> m_SpriteRendererSet = new HashSet<SpriteRenderer>();

        protected void _Awake()
        {
            // The FlexibleScreen on this object gets the battle UI camera.
            this.GetComponent<FlexibleScreen>().SetCamera(BattleCameraUI.I.camera);
            //NGUIのカメラを入れ子に配置した場合のパースの乱れを防止する
            Util.SetRenderCamerasRecursively(this.transform, BattleCameraUI.I.camera);
            this.m_wakuAnimator = GetComponent<Animator>();
            this.m_resultButtonAnimator = this.m_resultOkButton.GetComponent<Animator>();
            // Parks the OK button 1000 units below the origin, at z -1.
            this.m_resultOkButton.transform.localPosition = new Vector3(0f, -1000f, -1f);
        }

        void Update()
        {
        }


        public virtual void Init(JSONObject resultJson)
        {
        }

        /// <summary>
        /// The sets are cleared first so entries from an earlier call do not remain after the walk.
        /// </summary>
        protected void InitColorSet()
        {
            m_Alpha = 0f;
            m_TextMeshSet.Clear();
            m_ExSpriteBorderSet.Clear();
            m_SpriteRendererSet.Clear();
            InitSetRecursively(this.transform);
        }
        /// <summary>
        /// Walks descendants depth-first, children before parents. The root transform itself is not
        /// checked. Each object lands in at most one set: exSpriteBorder wins over TextMesh, and
        /// TextMesh over SpriteRenderer. An object with both a border and a TextMesh is therefore
        /// faded only through its border.
        /// </summary>
        protected void InitSetRecursively(Transform trans)
        {
            foreach (Transform c in trans)
            {
                InitSetRecursively(c);
                exSpriteBorder frame = c.GetComponent<exSpriteBorder>();
                if (frame != null)
                {
                    this.m_ExSpriteBorderSet.Add(frame);
                    continue;
                }
                TextMesh tm = c.GetComponent<TextMesh>();
                if (tm != null)
                {
                    this.m_TextMeshSet.Add(tm);
                    continue;
                }
                SpriteRenderer sr = c.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    m_SpriteRendererSet.Add(sr);
                    continue;
                }


            }
        }

        public void Refresh()
        {
            this.GetComponent<FlexibleScreen>().Refresh();
        }

        public virtual void Show()
        {
        }

        protected virtual IEnumerator ShowResultEnu()
        {
            yield return 0;
        }

        protected virtual void ShowInnerFrame()
        {
        }

        /// <summary>
        /// A target of 0 skips the tween and hands the callback to Util.SetTimeout with no delay,
        /// rather than calling it directly.
        /// </summary>
        protected void CountUpAnimation(TextMesh t, int cnt, Action callback)
        {
            if (cnt == 0)
            {
                Util.SetTimeout(0f, () =>
                {
                    callback();
                });
                return;
            }

            // Duration depends on the target: 100 or more takes 1.5 s, 50 to 99 takes 1 s, and
            // anything below 50 takes 0.5 s. Each tween also waits 0.5 s before starting.
            float time = 1.5f;
            if (cnt < 100)
            {
                time = 1f;
                if (cnt < 50)
                {
                    time = 0.5f;
                }
            }
            // Tweens val linearly from 0 to 1 and shows cnt * val rounded to an int. For cnt = 80,
            // val 0.5 shows 40, and the last update shows 80.
            iTween.ValueTo(t.gameObject, iTween.Hash(
                "from", (float)0,
                "to", (float)1,
                "time", time,
                "delay", 0.5f,
                "easetype", iTween.EaseType.linear,
                "onstart", (Action)(() =>
                {
                    // The counter is incremented first, so only a tween starting while no other is
                    // running plays the point sound.
                    m_CountSeNum++;
                    if (m_CountSeNum < 2)
                    {
                        App.PlaySound("BATTLE_RESULT_POINT", 1.0f, false);
                    }
                }),
                "onupdate", (Action<float>)((val) =>
                {
                    t.text = System.Convert.ToInt32((float)cnt * val).ToString();
                }),
                "oncomplete", (Action)(() =>
                {
                    // Each completing tween decrements the counter and stops sound before running
                    // its callback.
                    m_CountSeNum--;
                    App.StopSound();
                    callback();
                })));
        }

        /// <summary>
        /// Same count-up as the TextMesh overload, writing into an exSpriteFont instead.
        /// </summary>
        protected void CountUpAnimation(exSpriteFont t, int cnt, Action callback)
        {
            if (cnt == 0)
            {
                Util.SetTimeout(0f, () =>
                {
                    callback();
                });
                return;
            }
            float time = 1.5f;
            if (cnt < 100)
            {
                time = 1f;
                if (cnt < 50)
                {
                    time = 0.5f;
                }
            }
            iTween.ValueTo(t.gameObject, iTween.Hash(
                "from", (float)0,
                "to", (float)1,
                "time", time,
                "delay", 0.5f,
                "easetype", iTween.EaseType.linear,
                "onstart", (Action)(() =>
                {
                    m_CountSeNum++;
                    if (m_CountSeNum < 2)
                    {
                        App.PlaySound("BATTLE_RESULT_POINT", 1.0f, false);
                    }
                }),
                "onupdate", (Action<float>)((val) =>
                {
                    t.text = System.Convert.ToInt32((float)cnt * val).ToString();
                }),
                "oncomplete", (Action)(() =>
                {
                    m_CountSeNum--;
                    App.StopSound();
                    callback();
                })));
        }

        /// <summary>
        /// Clears the button animator's three touch triggers so that a trigger already set does not
        /// fire later.
        /// </summary>
        protected void ResetTrigger()
        {
            m_resultButtonAnimator.ResetTrigger("touchStart");
            m_resultButtonAnimator.ResetTrigger("touchEnd");
            m_resultButtonAnimator.ResetTrigger("touch");
        }

    }
}
