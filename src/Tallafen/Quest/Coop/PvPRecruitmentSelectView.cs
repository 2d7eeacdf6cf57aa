/*
 * A multiplayer sub-screen that slides a fixed set of buttons in and out and sends each button
 * press to another state. OnInit prepares and hides every slide item once. OnShow plays the page
 * sound, shows the header, hides the footer, sets the title, then slides the items in. The touch
 * handlers move the MultiPlayView to its join-by-number, party or friend-recruitment state. Back
 * returns the quest controller to TOP.
 */
using UnityEngine;

namespace Tallafen.Quest.Coop
{
	public class PvPRecruitmentSelectView : MultiPlayViewBase
	{
		// 募集ボタンの親
		[SerializeField] private Transform m_ButtonField = null;

		// ボタン一覧
		[SerializeField] private Tallafen.Common.SlideListItemBaseNonCollider[] m_SlideItems = null;
		
		protected override void OnInit()
		{
			for (int i = 0; i < m_SlideItems.Length; ++i)
			{
				Tallafen.Common.SlideListItemBaseNonCollider item = m_SlideItems[i];
				// Each item is initialised at the local position it already has in the scene, with
				// its array index, and then hidden so that OnShow can slide it in.
				item.Init(null,item.transform.localPosition, i, false, true);
				item.Hide(false);
			}
		}

		protected override void OnShow()
		{
			App.PlaySound("PAGE", 1, false);
			m_View.Controller.UiController.SetHeaderVisible(true);
			m_View.Controller.UiController.SetFooterVisible(false);
			m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_RECRUITMENT"));
			
			ShowSlideItems(m_SlideItems, true);
		}

		protected override void OnHide()
		{
			HideSlideItems(m_SlideItems, false, false);
		}
		
		/// <summary>
		/// Differs from OnHide only in the third argument passed to HideSlideItems.
		/// </summary>
		public void HideDelay()
		{
			HideSlideItems(m_SlideItems, false, true);
		}

		public override void OnTouchBackButton()
		{
			// The state change comes first, then the buttons hide, and only then is the coop
			// connection closed.
			m_View.Controller.ChangeState(QuestController.State.TOP);
			HideSlideItems(m_SlideItems, false, false);
			Singleton<Tallafen.Coop.CoopManager>.I.Close();
		}

		private void OnTouch_Recruitment()
		{
			App.PlaySound("SELECT", 1, false);
		}
		
		private void OnTouch_Join()
		{
			App.PlaySound("SELECT", 1, false);
			m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_INPUT_NUMBER);
		}
		
		private void OnTouch_Neighborhood()
		{
		}
		
		private void OnTouch_Whole()
		{
			m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PARTY);
		}
		
		private void OnTouch_Friend()
		{
			m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_RECRUITMENT_FRIEND);
		}
	}
}
