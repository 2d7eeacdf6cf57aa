/*
 * Popup that shows a level before and after an operation, with an up arrow when the level rose and
 * a mark at max level. Init must run first: it stores the OK callback and sets up the slide
 * components on the Fade and Frame children, and Show, Hide and the OK handler all use what it
 * stored.
 */
using System;
using Tallafen.Common;
using UnityEngine;



namespace Tallafen.Units {
    public class CompoResultLevelPopup : MonoBehaviour {
        [SerializeField]
        private TextMesh m_BeforeLv;

        [SerializeField]
        private TextMesh m_AfterLvStay;

        [SerializeField]
        private TextMesh m_AfterLvUp;

        [SerializeField]
        private SpriteRenderer m_LvUpArrow;

        [SerializeField]
        private SpriteRenderer m_MaxLevel;

        private System.Action m_OKCallback;

        private SlideListItemBaseNonCollider m_FadeItem;
        private SlideListItemBaseNonCollider m_SlideItem;

        public CompoResultLevelPopup() {
        }

        /// <summary>
        /// Both children must exist, since a null from FindChild would make GetComponent throw. The
        /// fade item is set up only if it carries an exSpriteBorder, passing that sprite's current
        /// alpha. The object is active while wiring and hidden again until Show.
        /// </summary>
        public void Init( System.Action okCallback, Camera mainCamera ) {
            m_OKCallback = okCallback;

            gameObject.SetActive( true );

            m_FadeItem = base.transform.FindChild( "Fade" ).GetComponent< SlideListItemBaseNonCollider >();
            if ( m_FadeItem ) {
                exSpriteBorder fadeImage = m_FadeItem.GetComponent< exSpriteBorder >();
                if ( fadeImage ) {
                    Color origColor = fadeImage.color;
                    m_FadeItem.Init( null, m_FadeItem.transform.localPosition, 1, false, false, origColor.a, mainCamera );
                }
            }

            m_SlideItem = gameObject.transform.FindChild( "Frame" ).GetComponent< SlideListItemBaseNonCollider >();

            if ( m_SlideItem ) {
                m_SlideItem.Init( null,
                                  m_SlideItem.transform.localPosition, 1, false, true, 1, mainCamera );
            }

            gameObject.SetActive( false );
        }

        public void Show() {
            gameObject.SetActive( true );
            m_FadeItem.Show( true );
            m_SlideItem.Show( true );
        }

        /// <summary>
        /// The object is deactivated only when the frame's hide finishes, so it stays active
        /// through the animation.
        /// </summary>
        public void Hide( bool anim ) {
            m_FadeItem.Hide( anim );
            m_SlideItem.Hide( anim, () => {
                gameObject.SetActive( false );
            } );
        }

        /// <summary>
        /// A rise puts the after level on the up label with the arrow; an equal or lower level uses
        /// the stay label. The max mark shows when afterLv &gt;= maxLv, so 5 to 7 with max 7 shows
        /// the up label, the arrow and the mark.
        /// </summary>
        public void SetLevelBeforeAfter( int beforeLv, int afterLv, int maxLv ) {
            m_BeforeLv.text = beforeLv.ToString();

            if ( beforeLv < afterLv ) {
                m_AfterLvStay.gameObject.SetActive( false );
                m_AfterLvUp.gameObject.SetActive( true );
                m_LvUpArrow.gameObject.SetActive( true );

                m_AfterLvUp.text = afterLv.ToString();
            }
            else {
                m_AfterLvStay.gameObject.SetActive( true );
                m_AfterLvUp.gameObject.SetActive( false );
                m_LvUpArrow.gameObject.SetActive( false );

                m_AfterLvStay.text = afterLv.ToString();
            }

            if ( afterLv >= maxLv ) {
                m_MaxLevel.gameObject.SetActive( true );
            }
            else {
                m_MaxLevel.gameObject.SetActive( false );
            }
        }

        public void OnTouchCompoResultLevelOK() {
            m_OKCallback();
        }
    }

}
