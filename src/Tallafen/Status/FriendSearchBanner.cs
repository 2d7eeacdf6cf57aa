/*
 * Shows the friend-search banner only when StatusController.m_IsShFrIn is set, and a tap opens the
 * friend top view and starts the friend search.
 */
using UnityEngine;

namespace Tallafen.Status
{
	public class FriendSearchBanner : MonoBehaviour {

		public FriendSearchBanner () {
		}

		public void Init() {
			if (StatusController.m_IsShFrIn) {
				gameObject.SetActive (true);
			} else {
				gameObject.SetActive (false);
			}
		}

		public void OnTouchBanner()
		{
			// Looks up the StatusController in the scene, switches it to FRIEND_TOP, then triggers
			// the search on its friend top view.
			StatusController controller = GameObject.FindObjectOfType<StatusController>();
			controller.ChangeState(StatusController.StatusState.FRIEND_TOP);
			controller.FriendTopView.OnTouchFriendSearch();
		}
	}
}
