/*
 * Status-screen view that sets the title and loads page 1 of the present list each time it is
 * shown, and returns to the status top when back is pressed.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class PresentView : ViewBase<StatusController> {

		[SerializeField]
		private PresentController m_presentController;
		
		public PresentView() {
		}
		
		protected override void OnInit() 
		{
		}
		
		public override void OnShow()
		{
			Controller.UiController.SetTitle("プレゼント");
			m_presentController.Init(1);
		}
		
		public override void OnHide()
		{
		}
		
		public override void OnTouchBackButton()
		{
			Controller.ChangeState(StatusController.StatusState.TOP);
		}
	}
}
