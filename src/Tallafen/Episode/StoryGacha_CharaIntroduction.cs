/*
 * Plays the character introduction stage of the story gacha, one character at a time, with numbers
 * starting at 1. Init must run before Play: it reads each character's optional JSON placement for
 * the whole-body and bust-up images into two maps. Play activates the object and shows character
 * 1. PlayAnimation loads that character's sprites, applies the stored placement, picks one of two
 * legacy animation clips and enables that character's numbered effects, and Update moves on
 * whenever the clip stops. IsPlaying becomes false once the number passes the count given to Init.
 */
namespace Tallafen.Episode
{
    using System.Collections.Generic;
    using UnityEngine;

    public class StoryGacha_CharaIntroduction : MonoBehaviour
    {
        [SerializeField] private int m_StoryGachaId;
        [SerializeField] private int m_CurrentCharaNumber;
        [SerializeField] private int m_MaxCharaNumber;
        [SerializeField] private bool m_IsStartAnimation;
        [SerializeField] private bool m_IsEndAnimation;
        [SerializeField] private AnimationClip m_AnimationPattern1;
        [SerializeField] private AnimationClip m_AnimationPattern2;
        [SerializeField] private SpriteRenderer m_BustUpRenderer;
        [SerializeField] private SpriteRenderer m_WholeBodyRenderer;
        [SerializeField] private SpriteRenderer m_EnglishNameRenderer;
        [SerializeField] private SpriteRenderer m_JapaneseNameRenderer;
        [SerializeField] private SpriteRenderer m_WordRenderer;
        [SerializeField] private SpriteRenderer m_VoiceActorRenderer;
        private Vector3 m_DefaultWordPosition;
        /// <summary>
        /// Both maps are keyed by 1-based character number. A character without an entry keeps
        /// whatever transform its renderer already has.
        /// </summary>
        private Dictionary<int, PositionData> m_WholeBodyPositionDataMap = new Dictionary<int, PositionData>();
        private Dictionary<int, PositionData> m_BustUpPositionDataMap = new Dictionary<int, PositionData>();

        /// <summary>
        /// Local position, Euler angles and a uniform scale applied to one image renderer.
        /// </summary>
        private class PositionData
        {
            public Vector3 localPosition = Vector3.zero;
            public Vector3 localEulerAngles = (Vector3.up * 180);
            public float size;

            public PositionData(Vector3 p, Vector3 e, float s)
            {
                localPosition = p;
                localEulerAngles = e;
                size = s;
            }
        }

        /// <summary>
        /// The object starts hidden and without effects until Play. The word renderer's position is
        /// cached so that PlayAnimation can always offset from it.
        /// </summary>
        private void Awake()
        {
            gameObject.SetActive(false);

            m_DefaultWordPosition = m_WordRenderer.transform.localPosition;

            SetDisableAllEffect();
        }

        /// <summary>
        /// Resets the counters and loads one JSON asset for each character from 1 to
        /// numberOfCharacters. With 3 characters it reads assets 1, 2 and 3.
        /// </summary>
        public void Init(int storyGachaId, int numberOfCharacters)
        {
            m_StoryGachaId = storyGachaId;
            m_CurrentCharaNumber = 1;
            m_MaxCharaNumber = numberOfCharacters;
            m_IsStartAnimation = false;
            m_IsEndAnimation = false;

            // キャラクタの数だけmapに記憶.
            for (int i = 1; i < numberOfCharacters + 1; i++)
            {
                TextAsset textAsset = AstHelper.LoadFromStoryGachaAsTextAsset(Ast.StoryGacha, storyGachaId, i);
                // A missing asset or a missing "introduction" key only leaves that character out
                // of the maps; the other characters still load.
                if (textAsset == null)
                {
                    continue;
                }

                JSONInStream stream = new JSONInStream(textAsset.text);
                if (!stream.Has("introduction"))
                {
                    continue;
                }

                stream.Start("introduction");  // start introduction{

                // 全身の設定を読み込む
                SetPositionDataMapByJSON(i, stream, true);

                // バストアップの設定を読み込む
                SetPositionDataMapByJSON(i, stream, false);
            }
        }

