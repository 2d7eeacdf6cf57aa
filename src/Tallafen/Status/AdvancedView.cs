/*
 * Drives an account settings screen as a state machine: each AdvancedState value is bound to its
 * own state class, and every serialized sub-view receives this view through Init. Showing the
 * screen enters TOP, and hiding it enters NONE and turns the back button back on. The back button
 * steps between states inside the screen or sends the parent StatusController to SETTING.
 * registData and changeData are kept on this view, where the sub-views that hold it can reach
 * them.
 */
using UnityEngine;
using Tallafen;
using Tallafen.Common;

namespace Tallafen.Status
{
    public class AdvancedView : ViewBase<StatusController> 
	{
		/// <summary>
		/// Plain record with no checks; every field is null or zero until something assigns it.
		/// </summary>
		public class RegistData
		{
			public string mailAddress;
			public string password;
			public string passwordConf;
			public int questionType;
			public string questionText;
			public string questionAnswer;
		}

		/// <summary>
		/// Like RegistData, it only holds values and validates nothing.
		/// </summary>
		public class ChangeData
		{
			public string currentPassword;
			public string newPassword;
			public string newPasswordConf;
		}
		
		/// <summary>
		/// All ten values are registered with a state class in OnInit.
		/// </summary>
		public enum AdvancedState{
			TOP,
			NONE,
			EDIT,
			QUESTION,
			ALREADY,
			CHANGE,
			CHANGE_QUESTION,
			GOOGLE,
			GOOGLE_ALREADY,
			GOOGLE_PASS_CHANGE,
		}

		[SerializeField]
		private AdvancedTopView m_advancedTopView;
		
		[SerializeField]
		private AdvancedNoneView m_advancedNoneView;
		
		[SerializeField]
		private AdvancedEditView m_advancedEditView;
		
		[SerializeField]
		private AdvancedQuestionView m_advancedQuestionView;
		
		/// <summary>
		/// Unlike the other sub-views, this one has no AdvancedState of its own and is only
		/// initialised in OnInit.
		/// </summary>
		[SerializeField]
		private AdvancedConfView m_advancedConfView;
		
		[SerializeField]
		private AdvancedAlreadyView m_advancedAlreadyView;
		
		[SerializeField]
		private AdvancedChangeView m_advancedChangeView;
		
		[SerializeField]
		private AdvancedChangeQuestionView m_advancedChangeQuestionView;
		
		[SerializeField]
		private AdvancedGoogleView m_advancedGoogleView;
		
		[SerializeField]
		private AdvancedGoogleAlreadyView m_advancedGoogleAlreadyView;
		
		public RegistData registData = new RegistData();
		public ChangeData changeData = new ChangeData();
		
		/// <summary>
		/// Keyed by AdvancedState; this view is passed as the owner when each state is registered.
		/// </summary>
		protected StateManager<AdvancedState, AdvancedView> m_StateManager = new StateManager<AdvancedState, AdvancedView>();
		
		public void ChangeState(AdvancedState state) { m_StateManager.Change(state); }
		public AdvancedState CurrentState() { return m_StateManager.CurrentStateNo; }

		// Setter,Getter
		public AdvancedTopView advancedTopView
		{
			get { return m_advancedTopView; }
			set { m_advancedTopView = value; }
		}
		
		public AdvancedNoneView advancedNoneView
		{
			get { return m_advancedNoneView; }
			set { m_advancedNoneView = value; }
		}
		
		public AdvancedEditView advancedEditView
		{
			get { return m_advancedEditView; }
			set { m_advancedEditView = value; }
		}
		
		public AdvancedQuestionView advancedQuestionView
		{
			get { return m_advancedQuestionView; }
			set { m_advancedQuestionView = value; }
		}
		
		public AdvancedConfView advancedConfView
		{
			get { return m_advancedConfView; }
			set { m_advancedConfView = value; }
		}
		
		public AdvancedAlreadyView advancedAlreadyView
		{
			get { return m_advancedAlreadyView; }
			set { m_advancedAlreadyView = value; }
		}
		
		public AdvancedChangeView advancedChangeView
		{
			get { return m_advancedChangeView; }
			set { m_advancedChangeView = value; }
		}
		
