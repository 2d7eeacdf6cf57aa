/*
 * Counts down a number of battle steps, where one step is five turns of the BattleController (turn
 * * 0.2, floored). Play records the starting step, and Update reports the remaining steps each
 * time the turn changes. At zero it fires OnComplete and destroys its own GameObject. Example:
 * Play(3) at turn 12 starts at step 2; at turn 25 step 5 leaves 3 - 3 = 0.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	public class BattleTimer : MonoBehaviour 
	{
		#region m_battleController
		private BattleController m_battleController;
		private BattleController battleController
		{
			get{
				if(m_battleController == null){
					// Looked up by object name on first use and cached.
					m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
				}
				return m_battleController;
			}
		}
		#endregion

		[SerializeField] private bool m_IsPlaying;
		[SerializeField] private int m_Time;
		[SerializeField] private int m_StartTime;
		[SerializeField] private int m_CurrentTime;
		[SerializeField] private int m_RemainTime;




		public System.Action OnStart;
		public System.Action<int> OnUpdate;
		public System.Action OnComplete;

		private int m_BeforeTurn;

		public static BattleTimer CreateTimer(string name)
		{
			GameObject obj = new GameObject(name);
			return obj.AddComponent<BattleTimer>();
		}

		public void Play(int time)
		{
			// A non-positive time does not start the timer, and OnStart is not raised.
			if(time <= 0){
				return;
			}
			m_Time = time;
			m_StartTime = Mathf.FloorToInt(battleController.turn * 0.2f);
			m_IsPlaying = true;

			if(OnStart != null){
				OnStart();
			}
		}

        void Update()
		{
			if(m_IsPlaying){
				// m_BeforeTurn starts at 0. Turns inside one five-turn block repeat the same
				// remaining value through OnUpdate.
				if(m_BeforeTurn != battleController.turn){
					m_BeforeTurn = battleController.turn;
					m_CurrentTime = Mathf.FloorToInt(battleController.turn * 0.2f);
					m_RemainTime = m_Time - (m_CurrentTime - m_StartTime);
					if(OnUpdate != null){
						OnUpdate(m_RemainTime);
					}

					if(m_RemainTime <= 0){
						if(OnComplete != null){
							OnComplete();
						}

						m_IsPlaying = false;
						// This removes the whole GameObject, such as the one CreateTimer made.
						DestroyObject(this.gameObject);
					}
				}
			}
		}
	}
}
