/*
 * Hides the back button and shows the background and the leader-select title while visible; hiding
 * restores the back button, and back touches do nothing.
 */
using UnityEngine;

namespace Tallafen.Status
{
	public class CharaListView : ViewBase<StatusController> 
	{
        protected override void OnInit()
		{
		}

		public override void OnShow()
		{
			Controller.UiController.SetBackButtonVisible(false);
			Controller.UiController.SetBgVisible(true);
			Controller.UiController.SetTitle("リーダー選択");
		}
		
		public override void OnHide()
		{	
			Controller.UiController.SetBackButtonVisible(true);
		}

		public override void OnTouchBackButton()
		{
		}
	}
}