		public AdvancedChangeQuestionView advancedChangeQuestionView
		{
			get { return m_advancedChangeQuestionView; }
			set { m_advancedChangeQuestionView = value; }
		}
		
		public AdvancedGoogleView advancedGoogleView
		{
			get { return m_advancedGoogleView; }
			set { m_advancedGoogleView = value; }
		}
		
		public AdvancedGoogleAlreadyView advancedGoogleAlreadyView
		{
			get { return m_advancedGoogleAlreadyView; }
			set { m_advancedGoogleAlreadyView = value; }
		}

		
        /// <summary>
        /// States must be registered before any ChangeState call, and OnShow enters TOP, so this
        /// has to run first. Every serialized sub-view must be assigned in the inspector, or its
        /// Init call throws a NullReferenceException.
        /// </summary>
        protected override void OnInit()
		{
			// ステート登録
			m_StateManager.AddState(AdvancedState.TOP 				, typeof(AdvancedState_Top)				, this);
			m_StateManager.AddState(AdvancedState.NONE 				, typeof(AdvancedState_None)			, this);
			m_StateManager.AddState(AdvancedState.EDIT 				, typeof(AdvancedState_Edit)			, this);
			m_StateManager.AddState(AdvancedState.QUESTION 			, typeof(AdvancedState_Question)		, this);
			m_StateManager.AddState(AdvancedState.ALREADY 			, typeof(AdvancedState_Already)			, this);
			m_StateManager.AddState(AdvancedState.CHANGE 			, typeof(AdvancedState_Change)			, this);
			m_StateManager.AddState(AdvancedState.CHANGE_QUESTION 	, typeof(AdvancedState_ChangeQuestion)	, this);
			m_StateManager.AddState(AdvancedState.GOOGLE 			, typeof(AdvancedState_Google)			, this);
			m_StateManager.AddState(AdvancedState.GOOGLE_ALREADY 	, typeof(AdvancedState_Google_Already)	, this);
			m_StateManager.AddState(AdvancedState.GOOGLE_PASS_CHANGE, typeof(AdvancedState_GooglePasswordChange)	, this);

			m_advancedTopView.Init(this);
			m_advancedNoneView.Init(this);
			m_advancedEditView.Init(this);
			m_advancedQuestionView.Init(this);
			m_advancedConfView.Init(this);
			m_advancedAlreadyView.Init(this);
			m_advancedChangeView.Init(this);
			m_advancedChangeQuestionView.Init(this);
			m_advancedGoogleView.Init(this);
			m_advancedGoogleAlreadyView.Init(this);
		}

		public override void OnShow()
		{
			ChangeState(AdvancedState.TOP);
		}
		
		/// <summary>
		/// Entering NONE leaves no sub-screen active before the parent screen takes over.
		/// </summary>
		public override void OnHide()
		{	
			ChangeState(AdvancedState.NONE);
			Controller.UiController.SetBackButtonVisible(true);
		}

		// 自身のステートで処理を振り分ける
		public override void OnTouchBackButton()
		{
			// Only EDIT, QUESTION, GOOGLE and GOOGLE_PASS_CHANGE step back inside this screen;
			// TOP, NONE, ALREADY, CHANGE, CHANGE_QUESTION and GOOGLE_ALREADY fall through to the
			// parent's SETTING state.
			switch(CurrentState()){
			case AdvancedState.EDIT:
				ChangeState(AdvancedState.NONE);
				break;
			case AdvancedState.QUESTION:
				// An open question list is closed first, so the first back press hides it and the
				// second returns to EDIT.
				if(m_advancedQuestionView.secretQuestionView.isShow){
					m_advancedQuestionView.secretQuestionView.Hide();
				}else{
					ChangeState(AdvancedState.EDIT);
				}
				break;
			case AdvancedState.GOOGLE:
				ChangeState(AdvancedState.TOP);
				break;
			case AdvancedState.GOOGLE_PASS_CHANGE:
				ChangeState(AdvancedState.GOOGLE_ALREADY);
				break;
			default:
				Controller.ChangeState(StatusController.StatusState.SETTING);
				break;
			}
		}

		// 登録ボタン押下
		public void OnTouchRegistButton() 
		{
			ChangeState(AdvancedState.EDIT);
		}
	}
}
