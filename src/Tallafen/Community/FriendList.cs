/*
 * Friend list screen that builds one row per user when its state is entered and destroys the rows
 * when the state is left. Users come from the controller's debug parameter when it is not null,
 * otherwise from whatever was assigned to userFriendList.
 */
using UnityEngine;
using Ionic.Zlib;
using System.Collections.Generic;

namespace Tallafen.Community
{
	public class FriendList : CommunityBase
	{
		#pragma warning disable 649

		[SerializeField]
		GameObject m_FriendRow;
		[SerializeField]
		GameObject m_ListWrap;

		public override void Reset()
		{

		}


		Dictionary< int, User > m_userFriendList;
		public Dictionary< int, User > userFriendList{
			get{
				return m_userFriendList;
			}
			set{
				m_userFriendList = value;
			}
		}

		private List<object> friendRows = new List<object>();
		int count;
		public void createFriendList(){
			
			string debugParam = controller.debugParam; 

			// Parses each entry of the "users" array into a User keyed by id; a repeated id makes
			// Dictionary.Add throw.
			if( debugParam != null ){
				JSONInStream st = new JSONInStream ( debugParam );
				m_userFriendList = new Dictionary<int, User>();
				st.List( "users", (int i, JSONInStream stream) =>{
					User user = User.CreateByJson(stream);
					m_userFriendList.Add (user.id,user);
				});
			}


			count = 0;
			foreach( var toHash in m_userFriendList ){
				// Rows stack downward 100 units apart, so the third row (count 2) sits at y -200.
				// The instantiate position is replaced by the local position once the row is
				// parented.
				GameObject friendRow = Instantiate( m_FriendRow, new Vector3( 0, count * -100, 0 ), Quaternion.identity) as GameObject;
				Transform nameObj = friendRow.transform.FindChild ("name");
				nameObj.GetComponent<exSpriteFont> ().text = toHash.Value.nm;
				friendRow.transform.parent = m_ListWrap.transform;
				friendRow.transform.localPosition = new Vector3( 0, count * -100, 0 );
				friendRows.Add( friendRow );
				count++;
			}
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
