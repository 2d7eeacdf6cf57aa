/*
 * Hosts the multiplayer sub-screens of the quest scene and switches between them by State. OnInit
 * instantiates one view per registered state under this transform and records it both in a
 * StateManager, with MultiPlay_State as the state type, and in a state-to-view map. ChangeState
 * drives the StateManager, and CurrentView looks the active sub-screen up in the map, so
 * back-button presses reach whichever screen is current. Sub-screens call back through
 * m_View.Controller.MultiPlayView.ChangeState to move between steps, such as stage list to
 * COOP_PARTY.
 */
using UnityEngine;
using System.Collections.Generic;

using Tallafen.Common;
using Tallafen.Coop;

using Tallafen.Quest.Coop;
using Tallafen.Quest.PvP;


namespace Tallafen.Quest
{
	public class MultiPlayView : ViewBase<QuestController> {
		/// <summary>
		/// Each registered state uses the MultiPlay_State type with this view as owner.
		/// </summary>
		private StateManager<State, MultiPlayView> m_StateManager = new StateManager<State, MultiPlayView>();
		/// <summary>
		/// Only states passed to CreateView have an entry. Reading CurrentView in any other state
		/// throws KeyNotFoundException.
		/// </summary>
		private Dictionary<State, MultiPlayViewBase> m_ViewMap = new Dictionary<State, MultiPlayViewBase>();
		
		[SerializeField] private Prefabs prefabs;
		private MultiPlayViewBase m_CurrentView;
		
		private CoopStageListView m_CoopStageListView;
		private CoopPartnerSelectView m_CoopPartnerSelectView;
		private CoopRecruitmentSelectView m_CoopRecruitmentSelectView;
		private CoopPartySelectView m_CoopPartySelectView;
		private CoopCharaReadyView_2 m_CoopCharaReadyView;
		private CoopInputNumberView m_CoopInputNumberView;
		private CoopMatchingRoom m_CoopMatchingRoom;
		private CoopRuleWaiting m_CoopRuleWaiting;
		
		private PvPTopView m_PvPTopView;
		private PvPPartySelectView m_PvPPartySelectView;
		private PvPPartnerSelectView m_PvPPartnerSelectView;
		private PvPMatchingRoom m_PvPMatchingRoom;
		private PvPInputNumberView m_PvPInputNumberView;
		
		[System.Serializable]
		class Prefabs
		{
			public CoopStageListView m_CoopStageListView;
			public CoopPartnerSelectView m_CoopPartnerSelectView;
			public CoopRecruitmentSelectView m_CoopRecruitmentSelectView;
			public CoopPartySelectView m_CoopPartySelectView;
			public CoopCharaReadyView_2 m_CoopCharaReadyView;
			public CoopInputNumberView m_CoopInputNumberView;
			public CoopMatchingRoom m_CoopMatchingRoom;
			public CoopRuleWaiting m_CoopRuleWaiting;
			
			public PvPTopView m_PvPTopView;
			public PvPPartySelectView m_PvPPartySelectView;
			public PvPPartnerSelectView m_PvPPartnerSelectView;
			public PvPRecruitmentSelectView m_PvPRecruitmentSelectView;
			public PvPMatchingRoom m_PvPMatchingRoom;
			public PvPInputNumberView m_PvPInputNumberView;
		}
		
		public enum State {
			COOP_STAGE_LIST,
			COOP_PLAYER_NUM,
			COOP_SEARCH_PARTNER_MODE,
			COOP_PARTNER,
			COOP_RECRUITMENT,
			COOP_RECRUITMENT_FRIEND,
			COOP_PARTY,
			COOP_CHARA_READY,
			COOP_INPUT_NUMBER,
			COOP_MATCHING_ROOM,
			COOP_RULE_WAITING,
			
			PvP_TOP,
			PvP_PARTY,
			PvP_PARTNER,
			PvP_RECRUITMENT,
			PvP_MATCHING_ROOM,
			PvP_INPUT_NUMBER,

			// QuestController.MyMultiState while PvP cannot be entered (info "pvp" count other than 1)
			PvP_BATTLE = 2,
		}

