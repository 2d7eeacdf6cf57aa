/*
 * Popup that reports a skill's level and exp gauge before and after an operation, then animates
 * the gauge once the frame has slid in. Init wires the Fade and Frame children the same way the
 * level popup does and must run first. SetSkillLevelBeforeAfter stores the before and after values
 * and draws the starting gauge. Show then passes _ExpUpAnimation as the slide-in callback, which
 * runs the gauge up to the after value, wrapping once per level gained.
 */
using System;
using System.Linq;
using Tallafen.Common;
using UnityEngine;



namespace Tallafen.Units {
    public class CompoResultSkillPopup : MonoBehaviour {
        [SerializeField]
        private TextMesh m_SkillName;

        [SerializeField]
        private TextMesh m_BeforeSkillLv;

        [SerializeField]
        private TextMesh m_AfterSkillLvStay;

        [SerializeField]
        private TextMesh m_AfterSkillLvUp;

        [SerializeField]
        private SpriteRenderer m_SkillLvUpArrow;

        [SerializeField]
        private SpriteRenderer m_MaxLevelIcon;

        [SerializeField]
        private exSpriteFont m_SkillExpText;

        [SerializeField]
        private exSpriteBorder m_SkillExpMeter;

        private System.Action m_OKCallback;

        private SlideListItemBaseNonCollider m_FadeItem;
        private SlideListItemBaseNonCollider m_SlideItem;

        private int m_BeforeSkillLvValue;
        private int m_AfterSkillLvValue;
        private float m_BeforeExpPer;
        private float m_AfterExpPer;

        public CompoResultSkillPopup() {
        }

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

        /// <summary>
        /// _ExpUpAnimation starts only when the frame's show completes and reads the stored values,
        /// so SetSkillLevelBeforeAfter must be called before Show.
        /// </summary>
        public void Show() {
            gameObject.SetActive( true );
            m_FadeItem.Show( true );
            m_SlideItem.Show( true, _ExpUpAnimation );
        }

        public void Hide( bool anim ) {
            m_FadeItem.Hide( anim );
            m_SlideItem.Hide( anim, () => {
                gameObject.SetActive( false );
            } );
        }

        public void SetSkillName( string name ) {
            m_SkillName.text = name;
        }

        /// <summary>
        /// Exp values are fractions of a level from 0 to 1. The meter is 128 units wide at 100% and
        /// is hidden below 10%, and the label truncates: 0.357 gives width 45 and "35%".
        /// </summary>
        public void SetSkillLevelBeforeAfter( int beforeLv, int afterLv,
                                              double beforeExpPer, double afterExpPer,
                                              int maxLv ) {
            m_BeforeSkillLvValue = beforeLv;
            m_AfterSkillLvValue = afterLv;
            m_BeforeExpPer = (float)beforeExpPer;
            m_AfterExpPer = (float)afterExpPer;

            m_BeforeSkillLv.text = "Lv." + beforeLv.ToString();

            if ( beforeLv < afterLv ) {
                m_AfterSkillLvStay.gameObject.SetActive( false );
                m_AfterSkillLvUp.gameObject.SetActive( true );
                m_SkillLvUpArrow.gameObject.SetActive( true );

                m_AfterSkillLvUp.text = "Lv." + afterLv.ToString();
            }
            else {
                m_AfterSkillLvStay.gameObject.SetActive( true );
                m_AfterSkillLvUp.gameObject.SetActive( false );
                m_SkillLvUpArrow.gameObject.SetActive( false );

                m_AfterSkillLvStay.text = "Lv." + afterLv.ToString();
            }

            int percentage = (int)( beforeExpPer * 100 );

            if ( beforeExpPer < 0.10f ) {
                m_SkillExpMeter.gameObject.SetActive( false);
            }
            else {
                m_SkillExpMeter.gameObject.SetActive( true );
            }
            m_SkillExpMeter.width = (int)( 128 * beforeExpPer );
            m_SkillExpText.text = percentage.ToString() + "%";

            if ( afterLv >= maxLv ) {
                m_MaxLevelIcon.gameObject.SetActive( true );
            }
            else {
                m_MaxLevelIcon.gameObject.SetActive( false );
            }
        }

        public void OnTouchCompoResultSkillOK() {
            m_OKCallback();
        }

        /// <summary>
        /// Each level gained adds 1 to the target, so the tween runs across whole gauges, and the
        /// update drops the integer part to show only the current gauge's fraction. With 0.6
        /// before, 0.2 after and a rise from 3 to 4, the tween runs linearly from 0.6 to 1.2 over 1
        /// s; at val 1.15 the gauge shows 15% at width 19.
        /// </summary>
        public void _ExpUpAnimation() {
            float beforeValue = m_BeforeExpPer;
            float afterValue = m_AfterExpPer;

            if ( m_AfterSkillLvValue > m_BeforeSkillLvValue ) {
                afterValue += ( 1 * ( m_AfterSkillLvValue - m_BeforeSkillLvValue ) );
            }

            // Stops any tween still running on this object, so repeated Show calls do not stack
            // gauge animations.
            iTween.Stop( gameObject );

            iTween.ValueTo(
                gameObject,
                iTween.Hash(
                    "from",
                    beforeValue,
                    "to",
                    afterValue,
                    "time",
                    1.0f,
                    "easetype",
                    iTween.EaseType.linear,

                    "onupdate",
                    ( Action< float > )( ( float val ) => {
                        int intValue = (int)val;
                        if ( intValue > 0 ) {
                            val -= ( 1 * intValue );
                        }

                        int percentage = (int)( val * 100 );

                        if ( val < 0.10f ) {
                            m_SkillExpMeter.gameObject.SetActive( false );
                        }
                        else {
                            m_SkillExpMeter.gameObject.SetActive( true );
                        }
                        m_SkillExpMeter.width = (int)( 128 * val );
                        m_SkillExpText.text = percentage.ToString() + "%";
                    } )
                )
            );
        }

    }

}
