/*
 * Drives a touchable popup button: a touch start plays TouchStart and shows the on sprite, a touch
 * end queues TouchEnd and restores the off sprite, and a completed touch plays a sound picked from
 * the object's name unless useSound is set.
 */
using System.Collections.Generic;
using UnityEngine;

// ポップアップに付いてくるボタンを扱う
namespace Tallafen.Common
{
    [RequireComponent (typeof(Animation))]
    public class PopupButton : EventListener
    {
        [SerializeField]
        private bool useAnimation = true;
        [SerializeField]
        private bool useSound = false;
        [SerializeField]
        private int m_soundId = 0;
        [SerializeField]
        private bool useHighlight = true;

        [SerializeField]
        private Sprite m_offSprite;
        [SerializeField]
        private Sprite m_onSprite;

        private const string DefaultSoundTag_OK = "OK";
        private const string DefaultSoundTag_NG = "NG";

        void Awake()
        {
        }

        /// <summary>
        /// Restores unit scale each time the button is enabled, whatever scale it had when last
        /// disabled.
        /// </summary>
        void OnEnable()
        {
            transform.localScale = Vector3.one;
        }

        #region マウス、キー操作
        public override void OnTouchStart (EventDispatcher.MousePosition mPos)
        {
            if (useAnimation)
            {
                // Stopping first makes a repeated press restart TouchStart from its first frame.
                animation.Stop();
                animation.Play("TouchStart");
            }
            // The highlight casts the renderer to SpriteRenderer, so the object needs one while
            // this is on.
            if (useHighlight)
            {
                ((SpriteRenderer)renderer).sprite = m_onSprite;
            }
        }

        public override void OnTouchMove (EventDispatcher.MousePosition mPos)
        {

        }

        public override void OnTouchEnd (EventDispatcher.MousePosition mPos)
        {
            if (useAnimation)
            {
                // Queued, so TouchEnd starts only after TouchStart finishes.
                animation.PlayQueued("TouchEnd");
            }
            if (useHighlight)
            {
                ((SpriteRenderer)renderer).sprite = m_offSprite;
            }
        }

        public override void OnTouch (EventDispatcher.MousePosition mPos)
        {
            int SOUND_SELECT = 1;
            if (useSound)
            {
                // With useSound set, the fixed id 1 goes to App.PlaySound's integer form.
                App.PlaySound(SOUND_SELECT);
            }
            else
            {
                // Without useSound the name picks the tag: a button named Yes plays OK, one named
                // CancelButton plays NG, and an unlisted name such as Back falls back to OK.
                switch (gameObject.name)
                {
                    case "Ok":
                    case "OkButton":
                    case "Yes":
                    case "Close":
                    case "Button2(Right)":
                    case "Button1(Center)":
                    case DefaultSoundTag_OK:
                        App.PlaySound(DefaultSoundTag_OK);
                        break;

                    case "No":
                    case "CancelButton":
                    case "Button1(Left)":
                    case DefaultSoundTag_NG:
                        App.PlaySound(DefaultSoundTag_NG);
                        break;

                    default:
                        App.PlaySound(DefaultSoundTag_OK);
                        break;
                }
            }
        }
        #endregion

        private static Dictionary<string, int> cls;
    }
}