		[SerializeField] int m_CoopMinPlayer = 2;
		public MultiPlayViewBase CurrentView { get { return m_ViewMap[CurrentState()]; } }
		public int CoopMinPlayer { get { return m_CoopMinPlayer; } }
		public CoopRecruitmentSelectView coopRecruitmentSelectView { get{ return m_CoopRecruitmentSelectView; } }

		protected override void OnInit () {
			// The camera stays off until OnShow, so the created sub-screens are not rendered
			// before then.
			m_Camera.gameObject.SetActive(false);
			
			m_CoopStageListView = CreateView<CoopStageListView >(prefabs.m_CoopStageListView, State.COOP_STAGE_LIST);
			m_CoopRecruitmentSelectView = CreateView<CoopRecruitmentSelectView>(prefabs.m_CoopRecruitmentSelectView, State.COOP_RECRUITMENT);
			m_CoopPartySelectView = CreateView<CoopPartySelectView>(prefabs.m_CoopPartySelectView, State.COOP_PARTY);
			m_CoopCharaReadyView = CreateView<CoopCharaReadyView_2>(prefabs.m_CoopCharaReadyView, State.COOP_CHARA_READY);
			m_CoopInputNumberView = CreateView<CoopInputNumberView>(prefabs.m_CoopInputNumberView, State.COOP_INPUT_NUMBER);
			m_CoopMatchingRoom = CreateView<CoopMatchingRoom>(prefabs.m_CoopMatchingRoom, State.COOP_MATCHING_ROOM);
			m_CoopRuleWaiting = CreateView<CoopRuleWaiting>(prefabs.m_CoopRuleWaiting, State.COOP_RULE_WAITING);
			
			m_PvPTopView = CreateView<PvPTopView>(prefabs.m_PvPTopView, State.PvP_TOP);
			m_PvPPartySelectView = CreateView<PvPPartySelectView>(prefabs.m_PvPPartySelectView, State.PvP_PARTY);
			m_PvPPartnerSelectView = CreateView<PvPPartnerSelectView>(prefabs.m_PvPPartnerSelectView, State.PvP_PARTNER);
			m_PvPMatchingRoom = CreateView<PvPMatchingRoom>(prefabs.m_PvPMatchingRoom, State.PvP_MATCHING_ROOM);
			m_PvPInputNumberView = CreateView<PvPInputNumberView>(prefabs.m_PvPInputNumberView, State.PvP_INPUT_NUMBER);

			CoopManager.I.SetCoopScene(CoopManager.COOP_SCENE.ROOM);
		}


		private T CreateView<T>(T prefab, State state) where T : MultiPlayViewBase {
			// The view is created at the world origin with no rotation. Assigning the parent keeps
			// that world position, so localPosition is then reset to sit the view at this
			// transform's origin.
			T view = Instantiate(prefab, Vector3.zero, Quaternion.Euler(0f, 0f, 0f)) as T;
			view.transform.parent = this.transform;
			view.transform.localPosition = Vector3.zero;


			// Init stores this view in the sub-screen and runs its OnInit before the state is
			// registered. The sub-screens shown here deactivate themselves there.
			view.Init (this);
			m_StateManager.AddState(state, typeof(MultiPlay_State), this);
			// Dictionary.Add throws ArgumentException if the same state is created twice.
			m_ViewMap.Add(state, view);

			return view;
		}

		public override void OnShow () {
			m_Camera.gameObject.SetActive(true);
			Controller.UiController.SetHeaderBackgroundVisible(true);
			Controller.UiController.SetBackButtonVisible(true);
			// Showing the view always opens at PvP_TOP, whatever state was current before.
			ChangeState(State.PvP_TOP);
		}
		
		public override void OnHide () {
			m_Camera.gameObject.SetActive(false);
			// Restores the footer that the sub-screens hide while they are shown.
			Controller.UiController.SetFooterVisible(true);
		}
		
		public override void OnTouchBackButton() {
			// Forwards to the sub-screen mapped to the current state.
			CurrentView.OnTouchBackButton();
		}
		
		public void ChangeState(State state) {
			this.m_StateManager.Change(state);
		}

		public State CurrentState() {
			return this.m_StateManager.CurrentStateNo;
		}
	}
}
