/*
 * Holds the scene objects, references and state machine for the second tutorial battle. Init
 * stores the tutorial controller and the battle controller singleton, registers StartBattle,
 * Battle and Win with this as owner, and then enters StartBattle. State changes before Init find
 * no registered states.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	public class Tutorial2 : MonoBehaviour {
		[SerializeField]
		public GameObject m_MultipleMoveImage;
		[SerializeField]
		public GameObject m_SelectArrow;
		[SerializeField]
		public GameObject m_CharaTapEffect;
		[SerializeField]
		public GameObject m_PopupLayerTapEffect;

		private TutorialController m_TutorialController;
		private BattleController m_BattleController;

		public enum TutorialState {
			StartBattle,
			Battle,
			Win,
		}

		protected StateManager<TutorialState, Tutorial2> m_stateManager = new StateManager<TutorialState, Tutorial2>();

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

			m_stateManager.AddState(TutorialState.StartBattle,  typeof(State_Tutorial2_StartBattle), this);
			m_stateManager.AddState(TutorialState.Battle,  typeof(State_Tutorial2_Battle), this);
			// State_Tutorial2_Win reads Owner.BattleController and Owner.TutorialController, so
			// Init has to set both before the Win state runs.
			m_stateManager.AddState(TutorialState.Win,  typeof(State_Tutorial2_Win), this);
			ChangeState( TutorialState.StartBattle );
		}

		void Update()
		{
		}
	}
}