        /// <summary>
        /// Every value falls back to a default when its key is absent: "0,0,0" for position,
        /// "0,180,0" for angles and 0.00062 for size. For example, an introduction that has only
        /// "bust-size" still gets an entry for both images, and only the bust-up size differs from
        /// the defaults.
        /// </summary>
        private void SetPositionDataMapByJSON(int charaNumber, JSONInStream inStream, bool isWholeBody)
        {
            string positionStr = "0,0,0";
            string positionKey = isWholeBody ? "whole-localPosition" : "bust-localPosition";
            if (inStream.Has(positionKey))
            {
                inStream.Content(positionKey, out positionStr);
            }

            string eularAngleStr = "0,180,0";
            string eularAngleKey = isWholeBody ? "whole-localEulerAngles" : "bust-localEulerAngles";
            if (inStream.Has(eularAngleKey))
            {
              inStream.Content(eularAngleKey, out eularAngleStr);
            }

            float size = isWholeBody ? 0.00062f : 0.00062f;
            string sizeKey = isWholeBody ? "whole-size" : "bust-size";
            if (inStream.Has(sizeKey))
            {
              inStream.Content(sizeKey, out size);
            }

            // A later call for the same character number overwrites that number's earlier entry.
            if (isWholeBody)
            {
                m_WholeBodyPositionDataMap[charaNumber] = new PositionData(
                        StoryGacha_Ending.ConvertToVector3(positionStr),
                        StoryGacha_Ending.ConvertToVector3(eularAngleStr),
                        size);
            }
            else
            {
                m_BustUpPositionDataMap[charaNumber] = new PositionData(
                        StoryGacha_Ending.ConvertToVector3(positionStr),
                        StoryGacha_Ending.ConvertToVector3(eularAngleStr),
                        size);
            }
        }


        /// <summary>
        /// Setting the start flag lets Update begin watching the animation from the next frame.
        /// </summary>
        public void Play()
        {
            gameObject.SetActive(true);

            // to play animation.
            m_IsStartAnimation = true;
            PlayAnimation();
        }

        /// <summary>
        /// Shows the character at m_CurrentCharaNumber and is called once by Play and then again by
        /// Update for each following character.
        /// </summary>
        private void PlayAnimation()
        {
            SetSprite(m_BustUpRenderer, AstHelper.StoryGachaType.BustUp, new Vector2(0.5f, 0.5f));
            SetSprite(m_WholeBodyRenderer, AstHelper.StoryGachaType.WholeBody, new Vector2(0.5f, 0.5f));
            SetSprite(m_EnglishNameRenderer, AstHelper.StoryGachaType.EnglishName, new Vector2(1f, 0f));
            SetSprite(m_JapaneseNameRenderer, AstHelper.StoryGachaType.JapaneseName, new Vector2(1f, 0f));
            SetSprite(m_WordRenderer, AstHelper.StoryGachaType.Word, new Vector2(0f, 0f));
            SetSprite(m_VoiceActorRenderer, AstHelper.StoryGachaType.VoiceActor, new Vector2(0f, 0.5f));

            // Voice actor is none, then shift the word-renderer down from its default position.
            Vector3 wordPosition = m_DefaultWordPosition;
            if (!m_VoiceActorRenderer.gameObject.activeSelf)
            {
                wordPosition.y -= 0.07f;
            }
            m_WordRenderer.transform.localPosition = wordPosition;

            // Placement from Init overrides the prefab's transform only for characters that have
            // data.
            if (m_WholeBodyPositionDataMap.ContainsKey(m_CurrentCharaNumber)) {
                PositionData data = m_WholeBodyPositionDataMap[m_CurrentCharaNumber];
                m_WholeBodyRenderer.transform.localPosition = data.localPosition;
                m_WholeBodyRenderer.transform.localEulerAngles = data.localEulerAngles;
                m_WholeBodyRenderer.transform.localScale = Vector3.one * data.size;
            }

            if (m_BustUpPositionDataMap.ContainsKey(m_CurrentCharaNumber)) {
                PositionData data = m_BustUpPositionDataMap[m_CurrentCharaNumber];
                m_BustUpRenderer.transform.localPosition = data.localPosition;
                m_BustUpRenderer.transform.localEulerAngles = data.localEulerAngles;
                m_BustUpRenderer.transform.localScale = Vector3.one * data.size;
            }

            // Odd-numbered characters use pattern 1 and even-numbered ones pattern 2, so
            // characters 1, 2 and 3 get patterns 1, 2 and 1.
            if (m_CurrentCharaNumber % 2 == 0)
            {
                animation.Play(m_AnimationPattern2.name);
            }
            else
            {
                animation.Play(m_AnimationPattern1.name);
            }

            // Effects are all switched off first, so only the current character's effects show.
            // For character 2 the paths become "Particles/Particle (2)", "Backgrounds/Background
            // (2)" and "Impacts/Impact (2)".
            SetDisableAllEffect();
            SetEnableEffect("Particles/Particle ({0})");
            SetEnableEffect("Backgrounds/Background ({0})");
            SetEnableEffect("Impacts/Impact ({0})");
        }

