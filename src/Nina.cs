/*
 * Drives the character sprite that the player taps. It swaps the sprite image by name from its
 * atlas and forwards touches to the NinaTalk that owns it. Init must run before any other call,
 * because it stores that NinaTalk, the sprite and the atlas. A touch start marks the frame with
 * NinaTalk.OnLock and plays the open animation, and a touch end queues the close animation. A tap
 * advances the talk and plays a sound at most once every 0.3 seconds.
 */
using UnityEngine;
using Tallafen.Farm;


namespace Tallafen.Farm
{
    /// <summary>
    /// Nina.cs
    /// ニーナの制御
    /// 
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class Nina : global::Tallafen.Common.EventListener
    {
        const float m_Interval = 0.3f;

        NinaTalk m_NinaTalk;
        exSprite m_Sprite;
        exAtlas m_Atlas;
        /// <summary>
        /// Seconds left before another tap is accepted; it counts down in Update and is set to the
        /// interval after each accepted tap.
        /// </summary>
        float m_Timer;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="ninaTalk"></param>
        public void Init(NinaTalk ninaTalk)
        {
            m_NinaTalk = ninaTalk;
            m_Sprite = GetComponent<exSprite>();
            m_Atlas = m_Sprite.atlas;
        }

        /// <summary>
        /// 画像をセットする
        /// </summary>
        /// <param name="name"></param>
        public void SetImage(string name)
        {
            // Looks up the frame index by name in the atlas the sprite had when Init ran.
            m_Sprite.SetSprite(m_Atlas, m_Atlas.GetIndexByName(name), false);
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        private void Update()
        {
            if (m_Timer > 0)
            {
                m_Timer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// タッチ開始時のアクション
        /// </summary>
        /// <param name="mPos"></param>
        public override void OnTouchStart(global::Tallafen.Common.EventDispatcher.MousePosition mPos)
        {
            m_NinaTalk.OnLock();
            // Stopping first restarts the open animation even if the close animation is still
            // playing.
            animation.Stop();
            animation.Play("NinaOpen");
        }

        /// <summary>
        /// タッチ移動時のアクション
        /// </summary>
        /// <param name="mPos"></param>
        public override void OnTouchMove(global::Tallafen.Common.EventDispatcher.MousePosition mPos)
        {
        }

        /// <summary>
        /// タッチ終了時のアクション
        /// </summary>
        /// <param name="mPos"></param>
        public override void OnTouchEnd(global::Tallafen.Common.EventDispatcher.MousePosition mPos)
        {
            // PlayQueued waits for the open animation to finish before the close animation plays.
            animation.PlayQueued("NinaClose");
        }

        /// <summary>
        /// 押下アクション
        /// </summary>
        /// <param name="mPos"></param>
        public override void OnTouch(global::Tallafen.Common.EventDispatcher.MousePosition mPos)
        {
            if (m_Timer > 0)
            {
                return;
            }
            m_NinaTalk.OnTouch();
            App.PlaySound("OK", 1f, false);
            m_Timer = m_Interval;
        }
    }
}
