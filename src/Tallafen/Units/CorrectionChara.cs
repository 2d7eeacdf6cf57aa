/*
 * Drives one character figure in a detail view. Show loads the full body sprite and then the
 * bust-up through CharaManager, keeping the view's loading indicator on until that chain ends, and
 * sets Animator flags for visibility and slide direction. Init must supply the
 * CorrectionDetailView before Show is called, because Show calls into it.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
    public class CorrectionChara : MonoBehaviour 
    {
        public enum Side
        {
            TO_LEFT,
            TO_RIGHT
        }

        [SerializeField]
        private SpriteRenderer m_mainImg;
        [SerializeField]
        private SpriteRenderer m_bustupImg;

        public bool isPlaying { get; private set; }

        private CorrectionDetailView m_CorrectionDetailView;

        public void Init(CorrectionDetailView detailView)
        {
            m_CorrectionDetailView = detailView;
        }

        private Animator m_anim;
        /// <summary>
        /// Fetches the Animator on first access and caches it for later calls.
        /// </summary>
        private Animator animator
        {
            get
            {
                if (m_anim == null)
                {
                    m_anim = GetComponent<Animator>();
                }
                return m_anim;
            }
        }

        public void Show(int cIId, Side side, bool voiceFieldVisible)
        {
            m_mainImg.gameObject.SetActive(true);
            // ロード中はインジケータを表示
            m_CorrectionDetailView.LoadingIndicatorActive(true);

            // Clearing both sprites first means the null check in the callback reflects only this
            // load, not the previous character.
            m_mainImg.sprite = null;
            m_bustupImg.sprite = null;
            // If the body sprite comes back null, the bust-up load is skipped, and the else branch
            // hides the indicator and sets the voice field instead.
            CharaManager.I.LoadCharaBodySprite(cIId, m_mainImg, delegate(Sprite Sprite) {
                if (m_mainImg.sprite != null)
                {
                    // Example: a body texture 400 pixels high gives a local Y of -194 + 200 = 6.
                    TransformWrapper.SetLocalPositionY(m_mainImg.transform, -194 + m_mainImg.sprite.textureRect.height / 2);
                    m_bustupImg.gameObject.SetActive(true);
                    // 全体キャラの次はバストアップキャラのロード
                    CharaManager.I.LoadCharaBustUpSprite(cIId, m_bustupImg, delegate(Sprite obj) {
                        m_bustupImg.gameObject.SetActive(true);
                        // インジケータを非表示
                        m_CorrectionDetailView.LoadingIndicatorActive(false);
                        // 声ボタンの表示を設定
                        m_CorrectionDetailView.VoiceFieldVisible(voiceFieldVisible);
                    });
                }
                else
                {
                    // インジケータを非表示
                    m_CorrectionDetailView.LoadingIndicatorActive(false);
                    // 声ボタンの表示を設定
                    m_CorrectionDetailView.VoiceFieldVisible(voiceFieldVisible);
                }
            });

            // These flags are set at once, without waiting for either sprite to finish loading.
            animator.SetBool("isShow", true);
            if (side == Side.TO_LEFT)
            {
                animator.SetBool("toLeft", true);
            }
            else
            {
                animator.SetBool("toLeft", false);
            }
        }

        public void Hide(Side side)
        {
            animator.SetBool("isShow", false);
            if (side == Side.TO_LEFT)
            {
                animator.SetBool("toLeft", true);
            }
            else
            {
                animator.SetBool("toLeft", false);
            }
        }

        public void SelfDestroy()
        {
            SetIsPlayingFalse();
        }

        public void SetIsPlayingTrue()
        {
            isPlaying = true;
        }

        public void SetIsPlayingFalse()
        {
            isPlaying = false;
        }
    }
}