        /// <summary>
        /// Each renderer is shown only when its texture loads, and the whole texture becomes one
        /// sprite at one pixel per unit. The pivot anchors it: (1,0) is the bottom-right corner,
        /// (0,0) the bottom-left corner and (0,0.5) the middle of the left edge.
        /// </summary>
        void SetSprite(SpriteRenderer renderer, AstHelper.StoryGachaType type, Vector2 pivot)
        {
            Texture2D tex = AstHelper.LoadFromStoryGachaAsTexture2D(Ast.StoryGacha, m_StoryGachaId, m_CurrentCharaNumber, type);
            if (tex == null)
            {
                renderer.gameObject.SetActive(false);
                return;
            }
            renderer.gameObject.SetActive(true);
            Rect r = new Rect(0, 0, tex.width, tex.height);
            renderer.sprite = Sprite.Create(tex, r, pivot, 1f);
        }

        /// <summary>
        /// The character number fills the {0} placeholder, and a path with no matching child is
        /// skipped.
        /// </summary>
        void SetEnableEffect(string effectPath)
        {
            Transform effect = transform.FindChild(string.Format(effectPath, m_CurrentCharaNumber));
            if (effect != null)
            {
                effect.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Deactivates every child of the three effect groups.
        /// </summary>
        void SetDisableAllEffect()
        {
            string[] paths = { "Particles", "Backgrounds", "Impacts" };
            foreach (string path in paths)
            {
                Transform parent = transform.FindChild(path);
                foreach (Transform child in parent)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Plays the current character's voice clip at volume 1 if one loads, and otherwise does
        /// nothing.
        /// </summary>
        void OnPlayVoice()
        {
            AudioClip clip = AstHelper.LoadFromStoryGachaAsVoice(Ast.StoryGacha, m_StoryGachaId, m_CurrentCharaNumber);
            if (clip != null)
            {
                App.PlayAudioClip(clip, 1);
            }
        }

        /// <summary>
        /// Nothing happens until Play. Each time the clip stops, the next character starts in the
        /// same frame. With 3 characters, the end of the third clip takes the number to 4, which is
        /// greater than 3, so the end flag is set.
        /// </summary>
        void Update()
        {
            if (!m_IsStartAnimation)
            {
                return;
            }
            if (!animation.isPlaying)
            {
                // next.
                m_CurrentCharaNumber += 1;
                if (m_CurrentCharaNumber > m_MaxCharaNumber)
                {
                    m_IsEndAnimation = true;
                }
                else
                {
                    PlayAnimation();
                }
            }
        }

        /// <summary>
        /// Returns true from Init until the last character's clip stops, including before Play is
        /// called.
        /// </summary>
        public bool IsPlaying()
        {
            return !m_IsEndAnimation;
        }

        /// <summary>
        /// Hiding the object also stops this component's Update.
        /// </summary>
        public void OnEnd()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Does nothing here; the player calls it together with the other stages' OnSkip when a
        /// skip starts.
        /// </summary>
        public void OnSkip()
        {
        }
    }
}
