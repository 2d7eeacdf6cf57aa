/*
 * Runs the unit-combine sequence as a state machine that hands each registered state this
 * component as its owner. Init stores the lottery unit and target position, registers the cut-in
 * state only when isCutin is true, and then registers the disappear, combine, appear and end
 * states. Execute hides the UI and minimap cameras before entering the next state, and
 * HandleMouseButton lets a click skip the cut-in.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// Combine manager.
	/// </summary>
	public class CombineManager : MonoBehaviour
	{
		/// <summary>
		/// Init in this class never registers FifthCombineStart, FifthCombined or CombineStatus.
		/// </summary>
		public enum CombineState{
			None = 0,
			FifthCombineStart,
			FifthCombined,
			CutIn,
			UnitsDisappar,
			Combined,
			CombineStatus,
			UnitAppear,
			End,
		}

		#region Member
		protected StateManager<CombineState , CombineManager> m_StateManager = new StateManager<CombineState , CombineManager>();

		private BattleController m_battleController;
		private CutInManager m_CutInManager;
		#endregion
		
		#region Property
		public UnitCombiner.LotteryUnit lotteryUnit{ get; set;}
		public Vector2 targetPos{ get; set; }
		public Unit combineUnit{ get; set; }
		
		public bool isSkipping{ get; set; }

		public CombineUiView CombineUiView{ get; set; }
		
		public void NextState(){
			// Moves to whatever state m_StateManager reports as next; Repeat re-enters the current
			// one instead.
			var next = m_StateManager.Next();
			m_StateManager.Change(next);
		}
		public void Repeat(){
			m_StateManager.Change(CurrentState);
		}
		
		/// <summary>
		/// Gets the state of the current.
		/// </summary>
		/// <value>The state of the current.</value>
		public CombineState CurrentState{
			get{
				return m_StateManager.CurrentStateNo;
			}
		}
		
		/// <summary>
		/// Gets the battle controller.
		/// </summary>
		/// <value>The battle controller.</value>
		public BattleController battleController{
			get{
				if(null == m_battleController){
					m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
				}
				return m_battleController;
			}
		}

		/// <summary>
		/// Gets the cut in manager.
		/// </summary>
		/// <value>The cut in manager.</value>
		public CutInManager CutInManager{
			get{
				if(null == m_CutInManager){
					m_CutInManager = GameObject.Find("UICutInView").GetComponent<CutInManager>().Init();
				}
				return m_CutInManager;
			}
		}
		#endregion

		public virtual CombineManager Init(UnitCombiner.LotteryUnit lotteryUnit, Vector2 pos){
			// The two-argument form defaults to showing the cut-in.
			return Init(lotteryUnit, pos, true);
		}
		public virtual CombineManager Init(UnitCombiner.LotteryUnit lotteryUnit, Vector2 pos, bool isCutin){
			this.lotteryUnit = lotteryUnit;
			this.targetPos = pos;

			// Without a cut-in, UnitsDisappar is the first state registered.
			if (isCutin) {
				m_StateManager.AddState(CombineState.CutIn, typeof(CombineManager_State_CutIn) , this);
			}
			m_StateManager.AddState(CombineState.UnitsDisappar, typeof(CombineManager_State_UnitsDisappear) , this);
			m_StateManager.AddState(CombineState.Combined, typeof(CombineManager_State_Combine) , this);
			m_StateManager.AddState(CombineState.UnitAppear, typeof(CombineManager_State_UnitAppear) , this);
			m_StateManager.AddState(CombineState.End, typeof(CombineManager_State_End) , this);
	
			return this;
		}

		public virtual void Execute(){
			var mainCamera = GameObject.Find("CameraUI");
			// CameraUI is located by object name and disabled only when present.
			if (mainCamera != null) {
				mainCamera.camera.enabled = false;
			}
			if (battleController != null) {
				battleController.uiMain.MiniMapCamera.enabled = false;
			}
			
			NextState();
		}
		
		public virtual void HandleMouseButton() {
			if(Input.GetMouseButtonDown (0)){
				// Only the CutIn state reacts to a click; presses in other states are ignored.
				switch(CurrentState){
				case CombineState.CutIn:
					// 押されたらスキップ
					m_CutInManager.SkipCombineCutIn();
					break;
				}
			}
		}
		
		public virtual void Complete(){
		}
	}
}
