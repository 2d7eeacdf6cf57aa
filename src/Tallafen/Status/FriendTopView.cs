/*
 * Friend hub screen. Each show resets it to the top state, sets the title, and requests the first
 * page of the follow list only to read followCount into FollowPeople. The search panel is tracked
 * by currentListState: OnTouchFriendSearch sets it to SEARCH, and OnHide or the back button leave
 * it. The other buttons hand navigation to the StatusController state machine.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
	/// <summary>
	/// フレンドのトップ画面：フォロー数とフレンド検索（招待コード）への入口
	/// </summary>
	public class FriendTopView : ViewBase<StatusController>
	{
		public enum TopState
		{
			TOP,
			SEARCH,
		}

		[SerializeField]
		private FollowPeople m_followPeople;

		[SerializeField]
		private FriendSearchView m_friendSearchView;

		private TopState m_currentListState = TopState.TOP;

		public FollowPeople followPeople
		{
			get { return m_followPeople; }
		}

		public TopState currentListState
		{
			get { return m_currentListState; }
			set { m_currentListState = value; }
		}

		protected override void OnInit()
		{
			m_friendSearchView.Init(this);
		}

		public override void OnShow()
		{
			m_currentListState = TopState.TOP;
			Controller.UiController.SetTitle("フレンド");

			// フォロー数
			System.Collections.Hashtable param = new System.Collections.Hashtable();
			param.Add("page", 1);
			// Only followCount is read. If the field is absent, FollowPeople gets no Init and
			// keeps whatever it showed before.
			HTTP.AjaxRequest("friend/followlist", param, (JSONObject data) => {
				if (data.GetField("followCount") != null)
				{
					m_followPeople.Init((int)data.GetField("followCount").n);
				}
			});
		}

		public override void OnHide()
		{
			// Closing the screen while searching also hides the search panel, so the next OnShow
			// starts with it closed.
			if (m_currentListState == TopState.SEARCH)
			{
				m_currentListState = TopState.TOP;
				m_friendSearchView.Hide();
			}
		}

		/// <summary>
		/// フレンド検索を開く
		/// </summary>
		public void OnTouchFriendSearch()
		{
			// Repeated taps while the panel is open do nothing, so Show is never called twice in a
			// row.
			if (m_currentListState == TopState.SEARCH)
			{
				return;
			}
			m_currentListState = TopState.SEARCH;
			m_friendSearchView.Show();
		}

		/// <summary>
		/// フォロー一覧へ
		/// </summary>
		public void OnTouchFollowListButton()
		{
			Controller.ChangeState(StatusController.StatusState.FOLLOW_LIST);
		}

		/// <summary>
		/// フォロワー一覧へ
		/// </summary>
		public void OnTouchFollowerListButton()
		{
			Controller.ChangeState(StatusController.StatusState.FOLLOWER_LIST);
		}

		/// <summary>
		/// メッセージ一覧へ
		/// </summary>
		public void OnTouchMessageListButton()
		{
			Controller.ChangeState(StatusController.StatusState.MESSAGE_LIST);
		}

		/// <summary>
		/// 検索中は検索のキャンセル、それ以外はステイタストップへ
		/// </summary>
		public override void OnTouchBackButton()
		{
			if (m_currentListState == TopState.SEARCH)
			{
				m_friendSearchView.OnTouchCancelButton();
				return;
			}
			Controller.ChangeState(StatusController.StatusState.TOP);
		}
	}
}
