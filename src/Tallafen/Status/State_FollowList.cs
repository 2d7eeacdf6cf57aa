/*
 * Follow-list state. It points the shared friend list view at its FOLLOW list and sets a
 * translated title before showing it. On exit it destroys the view's slide children before hiding
 * it.
 */
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class State_FollowList : State<StatusController>
	{
		public override void OnEnter()
		{
			this.Owner.CurrentView = this.Owner.friendListView;
			this.Owner.friendListView.currentListState = FriendListView.ListState.FOLLOW;
			this.Owner.UiController.SetTitle (Util.Translate("FRIEND_TITLE_FOLLOW_LIST"));
			this.Owner.friendListView.Show();
		}
		
		
		public override void OnExit()
		{
			this.Owner.friendListView.DestroySlideChild();
			this.Owner.friendListView.Hide();
		}
	}
}
