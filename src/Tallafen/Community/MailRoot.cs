/*
 * Mail screen with the same row prefab, row list and cleanup as the friend list, plus a handler
 * that returns to the community root. destroyFriendList destroys every row object held in
 * friendRows. Its camera is shown and hidden by its state.
 */
using UnityEngine;
using Ionic.Zlib;
using System.Collections.Generic;

namespace Tallafen.Community
{
	public class MailRoot : CommunityBase
	{
		#pragma warning disable 649

		[SerializeField]
		GameObject m_FriendRow;
		[SerializeField]
		GameObject m_ListWrap;

		public override void Reset()
		{

		}

		Dictionary< int, User > m_userMailRoot;
		public Dictionary< int, User > userMailRoot{
			get{
				return m_userMailRoot;
			}
			set{
				m_userMailRoot = value;
			}
		}

		private List<object> friendRows = new List<object>();
		int count;
		public void createFriendList(){

			string debugParam = controller.debugParam; 

		}

		public void destroyFriendList(){
			foreach (GameObject row in friendRows) {
				Destroy (row);
			}
		}

		public void onTouchCommunityRootBtn(){
			controller.ChangeState( CommunityController.CommunityState.COMMUNITY_ROOT);
		}
	}
}
