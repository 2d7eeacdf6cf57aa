/*
 * Ready marker sprite. Init caches the transform and renderer, makes the sprite transparent and
 * hides it. Show activates it and fades alpha from 0 to 1 over 0.5 seconds with iTween. Hide
 * resets alpha to 0 and deactivates it. Init must run before Show or Hide.
 */
using UnityEngine;

namespace Tallafen.Quest.Coop {
    public class CoopCharaReadyView_Prepare : MonoBehaviour {
        public Transform CachedTrans { get; private set; }
        SpriteRenderer m_Sprite;

        /// <summary>
        /// Follows the active flag, not the alpha, so it is true from the moment Show starts.
        /// </summary>
        public bool IsShowing { get { return gameObject.activeSelf; } }

        public void Init() {
            CachedTrans = transform;
            m_Sprite = GetComponent<SpriteRenderer>();

            var t_color = Color.white;
            t_color.a = 0;
            m_Sprite.color = t_color;

            gameObject.SetActive( false );
        }

        public void Show() {
            gameObject.SetActive( true );

            iTween.ValueTo( gameObject, iTween.Hash( "from", 0f, "to", 1f, "time", 0.5f, "easetype", iTween.EaseType.linear,
                                                     "onupdate", "OnUpdate_Show" ) );

        }

        public void Hide() {
            var t_color = Color.white;
            t_color.a = 0;
            m_Sprite.color = t_color;

            gameObject.SetActive( false );
        }

        /// <summary>
        /// iTween calls this by its name given in onupdate. val rises linearly, for example 0.5 at
        /// 0.25 seconds.
        /// </summary>
        void OnUpdate_Show( float val ) {
            var t_color = Color.white;
            t_color.a = val;
            m_Sprite.color = t_color;
        }
    }
}
