/*
 * Lists the server's serial-code campaigns in a scrollable frame below a friend-search banner.
 * OnShow requests the campaign list. When the reply holds campaigns, DrawList rebuilds the frame's
 * children and sets how far the frame may scroll. OnMove forwards vertical drags to the frame for
 * as long as the view is registered as a slide receiver, from OnInit until OnDestroy.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class SerialView : ViewBase<StatusController>, ISlideEventReceiver
	{
		private JSONObject m_campaignsJson;
		
		[SerializeField]
		private SerialBox m_serialBoxPrefab;
		/// <summary>
		/// Holds only the most recently created box. Earlier boxes are reached only through the
		/// frame's children.
		/// </summary>
		private SerialBox m_serialBox;
		public SlideFrame SlideFrame
		{
			get { return m_SlideFrame; }
		}
		[SerializeField]
		private SlideFrame m_SlideFrame;
		
		[SerializeField]
		private FriendSearchBanner m_friendSearchBannerPrefab;
		private FriendSearchBanner m_fridndSearchBanner;
		
		protected override void OnInit()
		{
			m_SlideFrame.Init(-85);
			m_SlideFrame.setArrowUpPosition(-15);
			m_SlideFrame.setArrowDownPosition(-740);
			m_SlideFrame.SetSlideRange(0);
			m_SlideFrame.SetEnable(false);
			Controller.UiController.AddSlideEventReceiver(this);
		}
		
		public void DrawList()
		{
			DestroySlideChild();
			// Boxes start 160 units lower when StatusController.m_IsShFrIn is set. The banner
			// itself always sits at 0.
			float offsetY = !StatusController.m_IsShFrIn ? 0 : -160;
			
			m_fridndSearchBanner = Instantiate(m_friendSearchBannerPrefab) as FriendSearchBanner;
			m_fridndSearchBanner.Init();
			m_fridndSearchBanner.transform.parent = m_SlideFrame.OriginTrans;
			m_fridndSearchBanner.transform.localPosition = new Vector3(0, 0, 0);
			
			// for serverStatus campaign
			if (m_campaignsJson.type != JSONObject.Type.NULL) {
				foreach(JSONObject json in m_campaignsJson.list) {
					m_serialBox = Instantiate(m_serialBoxPrefab) as SerialBox;
					m_serialBox.Init(json);
					m_serialBox.transform.parent = m_SlideFrame.OriginTrans;
					m_serialBox.transform.localPosition = new Vector3(0, offsetY, 0);
					offsetY += -160;
				}
			}
			
			// The scroll range is how far the next row position has gone past 800. For example,
			// with the flag off, seven campaigns leave offsetY at -1120, giving a range of 320.
			// Five or fewer leave it at -800 or above, so the range is 0.
			if (offsetY < -800) {
				m_SlideFrame.SetSlideRange(-offsetY - 800);
			} else {
				m_SlideFrame.SetSlideRange(0);
			}
			m_SlideFrame.SetEnable(true);
		}
		
		public void DestroySlideChild()
		{
			// The count is read once. Destroy is deferred to the end of the frame, so the indexes
			// stay valid throughout the loop.
			int childCnt = m_SlideFrame.OriginTrans.childCount;
		    for (int i = 0 ; i < childCnt ; i++) {
		        GameObject go = m_SlideFrame.OriginTrans.GetChild(i).gameObject;
		        Destroy(go);
			}
		}
		
		public override void OnShow()
		{
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			Controller.UiController.SetTitle(Util.Translate("SERIAL_TITLE"));
			m_SlideFrame.ResetPosition();
			HTTP.AjaxRequest("campaign/list", null,
							(JSONObject data) => {
								UiController.GetInstance().NativeSceneManager.HideLoading();
								// Without a campaigns field the list is not redrawn, and the
								// previous rows stay.
								if (data.HasField("campaigns")) {
									m_campaignsJson = data.GetField("campaigns");
									DrawList();
								}
							}, null, null,
							()=>{
								// サーバー側の処理を終えてからサーバー通信リトライ画面に遷移
								UiController.GetInstance().NativeSceneManager.HideLoading();
							}
			);
		}
		
		public override void OnHide()
		{
			m_SlideFrame.SetEnable(false);
		}
		
		public override void OnTouchBackButton()
		{
			Controller.ChangeState(StatusController.StatusState.TOP);
		}
		
		public void OnMove(Vector2 move)
		{
			float delY = move.y;
			m_SlideFrame.Move(delY);
		}
		
		public Object GetObject()
		{
			return this;
		}
	    
		void OnDestroy()
		{
			if (Controller != null && Controller.UiController != null) {
				Controller.UiController.RemoveSlideEventReceiver(this);
			}
		}
	}
}
