/*
 * Slows a unit to half speed for 25 battle turns and then restores its speed. OnInit must set the
 * unit before OnEnter; OnTurn is polled each turn and calls OnExit once the span has passed.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Battle
{
    public class Curse : MonoBehaviour
    {
        private BattleController m_battleController;
        private bool m_IsPlaying = false;
        private int m_StartTurn;
        private Unit m_Unit;
        private float m_StartSpeed = 1;

        public BattleController battleController
        {
            get
            {
                if(m_battleController == null)
                {
                    // Looked up once by object name and cached.
                    m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
                }
                return m_battleController;
            }
        }

        public float SpeedRate
        {
            get { return m_IsPlaying ? 0.5f : 1; }
        }

        public bool IsInitialized
        {
            get { return m_Unit != null; }
        }

        public void OnInit(Unit u)
        {
            m_Unit = u;
        }

        public void OnEnter()
        {
            if (m_IsPlaying) { return; }
            
            if (!MathUtil.Lucky(100, 100)) { return; }

            m_StartTurn = battleController.turn;
            // The flag is set before SpeedRate is read, so the saved speed is multiplied by 0.5
            // rather than 1.
            m_IsPlaying = true;
            m_StartSpeed = m_Unit.unitModel.Speed;
            m_Unit.unitModel.Speed = m_StartSpeed * SpeedRate;
        }

        public void OnTurn()
        {
            if (!m_IsPlaying) { return; }

            // A curse started on turn 10 ends on turn 35.
            if (battleController.turn < m_StartTurn + 25) { return; }

            OnExit();
        }

        public void OnExit()
        {
            // Returning here keeps an exit without a matching entry from setting speed to the
            // initial default of 1.
            if (!m_IsPlaying) { return; }

            m_IsPlaying = false;
            m_Unit.unitModel.Speed = m_StartSpeed;
        }
    }
}
