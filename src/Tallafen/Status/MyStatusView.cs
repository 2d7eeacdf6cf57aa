/*
 * Acts as the status screen view, handing the work to MyStatusController and choosing its
 * back-button behaviour from ViewState. The controller is initialised, and the state set to TOP,
 * only in the callback after the MyModel data has been fetched. OnShow and OnHide forward to the
 * controller's Show and Hide.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class MyStatusView : ViewBase<StatusController>
	{
		[SerializeField] MyStatusController m_myStatusController;
		
		public MyStatusController myStatusController { get{ return m_myStatusController; } }
		
		public enum ViewState : int
		{
			TOP,
			CHAT_SELECT,
			CHAT_CHANGE,
		}
		private ViewState m_currentViewState;
		/// <summary>
		/// The public setter lets other code switch the back-button mode; inside this class only
		/// OnInit assigns it.
		/// </summary>
		public ViewState currentViewState { get{return m_currentViewState; } set{m_currentViewState = value; } }
		
		protected override void OnInit()
		{
			ModelManager<MyModelManager, MyModel>.I.GetModel((JSONObject json) =>
			{
				m_myStatusController.Init(Controller);
				
				m_currentViewState = ViewState.TOP;
			});
		}
		
		public override void OnShow()
		{
			Controller.UiController.SetTitle("ステイタス");
			
			Controller.UiController.SetFooterVisible(false);
			
			m_myStatusController.Show();
		}
		
		public override void OnHide()
		{
			m_myStatusController.Hide();
		}
		
		public override void OnTouchBackButton()
		{
			switch(m_currentViewState)
			{
			case ViewState.TOP:
				// An open explanation panel is closed first. Otherwise the controller's back
				// handling runs, the switch to TOP happens in its callback, and the footer is
				// shown again right away.
				if(m_myStatusController.ExplanStatus.IsOpen())
					m_myStatusController.ExplanStatus.Hide();
				else
				{
					m_myStatusController.OnTouchBackButton(()=>
					{
						Controller.ChangeState(StatusController.StatusState.TOP);
					});
					
					Controller.UiController.SetFooterVisible(true);
				}
				break;
			
			case ViewState.CHAT_SELECT:
				m_myStatusController.chatSelectView.Close();
				break;
			
			// Backing out of chat change returns to chat select by showing that view and hiding
			// the change view.
			case ViewState.CHAT_CHANGE:
				m_myStatusController.chatSelectView.Show();
				m_myStatusController.chatChangeView.Hide(false);
				break;

			}
		}
	}
}
