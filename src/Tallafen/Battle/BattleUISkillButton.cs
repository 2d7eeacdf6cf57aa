/*
 * Skill button with a turn-based cooldown. ResetTimer locks it for 50 turns, and ExecuteTurn
 * counts down one turn at each turn end, showing ceil(turns × 0.2). Show and Hide swap the sprite,
 * collider and effect. At zero it plays a ready sound once and is enabled only when exactly one
 * follow unit exists and can use its skill.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle
{
    public class BattleUISkillButton : MonoBehaviour
    {
        Collider m_collider;

        [SerializeField]
        SpriteRenderer m_image;

        [SerializeField]
        GameObject m_effect;

        [SerializeField]
        Sprite m_on;

        [SerializeField]
        Sprite m_off;

        [SerializeField]
        exSpriteFont m_timeText;

        [SerializeField]
        GameObject m_timeBG;

        /// <summary>
        /// Starts at -1, so turn ends before any ResetTimer take the ready branch.
        /// </summary>
        int m_inactiveTurnCnt = -1;
        bool isActive = false;
        bool m_seFlag = false;

        public void Init()
        {
            isActive = true;
            gameObject.SetActive( true );
            m_collider = gameObject.GetComponent<Collider>();
            m_timeText.text = string.Empty;
            m_timeBG.SetActive( false );
            // isActive is set true first so that this Hide really switches to the off state.
            Hide();
        }

        // ターン終了時に呼ばれる
        public void ExecuteTurn()
        {
            m_inactiveTurnCnt--;
            if( m_inactiveTurnCnt <= 0 )
            {
                m_timeText.text = string.Empty;
                m_timeBG.SetActive( false );
                if( m_seFlag )
                {
                    App.PlaySound( "BATTLE_COMBINE_CHARA_SELECT", 1.0f, false );
                    m_seFlag = false;
                }

                if( Unit.currentFollowUnits.Count == 1 &&
                    Unit.currentFollowUnits[0].CanSkill() )
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
            else
            {
                // For example, 49 turns left gives ceil(9.8) = 10; the text and its animation
                // change only when the number does.
                var time = Mathf.CeilToInt( m_inactiveTurnCnt * 0.2f ).ToString();
                if( m_timeText.text != time )
                {
                    ChangeTimeText( time );
                }
                Hide();
            }
        }

        public void ResetTimer()
        {
            m_inactiveTurnCnt = Mathf.FloorToInt( 50f );
            m_timeBG.SetActive( true );
            m_seFlag = true;
        }

        void ChangeTimeText( string nextTime )
        {
            m_timeText.text = nextTime;
            m_timeText.animation.Play( "timer_skill_count" );
        }

        public void Show()
        {
            // Refuses while the cooldown is running, whatever the unit state.
            if( m_inactiveTurnCnt > 0 )
            {
                return;
            }

            if( !isActive )
            {
                m_image.sprite = m_on;
                m_collider.enabled = true;
                isActive = true;
                m_effect.SetActive( true );
            }
        }

        public void Hide()
        {
            if( !isActive )
            {
                return;
            }
            isActive = false;

            m_image.sprite = m_off;
            m_collider.enabled = false;
            m_effect.SetActive( false );
        }
    }
} // Tallafen.Battle
