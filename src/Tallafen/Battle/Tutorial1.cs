/*
 * Holds the references and state machine for the first tutorial battle. Init must run before any
 * state change. It stores the tutorial controller and the battle controller singleton, registers
 * StartBattle, Battle and Win, each built from its state class with this as owner, and enters
 * StartBattle.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	public class Tutorial1 : MonoBehaviour {
		[SerializeField]
		public Tallafen.Common.TutorialFingerUpdater m_MoveExampleEffect;
		[SerializeField]
		public GameObject m_AttackArrow;

		private TutorialController m_TutorialController;
		private BattleController m_BattleController;

		public enum TutorialState {
			StartBattle,
			Battle,
			Win,
		}

		/// <summary>
		/// States reach the controllers through the TutorialController and BattleController
		/// properties, which stay null until Init.
		/// </summary>
		protected StateManager<TutorialState, Tutorial1> m_stateManager = new StateManager<TutorialState, Tutorial1>();

		public void ChangeState(TutorialState state)
		{
			m_stateManager.Change(state);
		}

		public TutorialState GetCurrentStateNo()
		{
			return m_stateManager.CurrentStateNo;
		}

		public TutorialController TutorialController
		{
			get { return m_TutorialController; }
		}

		public BattleController BattleController
		{
			get { return m_BattleController; }
		}

		public void Init(TutorialController tutorialCntroller) 
		{
			m_TutorialController = tutorialCntroller;
			m_BattleController = BattleController.I;

			m_stateManager.AddState(TutorialState.StartBattle,  typeof(State_Tutorial1_StartBattle), this);
			m_stateManager.AddState(TutorialState.Battle,  typeof(State_Tutorial1_Battle), this);
			m_stateManager.AddState(TutorialState.Win,  typeof(State_Tutorial1_Win), this);
			ChangeState( TutorialState.StartBattle );
		}

		void Update()
		{
		}
	}
}
