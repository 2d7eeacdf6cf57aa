/*
 * Placeholder shown while a partner slot is empty. Every frame it turns a loading sprite, and
 * while its object is active it adds zero to three dots to the waiting text, one step every half
 * second. Passing Init an empty or null text keeps the built-in one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Quest.Coop {
    public class CoopCharaReadyView_PartnerDeck_None : MonoBehaviour {
        [SerializeField]
        UnityEngine.TextMesh m_WaitingText;

        [SerializeField]
        UnityEngine.SpriteRenderer m_LodingSprite;

        string m_DefaultText = "参加受付中";

        public void Init(string defaultText = "") {
            if (!string.IsNullOrEmpty(defaultText)) {
                m_DefaultText = defaultText;
            }
            gameObject.SetActive(false);
        }

        public void Show() {
            gameObject.SetActive( true );


            StartCoroutine( StartWatingTextAnim() );
        }

        public void Hide() {

            StopCoroutine( StartWatingTextAnim() );
            gameObject.SetActive( false );
        }

        void Update() {
            // Turns 2 degrees about Z each frame, so the speed follows the frame rate.
            m_LodingSprite.transform.Rotate( 0, 0, -2 );
        }

        IEnumerator StartWatingTextAnim() {
            int t_count = 0;
            // The loop ends once the object is no longer active.
            while( gameObject.activeSelf ) {

                string t_dots = string.Empty;

                for( int i = 0; i < t_count; i++ ) {
                    t_dots += ".";
                }

                m_WaitingText.text = m_DefaultText + t_dots;

                yield return new WaitForSeconds( 0.5f );

                t_count++;

                // The count goes 0, 1, 2, 3 and then back to 0, so the text gets no dot, then one,
                // two and three dots.
                if( 4 <= t_count ) {
                    t_count = 0;
                }
            }
        }
    }
}
