/*
 * Tracks damage over time for one unit. OnEnter may arm it with a damage value; GetDamage then
 * returns a tenth of that value once every 5 battle turns, for up to 5 ticks, and ends on the next
 * call. OnExit resets the counters so a later OnEnter can start again.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle
{
	public class SlipDamage
	{
		private const int DAMAGE_COUNT = 5;
		//
		private BattleController m_battleController;

		public BattleController battleController
		{
			get
			{
				if (m_battleController == null)
				{
					// Looked up once by GameObject name and cached for later calls.
					m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
				}
				return m_battleController;
			}
		} // battleController

		//
		private bool m_IsPlaying = false;
		//
		private int m_BeforeTurn = 0;
		//
		private Unit m_Unit = null;
		//
		private float m_Value = 0;
		//
		private int m_Count = 0;
		// 初回かどうか.
		private bool m_IsFirst = true;

		//
		public bool IsInitialized
		{
			get { return m_Unit != null; }
		}

		//
		public void OnInit(Unit u)
		{
			m_Unit = u;
		}

		//
		public void OnEnter(float damage)
		{
			// An effect already running is not restarted or overwritten.
			if (m_IsPlaying)
			{
				return;
			}

			// should-flag.
			if (!MathUtil.Lucky(10, 100))
			{
				return;
			}

			// The current turn is the base for the first tick's delay.
			m_BeforeTurn = battleController.turn;
			m_IsPlaying = true;
			m_Value = damage;
		}	//OnEnter

		//
		public void OnExit()
		{
			if (!m_IsPlaying)
			{
				return;
			}
			m_IsFirst = true;
			m_IsPlaying = false;
			m_Count = 0;
		}	//OnExit


		//
		public float GetDamage()
		{
			if (!m_IsPlaying)
			{
				return 0f;
			}

			//
			if (m_Count >= DAMAGE_COUNT)
			{
				// After 5 ticks the next call ends the effect and returns 0.
				OnExit();
				return 0f;
			}

			//
			if (battleController.turn < m_BeforeTurn + DAMAGE_COUNT)
			{
				return 0f;
			}

			// 初回判定.
			if (m_IsFirst)
			{
				m_IsFirst = false;
			}

			//
			m_Count++;
			m_BeforeTurn = battleController.turn;
			
			// A stored damage of 50 gives 5 per tick.
			return m_Value / 10f;
		}	//GetDamage
	}	//SlipDamage
}	//Tallafen
