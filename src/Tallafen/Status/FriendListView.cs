/*
 * Shows a scrollable list of mutual friends (message state), followed users or followers inside a
 * slide frame, fetched one page at a time over HTTP. OnShow resets paging and the cached JSON,
 * then GetList requests a page for currentListState. The success callback appends that page
 * through SetMessages, SetFollows or SetFollowers, stores the server's total count, and drawList
 * rebuilds every row from the accumulated JSON. Tapping a follow or follower row switches to the
 * matching detail state and opens the detail box. Follow rows are kept in m_followStatus so the
 * sort button can reorder them without refetching.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;
using System.Linq;

namespace Tallafen.Status
{
	public class FriendListView : ViewBase<StatusController>, ISlideEventReceiver
	{
		/// <summary>
		/// The _DETAIL values mark a detail box open over the FOLLOW or FOLLOWER list; drawList
		/// renders them like their base list, and GetList has no case for them, so it sends no
		/// request while one is current.
		/// </summary>
		public enum ListState{
			MESSAGE,
			FOLLOW,
			FOLLOW_DETAIL,
			FOLLOWER,
			FOLLOWER_DETAIL,
		}

		/// <summary>
		/// The numeric value of each entry is used as an index into m_OrderFollow by
		/// ChangeSortButton, so the order here must match that list.
		/// </summary>
		public enum OrderFollowState{
			ENTRY,
			TIME,
			RANK,
		}

		public ListState currentListState = ListState.FOLLOW;

		// For Sort
		private List<UserStatusBox> m_followStatus;
		private FollowPeople m_followPeople;

		/// <summary>
		/// Resting position of the slide frame; the down arrow sits 850 below it, and the up arrow
		/// 90 lower when the sort header is shown.
		/// </summary>
		private readonly float SLIDE_ORIGIN = -180.0f;
		
		[SerializeField]
		Camera m_mainCamera;
		public Camera mainCamera { get{ return m_mainCamera; } }
		
		[SerializeField]
		private List<GameObject> m_OrderFollow;
		private OrderFollowState m_orderFollow;		
		
		[SerializeField]
		private FriendSortField m_OrderFilter;
		
		[SerializeField]
		private SlideFrame m_SlideFramePrefab;

		private SlideFrame m_SlideFrame;

		[SerializeField]
		private FollowPeople m_followPeoplePrefab;
		
		[SerializeField]
		private FollowerPeople m_followerPeoplePrefab;
		
		[SerializeField]
		private UserStatusBox m_userStatusBoxPrefab;
		
		[SerializeField]
		private FriendDetailBox m_friendDetailBox;

		[SerializeField]
		private GameObject m_ButtonAddLoadPrefab;
		
		[SerializeField]
		private TextMesh m_noFriendPrefab;

		[SerializeField]
		private GameObject m_noMessage;


		
		private JSONObject m_jsonMessages;
		public JSONObject jsonMessages { get{ return m_jsonMessages; } }
		
		private JSONObject m_jsonFollows;
		public JSONObject jsonFollows { get{ return m_jsonFollows; } }
		
		private JSONObject m_jsonFollowers;
		public JSONObject jsonFollowers { get{ return m_jsonFollowers; } }
		
		private int m_mutualCount;
		private int m_followCount;
		private int m_followerCount;
		
		/// <summary>
		/// Number of followers removed since the list was shown; GetList uses it to shift the
		/// follower offset, and OnShow resets it to 0.
		/// </summary>
		private int m_deleteCount;
		public int deleteCount
		{
			get{ return m_deleteCount; }
			set{ m_deleteCount = value; }
		}
		
		
		/// <summary>
		/// 1-based page number sent as "page"; failed follower and message requests roll it back so
		/// the next load asks for the same page again.
		/// </summary>
		private int m_page = 1;

		protected override void OnInit()
		{
			// The frame is created once here and kept hidden until drawList activates it;
			// registering as a slide receiver routes drags to OnMove.
			m_SlideFrame = (Instantiate(m_SlideFramePrefab) as SlideFrame);
			m_SlideFrame.transform.parent = gameObject.transform.FindChild("TopOrigin");
			m_SlideFrame.transform.localPosition = Vector3.zero;
			m_SlideFrame.Init(SLIDE_ORIGIN);
			m_SlideFrame.SetEnable(false);
			m_SlideFrame.gameObject.SetActive(false);
			m_SlideFrame.setLayer("HomeUI");
			m_SlideFrame.setArrowUpPosition(SLIDE_ORIGIN);
			m_SlideFrame.setArrowDownPosition(SLIDE_ORIGIN-850);
			
			Controller.UiController.AddSlideEventReceiver(this);
		}


		public override void OnShow()
		{
			m_page=1;
			// Clearing the cached JSON makes the first response replace the list rather than
			// append to it.
			m_jsonMessages = null;
			m_jsonFollows = null;
			m_jsonFollowers = null;
			
			m_SlideFrame.SetPosition(SLIDE_ORIGIN);
			
			deleteCount=0;
			
			
			Util.SetRenderCamerasRecursively(m_OrderFilter.transform, m_mainCamera);
			m_ButtonAddLoadPrefab.SetActive(false);
			// Parks the sort header at y=700 so _PlayHeaderSlideIn can tween it down; in other
			// states it stays hidden.
			TransformWrapper.SetLocalPositionY(m_OrderFilter.transform, 700f);
			
			if (Controller.GetCurrentStateNo() == StatusController.StatusState.FOLLOW_LIST) {
				_PlayHeaderSlideIn();
				
				m_SlideFrame.setArrowUpPosition(SLIDE_ORIGIN-90);
				m_OrderFilter.gameObject.SetActive(true);
			} else {
				m_SlideFrame.setArrowUpPosition(SLIDE_ORIGIN);
				m_OrderFilter.gameObject.SetActive(false);
			}
			
			// Get List
			GetList();
		}

		public void GetList()
		{
			// Only the three list states load data; in any other controller state the call does
			// nothing.
			if (Controller.GetCurrentStateNo() != StatusController.StatusState.FOLLOW_LIST &&
			    Controller.GetCurrentStateNo() != StatusController.StatusState.FOLLOWER_LIST &&
			    Controller.GetCurrentStateNo() != StatusController.StatusState.MESSAGE_LIST)
			    return;
					
			Hashtable param = new Hashtable();
			param.Add("page",m_page);		
						
			switch(currentListState){
			case ListState.MESSAGE:
				UiController.GetInstance().NativeSceneManager.ShowCommunicating();
				HTTP.AjaxRequest("friend/mutuallist", param,
			    (JSONObject data)=>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
					SetMessages(data.GetField("friends"));
					// mutualCount is the server's total, not the page size; drawList compares it
					// with the loaded rows to decide on the load-more button and the empty
					// message.
					m_mutualCount = (int)data.GetField("mutualCount").n;
					drawList();
				},
			    (RequestError requestError)=>
				{
					// On failure the page is rolled back and, if earlier pages are cached, the
					// existing list is redrawn.
					if(m_page>1){ m_page--; }
					if(m_jsonMessages!=null){ drawList(); }
					
				},null,
			    ()=>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
				);
				break;
			case ListState.FOLLOW:
				UiController.GetInstance().NativeSceneManager.ShowCommunicating();
				HTTP.AjaxRequest("friend/followlist", param,
			    (JSONObject data)=>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
					
					SetFollows(data.GetField("friends"));
					SetFollowCount((int)data.GetField("followCount").n);
					
					drawList(); 
				},
			    (RequestError requestError)=>
				{
					
				},null,
			    ()=>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
				);
				break;
				
			case ListState.FOLLOWER:
				if(m_deleteCount>0){
					// Shifts the page start back by the removed rows, assuming 10 per page: page 3
					// with 4 deletions gives 2*10-4 = 16. A result of 0, such as page 2 after 10
					// deletions, is sent as -1.
					int offset = (m_page-1)*10-m_deleteCount; 
					if(offset==0){ offset=-1; }
					param.Add("offset", offset);	
				}
				UiController.GetInstance().NativeSceneManager.ShowCommunicating();
				HTTP.AjaxRequest("friend/followerlist", param,
			    (JSONObject data)=>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
					
					SetFollowers(data.GetField("friends"));
					SetFollowerCount((int)data.GetField("followerCount").n);
					
					drawList(); 
				},
			    (RequestError requestError)=>
				{
					if(m_page>1){ m_page--; }
				},null,
			    ()=>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
				);

        // Runs right after the request is issued, not in its callback.
        ModelManager<InfoModelManager, InfoModel>.I.ClearModel();
				break;
			}
		}


		public override void OnHide()
		{
			// m_followPeople is parented under the sort header, not the slide frame, so
			// DestroySlideChild never removes it and it must be destroyed here.
			if( m_followPeople ) {
				Destroy(m_followPeople.gameObject);
			}
			m_noMessage.SetActive(false);
			HideDetail();
		}
		
		/// <summary>
		/// The first page is adopted as the list itself; later pages are appended entry by entry,
		/// skipping JSON nulls. SetFollows and SetFollowers follow the same rule.
		/// </summary>
		public void SetMessages(JSONObject friends){
			if(m_jsonMessages == null){
				m_jsonMessages = friends;
			}else{
				foreach(JSONObject j in friends.list){
					if(j.type!=JSONObject.Type.NULL){
							m_jsonMessages.Add(j);
					}
				}
			}
		}
		public void ResetMessages(){
			m_jsonMessages=null;
		}

		public void SetFollows(JSONObject friends){
			if(m_jsonFollows == null){
				m_jsonFollows = friends;
			}else{
				foreach(JSONObject j in friends.list){
					if(j.type != JSONObject.Type.NULL){
							m_jsonFollows.Add(j);
					}
				}
			}
		}		
		public void ResetFollows(){
			m_jsonFollows=null;
		}
		public void SetFollowers(JSONObject friends){
			if(m_jsonFollowers == null){
				m_jsonFollowers = friends;
			}else{
				foreach(JSONObject j in friends.list){
					if(j.type != JSONObject.Type.NULL){
							m_jsonFollowers.Add(j);
					}
				}
			}
		}
		public void ResetFollowers(){
			m_jsonFollowers=null;
		}
		
		public void SetFollowCount(int count){
			m_followCount = count;
		}
		/// <summary>
		/// Adjusts the total by a delta; a negative count lowers it.
		/// </summary>
		public void AddFollowCount(int count) {
			m_followCount+=count;
		}

		public void SetFollowerCount(int count){
			m_followerCount = count;
		}
		public void AddFollowerCount(int count) {
			m_followerCount+=count;
		}

		/// <summary>
		/// Rebuilds the whole list from cached JSON; y is a cursor that moves down 200 per row, and
		/// its final value sizes the scroll range.
		/// </summary>
		public void drawList(){
			float y = 0;
			DestroySlideChild();
			m_SlideFrame.gameObject.SetActive(true);
			switch(currentListState){
			case ListState.MESSAGE:
				if(m_mutualCount>0){
					foreach(JSONObject list in m_jsonMessages.list){
						UserStatusBox userStatusBox = Instantiate(m_userStatusBoxPrefab) as UserStatusBox;
						userStatusBox.gameObject.transform.parent = m_SlideFrame.OriginTrans;
						userStatusBox.gameObject.transform.localPosition = new Vector3(0.0f, y, -1.0f);
						userStatusBox.Init(list);
						userStatusBox.ShowMessage();
						userStatusBox.GetComponent<exSpriteBorder>().renderCamera = m_mainCamera;
						userStatusBox.setOnTouchCallback((UserStatusBox box) => {
							Controller.selectedFriend = userStatusBox.userInfo.userId;
							Controller.ChangeState(StatusController.StatusState.MESSAGE);
							});
						y -= 200.0f;
					}
					// The load-more button appears only while fewer rows are loaded than the
					// total, e.g. 10 of 23 followers.
					if(m_jsonMessages.list.Count<m_mutualCount){
						y-=50.0f;
						GameObject addLoadButton = Instantiate(m_ButtonAddLoadPrefab) as GameObject;
						addLoadButton.SetActive(true);
						addLoadButton.gameObject.transform.parent = m_SlideFrame.OriginTrans;
						addLoadButton.gameObject.transform.localPosition = new Vector3(0.0f, y, -1.0f);
						y-=50.0f;
					}
					m_noMessage.SetActive(false);
				}else{
					m_noMessage.SetActive(true);
				}
				break;
			case ListState.FOLLOW:
			case ListState.FOLLOW_DETAIL:

			// The follow header is recreated on every draw because it lives outside the slide
			// frame.
			if(m_followPeople)
				Destroy(m_followPeople.gameObject);
			m_followPeople = Instantiate(m_followPeoplePrefab) as FollowPeople;
			m_followPeople.Init(m_followCount);
			m_followPeople.transform.parent = m_OrderFilter.transform;
			m_followPeople.transform.localPosition = new Vector3(-120.0f, y+45.0f, -1.0f);
			y-=50.0f;
			
			// Rows are first placed in server order, then DrawFollowList reorders and repositions
			// them by the current sort; this list shows no load-more button.
			if(m_followCount>0){
				m_followStatus = new List<UserStatusBox>();
				foreach(JSONObject list in m_jsonFollows.list){
					UserStatusBox userStatusBox = Instantiate(m_userStatusBoxPrefab) as UserStatusBox;
					userStatusBox.gameObject.transform.parent = m_SlideFrame.OriginTrans;
					userStatusBox.gameObject.transform.localPosition = new Vector3(0.0f, y, -1.0f);
					userStatusBox.Init(list);
					m_followStatus.Add(userStatusBox);
					userStatusBox.GetComponent<exSpriteBorder>().renderCamera = m_mainCamera;
					userStatusBox.setOnTouchCallback((UserStatusBox box) => {
						ShowDetail(box);}
					);
					y-=200.0f;
				}
				DrawFollowList();
			}else{
				TextMesh noFriendText = Instantiate(m_noFriendPrefab) as TextMesh;
				noFriendText.gameObject.transform.parent = m_SlideFrame.OriginTrans;
				noFriendText.gameObject.transform.localPosition = new Vector3(0.0f, y-100.0f, -1.0f);
				noFriendText.text = Util.Translate("FRIEND_NOT_FOLLOW");				
			}
				break;
			case ListState.FOLLOWER:
			case ListState.FOLLOWER_DETAIL:
				FollowerPeople followerPeople = Instantiate(m_followerPeoplePrefab) as FollowerPeople;
				followerPeople.Init(m_followerCount);
				followerPeople.transform.parent = m_SlideFrame.OriginTrans;
				followerPeople.transform.localPosition = new Vector3(0.0f, y, -1.0f);
				y-=70.0f;
				if(m_followerCount>0){
					foreach(JSONObject list in m_jsonFollowers.list){
						UserStatusBox userStatusBox = Instantiate(m_userStatusBoxPrefab) as UserStatusBox;
						userStatusBox.gameObject.transform.parent = m_SlideFrame.OriginTrans;
						userStatusBox.gameObject.transform.localPosition = new Vector3(0.0f, y, -1.0f);
						userStatusBox.Init(list);
						userStatusBox.GetComponent<exSpriteBorder>().renderCamera = m_mainCamera;
						userStatusBox.setOnTouchCallback((UserStatusBox box) => {
							ShowDetail(box);}
						);
						y-=200.0f;
					}
					if(m_jsonFollowers.list.Count<m_followerCount){
						y-=50.0f;
						GameObject addLoadButton = Instantiate(m_ButtonAddLoadPrefab) as GameObject;
						addLoadButton.SetActive(true);
						addLoadButton.gameObject.transform.parent = m_SlideFrame.OriginTrans;
						addLoadButton.gameObject.transform.localPosition = new Vector3(0.0f, y, -1.0f);
						y-=50.0f;
					}
				}else{
					TextMesh noFanText = Instantiate(m_noFriendPrefab) as TextMesh;
					noFanText.gameObject.transform.parent = m_SlideFrame.OriginTrans;
					noFanText.gameObject.transform.localPosition = new Vector3(0.0f, y, -1.0f);
					noFanText.text = Util.Translate("FRIEND_NOT_FOLLOWER");				
				}
			break;
			}
			// Converts the used height into a scroll range, leaving about 1000 units visible. Ten
			// followers plus the button give y = -70-2000-100 = -2170, so maxY = 1170 and the
			// range is 1290; three followers give maxY = -330, so the range is 0.
			float maxY = - (y + 1000.0f);
			m_SlideFrame.SetSlideRange( maxY<0.0f ? 0.0f : maxY + 120f );
			m_SlideFrame.SetEnable(true);
		}
		
		public void DestroySlideChild()
		{
			// The count is read once; because Destroy takes effect at the end of the frame, the
			// children stay indexable for the whole loop.
			int childCount = m_SlideFrame.OriginTrans.childCount;
			for (int i = 0; i < childCount; ++i)
			{
				GameObject go = m_SlideFrame.OriginTrans.GetChild(i).gameObject;
				Destroy(go);
			}
			
		}
		
		/// <summary>
		/// From MESSAGE the state is left unchanged; the detail box still opens.
		/// </summary>
		public void ShowDetail(UserStatusBox userStatusBox){
			switch(currentListState){
			case ListState.FOLLOW:
				currentListState = ListState.FOLLOW_DETAIL;
				break;
			case ListState.FOLLOWER:
				currentListState = ListState.FOLLOWER_DETAIL;
				break;
			}
			m_friendDetailBox.Init(this,userStatusBox);
		}
		
		public void HideDetail(){
			switch(currentListState){
			case ListState.FOLLOW_DETAIL:
				currentListState = ListState.FOLLOW;
				break;
			case ListState.FOLLOWER_DETAIL:
				currentListState = ListState.FOLLOWER;
				break;
			}
			m_friendDetailBox.Hide();
		}

        /// <summary>
        /// Back closes an open detail box first; only from a plain list state does it return to the
        /// friend top screen.
        /// </summary>
        public override void OnTouchBackButton()
        {
			switch(currentListState) {
			case ListState.FOLLOW_DETAIL:
			case ListState.FOLLOWER_DETAIL:
				HideDetail();
				break;
				
			default:
  				Controller.ChangeState(StatusController.StatusState.FRIEND_TOP);
				break;
			}
             
            
        }
		
		/// <summary>
		/// Only the vertical component of a drag scrolls the frame.
		/// </summary>
		public void OnMove(Vector2 move)
		{
			m_SlideFrame.Move(move.y);
		}
	
		public Object GetObject()
		{
			return this;
		}

		/// <summary>
		/// Sorts descending by join time, update time or level, then stacks the rows 200 apart
		/// starting at -70. OrderByDescending is stable, so ties keep their previous order.
		/// </summary>
		public void DrawFollowList()
		{
			if (m_followStatus == null)
				return;

			switch( m_orderFollow ) {
			case OrderFollowState.ENTRY:
				m_followStatus = m_followStatus.OrderByDescending(j => j.userInfo.createdAt).ToList();
				break;
			case OrderFollowState.TIME:
				m_followStatus = m_followStatus.OrderByDescending(j => j.userInfo.updatedAt).ToList();
				break;
			case OrderFollowState.RANK:
				m_followStatus = m_followStatus.OrderByDescending(j => j.userInfo.level).ToList();
				break;
			}
			
			float y = -70.0f;
			if(m_followCount>0){
				foreach(UserStatusBox userStatusBox in m_followStatus){
					userStatusBox.gameObject.transform.parent = m_SlideFrame.OriginTrans;
					userStatusBox.gameObject.transform.localPosition = new Vector3(0.0f, y, -1.0f);
					userStatusBox.GetComponent<exSpriteBorder>().renderCamera = m_mainCamera;
					y-=200.0f;
				}
			}
			
		}

		public void ChangeSortButton()
		{
			for( int i = 0 ; i < m_OrderFollow.Count ; i++ ) {
				m_OrderFollow[i].SetActive(false);
			}
			// Hides every sort button, then shows the one whose index equals the current sort
			// value.
			m_OrderFollow[(int)m_orderFollow].SetActive(true);
		}

		/// <summary>
		/// Cycles ENTRY, TIME, RANK, then back to ENTRY, and refreshes the button and the row
		/// order.
		/// </summary>
		public void OnTouchFollowOrderButton()
		{
			switch( m_orderFollow ) {
			case OrderFollowState.ENTRY:
				m_orderFollow = OrderFollowState.TIME;
				break;
			case OrderFollowState.TIME:
				m_orderFollow = OrderFollowState.RANK;
				break;
			case OrderFollowState.RANK:
				m_orderFollow = OrderFollowState.ENTRY;
				break;
			}
			ChangeSortButton();
			DrawFollowList();
		}

		private void _PlayHeaderSlideIn()
		{
			// Slides the sort header from 700 to 300 over 0.25 seconds by setting its local y on
			// each tween update.
			iTween.ValueTo(m_OrderFilter.gameObject, iTween.Hash(
				"from", 700.0f,
				"to", 300.0f,
				"time", 0.25f,
				"easetype", iTween.EaseType.linear,
				"onupdate",(System.Action<float>)((val) =>
			                                  {
					TransformWrapper.SetLocalPositionY(m_OrderFilter.transform, (float)val);
				})
			));
		}
		
		/// <summary>
		/// Requests the next page; the response is appended to the cached list before drawList
		/// redraws it.
		/// </summary>
		public void OnTouchAddLoadButton()
		{
			m_page++;
			GetList();
		}
	}
}
