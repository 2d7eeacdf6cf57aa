using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Tallafen.Common
{
    public class PopupBase<T> : MonoBehaviour where T : PopupBase<T>
    {
        /// <summary>
        /// Shared by every access through I; OnApplicationQuit clears it.
        /// </summary>
        static T m_instance;

        [SerializeField]
        protected GameObject m_background;
        [SerializeField]
        protected GameObject m_popup;
        [SerializeField]
        private float m_Alpha = 1.0f;

        protected Transform m_PopupOrigin;

        protected Color m_BackgroundDefaultColor;

        protected SpriteRenderer m_BackgroundSprite;

        /// <summary>
        /// Alpha last applied by Update; it starts equal to m_Alpha, so nothing is written until
        /// one of them changes.
        /// </summary>
        private float m_PreAlpha = 1.0f;

        /// <summary>
        /// Rebuilt by InitColorSet on every OpenPopup; each descendant lands in at most one of
        /// these sets.
        /// </summary>
        private HashSet<exSprite> m_ExSpriteSet = new HashSet<exSprite>();
        private HashSet<TextMesh> m_TextMeshSet = new HashSet<TextMesh>();
        private HashSet<exSpriteBorder> m_ExSpriteBorderSet = new HashSet<exSpriteBorder>();
        private HashSet<SpriteRenderer> m_SpriteRendererSet = new HashSet<SpriteRenderer>();
        private HashSet<exSpriteFont> m_ExSpriteFontSet = new HashSet<exSpriteFont>();

        protected Action m_OpenCallback = null;
        protected Action m_CloseCallback = null;

        public static T GetInstance()
        {
            if (m_instance != null)
            {
                return m_instance;
            }
            return CreateInstance();
        }

        public static T I
        {
            get
            {
                return GetInstance();
            }
        }

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// A live T found in the scene is returned as is; only the prefab path parents the copy
        /// under PopupView, sets z to -450 and calls Init. The prefab's resource name must equal
        /// T's class name.
        /// </summary>
        static T CreateInstance ()
        {
            m_instance = FindObjectOfType<T>() as T;
            if(m_instance != null)
            {
                return m_instance;
            }
            GameObject prefab = Resources.Load(typeof(T).Name) as GameObject;
            GameObject result = Instantiate(prefab) as GameObject;

            result.transform.parent = FindObjectOfType<UiController>().transform.FindChild("PopupView").transform;
            result.transform.localPosition = new Vector3(0, 0, -450);
            m_instance = result.GetComponent<T>();
            m_instance.Init();

            return m_instance;
        }

        void OnApplicationQuit()
        {
            m_instance = null;
        }

        void Update()
        {
            // With m_Alpha 0.5 and m_PreAlpha 1, every set gets alpha 0.5 this frame and
            // m_PreAlpha becomes 0.5, so later frames skip until m_Alpha moves again.
            if (m_PreAlpha == m_Alpha) return;

            foreach(exSprite aSprite in m_ExSpriteSet)
            {
                // Entries can point at objects destroyed since the last InitColorSet, so these are
                // skipped.
                if (aSprite == null) continue;
                if (aSprite.gameObject == null) continue;
                aSprite.color = new Color(aSprite.color.r, aSprite.color.g, aSprite.color.b, m_Alpha);
            }
            foreach (TextMesh aTextMesh in m_TextMeshSet)
            {
                if (aTextMesh == null) continue;
                if (aTextMesh.gameObject == null) continue;
                aTextMesh.color = new Color(aTextMesh.color.r, aTextMesh.color.g, aTextMesh.color.b, m_Alpha);
            }
            foreach (exSpriteBorder aExSpriteBorder in m_ExSpriteBorderSet)
            {
                if (aExSpriteBorder == null) continue;
                if (aExSpriteBorder.gameObject == null) continue;
                aExSpriteBorder.color = new Color(aExSpriteBorder.color.r, aExSpriteBorder.color.g, aExSpriteBorder.color.b, m_Alpha);
            }
            foreach (SpriteRenderer aSpriteRenderer in m_SpriteRendererSet)
            {
                if (aSpriteRenderer == null) continue;
                if (aSpriteRenderer.gameObject == null) continue;
                aSpriteRenderer.color = new Color(aSpriteRenderer.color.r, aSpriteRenderer.color.g, aSpriteRenderer.color.b, m_Alpha);
            }
            foreach (exSpriteFont aExSpriteFont in m_ExSpriteFontSet)
            {
                if (aExSpriteFont == null) continue;
                if (aExSpriteFont.gameObject == null) continue;
                aExSpriteFont.topColor = new Color(aExSpriteFont.topColor.r, aExSpriteFont.topColor.g, aExSpriteFont.topColor.b, m_Alpha);
                aExSpriteFont.botColor = new Color(aExSpriteFont.botColor.r, aExSpriteFont.botColor.g, aExSpriteFont.botColor.b, m_Alpha);
            }

            m_PreAlpha = m_Alpha;
        }

        /// <summary>
        /// Must run before OpenPopup: it hides both objects and records the background colour and
        /// the popup's parent.
        /// </summary>
        protected virtual void Init()
        {
            m_BackgroundSprite = m_background.GetComponent<SpriteRenderer>();
            m_BackgroundDefaultColor = m_BackgroundSprite.color;

            m_background.SetActive(false);
            m_popup.SetActive(false);

            m_PopupOrigin = m_popup.transform.parent;
        }

        private void InitColorSet()
        {
            // 一度リセットする
            m_ExSpriteSet.Clear();
            m_TextMeshSet.Clear();
            m_ExSpriteBorderSet.Clear();
            m_SpriteRendererSet.Clear();
            m_ExSpriteFontSet.Clear();

            // ポップアップの再起検索
            InitSetRecursively(m_popup.transform);
        }
        /// <summary>
        /// Recurses before checking a node, so deeper children are added first, and only m_popup's
        /// descendants are inspected, not m_popup itself. The first match in the order exSprite,
        /// exSpriteBorder, TextMesh, SpriteRenderer, exSpriteFont wins, so a node with a TextMesh
        /// and a SpriteRenderer joins only the TextMesh set.
        /// </summary>
        private void InitSetRecursively(Transform trans)
        {
            foreach (Transform aTrans in trans)
            {
                InitSetRecursively(aTrans);
                
                exSprite aExSprite = aTrans.GetComponent<exSprite>();
                if (aExSprite != null)
                {
                    m_ExSpriteSet.Add(aExSprite);
                    continue;
                }

                exSpriteBorder aExSpriteBorder = aTrans.GetComponent<exSpriteBorder>();
                if(aExSpriteBorder != null)
                {
                    m_ExSpriteBorderSet.Add(aExSpriteBorder);
                    continue;
                }

                TextMesh aTextMesh = aTrans.GetComponent<TextMesh>();
                if (aTextMesh != null)
                {
                    m_TextMeshSet.Add(aTextMesh);
                    continue;
                }

                SpriteRenderer aSpriteRenderer = aTrans.GetComponent<SpriteRenderer>();
                if (aSpriteRenderer != null)
                {
                    m_SpriteRendererSet.Add(aSpriteRenderer);
                    continue;
                }

                exSpriteFont aExSpriteFont = aTrans.GetComponent<exSpriteFont>();
                if (aExSpriteFont != null)
                {
                    m_ExSpriteFontSet.Add(aExSpriteFont);
                    continue;
                }
            }
        }

        /// <summary>
        /// Called by _ClosePopup after the close callback; empty here for subclasses to override.
        /// </summary>
        protected virtual void Reset () {

        }

        public void Close()
        {
            ClosePopup();
        }

        protected void OpenPopup()
        {
            OpenPopup(null);
        }

        protected void OpenPopup(Action callback)
        {
            m_OpenCallback = callback;
            m_popup.SetActive(true);

            gameObject.transform.localPosition = Vector3.back * 400;
            // Rebuilt on each open, so children added between opens also take the alpha.
            InitColorSet();

            m_background.SetActive(true);
            gameObject.animation.Play("PopupOpen");
            App.PlaySound("POPUP");

            // Stopping _ClosePopup keeps a close still in progress from hiding the popup after it
            // reopens; the coroutines are started by name so they can be stopped by name.
            StopCoroutine("_ClosePopup");
            StopCoroutine("_WaitOpenAnimation");
            StartCoroutine("_WaitOpenAnimation");
        }


        /// <summary>
        /// Waits at least one frame, then until PopupOpen stops, before running the open callback.
        /// </summary>
        protected IEnumerator _WaitOpenAnimation()
        {
            if (m_popup != null)
            {
                do
                {
                    yield return new WaitForEndOfFrame();
                } while (gameObject.animation.IsPlaying("PopupOpen"));
            }

            if (m_OpenCallback != null)
            {
                m_OpenCallback.Invoke();
            }

            // Setting m_PreAlpha to 0.9 makes the next Update see a difference from 1.0 and
            // rewrite full opacity on every cached renderer.
            m_Alpha = 1.0f;
            m_PreAlpha = 0.9f;

            yield break;
        }

        protected void ClosePopup()
        {
            ClosePopup(null);
        }

        /// <summary>
        /// Only the background hides at once; the popup object stays active until the clip finishes
        /// in _ClosePopup.
        /// </summary>
        protected void ClosePopup(Action callback)
        {
            m_CloseCallback = callback;

            gameObject.transform.localPosition = Vector3.back * 390;
            m_background.SetActive(false);
            gameObject.animation.Play("PopupClose");

            StartCoroutine("_ClosePopup");
        }


        /// <summary>
        /// Waits while any clip on the object plays, not only PopupClose, then hides the popup,
        /// runs the close callback and calls Reset, in that order.
        /// </summary>
        protected IEnumerator _ClosePopup()
        {
            while (gameObject.animation.isPlaying)
            {
                yield return null;
            }

            m_popup.SetActive(false);

            if (m_CloseCallback != null)
            {
                m_CloseCallback.Invoke();
            }
            Reset();
        }
    }
}
