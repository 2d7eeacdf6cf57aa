/*
 * Root community screen whose three touch handlers switch the controller to the friend list, the
 * friend search or the mail screen.
 */
using UnityEngine;

namespace Tallafen.Community
{
	public class CommunityRoot : CommunityBase
	{
		public override void Reset()
		{

		}

		public void onTouchFriendList()
		{
			controller.ChangeState( CommunityController.CommunityState.FRIEND_LIST );
		}

		public void onTouchFriendSearch()
		{
			controller.ChangeState( CommunityController.CommunityState.FRIEND_SEARCH );
		}

		public void onTouchMailRoot()
		{
			controller.ChangeState( CommunityController.CommunityState.MAIL_ROOT );
		}
	}
}
