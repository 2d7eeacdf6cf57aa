/*
 * Coordinates the player's own status screen under a StatusController. It manages the top view
 * with its sliding frame and chart, the chat select and chat change views, the summary and appeal
 * panels, the explanation popup and achievements. Init wires each sub-view to this controller and
 * fills them. Show and the touch handlers then move between the top view, chat selection and the
 * leader list, hiding the frame and chart before another view takes over. The current view is
 * recorded on the parent's MyStatusView through ChangeViewState.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class MyStatusController : MonoBehaviour {
		public enum MyStatusState
		{
			MY_STATUS_TOP,
			MY_STATUS_FADE_OUT,
			MY_STATUS_DESTROY,
		}

		private StatusController m_controller;

		[SerializeField] private GameObject m_topView;
		[SerializeField] private ChatSelectView m_chatSelectView;
		[SerializeField] private ChatChangeView m_chatChangeView;
		[SerializeField] private GameObject m_ChartPrefab;

		[SerializeField] private MyStatus m_myStatus;
		[SerializeField] private MyAppealStatus m_appealStatus;
		[SerializeField] private ExplanStatus m_explanStatus;
		[SerializeField] private AchievementStatus m_achievementStatus;
		[SerializeField] private GameObject m_chatSettingButton;
		Tallafen.Common.SlideListItemBaseNonCollider m_SlideItem;

		public StatusController statusController{
			get{
				return m_controller;
			}
		}

		public GameObject topView{
			get{
				return m_topView;
			}
		}

		public ChatSelectView chatSelectView{
			get{
				return m_chatSelectView;
			}
		}

		public ChatChangeView chatChangeView{
			get{
				return m_chatChangeView;
			}
		}

		public ExplanStatus ExplanStatus{
			get{
				return m_explanStatus;
			}
		}

		public GameObject chatSettingButton{
			get{
				return m_chatSettingButton;
			}
		}

		public void Init( StatusController controller )
		{
			m_controller = controller;
			// ChatSelectView uses this controller to reach chatChangeView and to return here
			// through Show.
			m_chatSelectView.Init( this );
			m_chatChangeView.Init( this );
			m_myStatus.Init();
			m_appealStatus.Init();

			m_topView.SetActive( true );
			m_SlideItem = m_topView.transform.FindChild("Frame").GetComponent<Tallafen.Common.SlideListItemBaseNonCollider>();
			if( m_SlideItem )
			{
				m_SlideItem.Init( null, m_SlideItem.transform.localPosition , 1, false, true ,1.0f );
			}

			// ExplanStatus.Init leaves the popup inactive until OnTouchQuestion shows it.
			m_explanStatus.Init();

			m_achievementStatus.getAchievementStatus();
		}

		public void Show()
		{
			ChangeViewState( MyStatusView.ViewState.TOP );
			if(m_SlideItem)
			{
				m_SlideItem.Show(true);
			}

			m_ChartPrefab.SetActive(true);
			m_controller.LeaderListView.ResetSortButton();
		}

		public void Hide()
		{
			OnTouchCloseButton();

			m_explanStatus.Hide();

			m_chatSelectView.Hide();
			m_chatSettingButton.SetActive( false );

			//キーボードが残った場合に備えて・・・
			Keyboard.Destroy();
		}

		public void ChangeViewState(MyStatusView.ViewState state)
		{
			// Only TOP has extra work, hiding the chat setting button; other states are only
			// recorded.
			switch( state )
			{
			case MyStatusView.ViewState.TOP:
				m_chatSettingButton.SetActive( false );
				break;
			}
			m_controller.MyStatusView.currentViewState = state;
		}

		// 何かを開いてたら閉じる
		public void OnTouchCloseButton()
		{
			m_ChartPrefab.SetActive(false);
			if(m_SlideItem)
			{
				m_SlideItem.Hide(false);
			}
		}

		public void OnTouchChatSettingButton()
		{
			if(m_SlideItem)
			{
				m_SlideItem.Hide(false);
			}
			m_ChartPrefab.SetActive(false);
			ChangeViewState(MyStatusView.ViewState.CHAT_SELECT);
			m_chatSelectView.Show();
		}

		public void OnTouchLeaderCharaImage()
		{
			App.PlaySound("SELECT",1.0f,false);
			OnTouchLeaderCharaButton();
		}

		public void OnTouchLeaderCharaButton()
		{
			m_controller.ChangeState(StatusController.StatusState.LEADER_LIST);
			m_ChartPrefab.SetActive(false);
			if(m_SlideItem)
			{
				m_SlideItem.Hide(false);
			}
		}

		public void OnTouchQuestion()
		{
			m_explanStatus.Show();
		}

		/// <summary>
		/// The callback is handed to the frame's slide-out, so the caller continues only after the
		/// frame has hidden; with no frame item it is never called.
		/// </summary>
		public void OnTouchBackButton(Action callback)
		{
			m_ChartPrefab.SetActive(false);
			if(m_SlideItem)
			{
				m_SlideItem.Hide(false, callback);
			}
		}

		public void RefreshLeaderCharaImage()
		{
			m_myStatus.RefreshCharaImage();
		}
	}
}
