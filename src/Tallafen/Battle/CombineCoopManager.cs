/*
 * Drives the cooperative unit-combine sequence as a state machine, and each registered state
 * receives this component as its owner. Init stores the lottery unit and target position and
 * registers the cut-in, disappear, combine, appear and end states. Execute then enters the next
 * state, and NextState and Repeat are the calls for advancing or re-entering. The public
 * properties hold the data those states share, and the scene lookups resolve lazily.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// Combine manager.
	/// </summary>
	public class CombineCoopManager : MonoBehaviour
	{
		/// <summary>
		/// None is the zero value and is never registered as a state.
		/// </summary>
		public enum CombineCoopState{
			None = 0,
			CutIn,
			UnitsDisappar,
			Combined,
			UnitAppear,
			End,
		}

		#region Member
		protected StateManager<CombineCoopState , CombineCoopManager> m_StateManager = new StateManager<CombineCoopState , CombineCoopManager>();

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
		public CombineCoopState CurrentState{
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
				// Looked up by scene object name on the first read, then served from the cache.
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
					// CutInManager.Init runs only on the first read, when the component is found
					// and cached.
					m_CutInManager = GameObject.Find("UICutInView").GetComponent<CutInManager>().Init();
				}
				return m_CutInManager;
			}
		}
		#endregion

		#region Comfirm callBack
		public virtual CombineCoopManager Init(UnitCombiner.LotteryUnit lotteryUnit, Vector2 pos){
			this.lotteryUnit = lotteryUnit;
			this.targetPos = pos;

			m_StateManager.AddState(CombineCoopState.CutIn , typeof(CombineCoopManager_State_CutIn) , this);
			m_StateManager.AddState(CombineCoopState.UnitsDisappar, typeof(CombineCoopManager_State_UnitsDisappear) , this);
			m_StateManager.AddState(CombineCoopState.Combined , typeof(CombineCoopManager_State_Combine) , this);
			m_StateManager.AddState(CombineCoopState.UnitAppear , typeof(CombineCoopManager_State_UnitAppear) , this);
			m_StateManager.AddState(CombineCoopState.End , typeof(CombineCoopManager_State_End) , this);
	
			return this;
		}

		/// <summary>
		/// Unlike CombineManager.Execute, this hides no cameras; it only moves to the next state.
		/// </summary>
		public virtual void Execute(){
		
			
			NextState();
		}
		
		
		public virtual void Complete(){
		}
		#endregion
	}
}
