/*
 * Lists the cooperative stages returned by a CoopManager stage search and lets the player pick
 * one. The pick is written into the lobby, sent with NotifyStageSelected, and the view moves to
 * COOP_PARTY. OnShow shows a communicating indicator, registers socket handlers and starts the
 * search. The object stays inactive until OnSearchReceived fills a pool of reusable buttons, sizes
 * the slide frame and shows the screen. Vertical drags arrive through ISlideEventReceiver and
 * scroll the frame. OnHide hides the pooled buttons and removes every handler that OnShow and
 * OnSearchReceived added.
 */
using UnityEngine;
using Tallafen.Common;
using Tallafen.Coop;
using System.Collections.Generic;
using System.Linq;
namespace Tallafen.Quest.Coop
{
	public sealed class CoopStageListView : MultiPlayViewBase, ISlideEventReceiver
	{
		private const float DEFAULT_SLIDE_Y = 280f;
		/// <summary>
		/// Scrolling is enabled only when more than this many buttons are shown.
		/// </summary>
		private const int SLIDE_BUTTON_MAX_PER_PAGE = 5;
		/// <summary>
		/// Vertical spacing between buttons and the unit of the slide range.
		/// </summary>
		private const float DEFAULT_BUTTON_LENGTH = 160f;
		
		[SerializeField] private Prefab m_prefab;
		[SerializeField] SlideFrame m_SlideFrame;
		[SerializeField] Transform m_ListField;
		[SerializeField] ChangeDifficultyButton m_ChangeDifficultyButton;
		
		private CoopStageListModel m_CoopStageList;
		/// <summary>
		/// Only stages whose level equals this value are listed.
		/// </summary>
		private int m_CurrentLevel = 1;
        /// <summary>
        /// Pooled across shows: buttons are created only when a list is longer than any earlier one
        /// and are never destroyed here.
        /// </summary>
        private List<CoopStageListView_SelectButton> m_StageButtons = new List<CoopStageListView_SelectButton>();
        
		[System.Serializable]
		class Prefab
		{
			public CoopStageListView_SelectButton selectButton;
		}
		
		protected override void OnInit () {
			// No list exists yet, so the frame starts with zero slide range and scrolling off.
			m_SlideFrame.Init(DEFAULT_SLIDE_Y);
			m_SlideFrame.SetSlideRange(0f);
			m_SlideFrame.SetEnable(false);

			this.gameObject.SetActive(false);
		}
		
		protected override void OnShow () {

			m_View.Controller.UiController.SetHeaderVisible(true);
			m_View.Controller.UiController.SetFooterVisible(false);
			m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_QUEST_SELECT"));
			// The indicator is taken down in OnSearchReceived on both the empty and the filled
			// path.
			m_View.Controller.UiController.NativeSceneManager.ShowCommunicating();

			// Socket 通信
			CoopManager.I.AddEvent(PACKET_TYPE.DISCONNECT, (slotInfo, coopModel) => Socket_Disconnected(slotInfo, coopModel));
			CoopManager.I.AddEvent(PACKET_TYPE.ROOM_LEAVE, (slotInfo, coopModel) => Socket_Leaved(slotInfo, coopModel));

			CoopManager.I.OnConnectErrorAction += MySocket_Disconnected;

			CoopManager.I.SearchStageList(CoopManager.MultiType.Coop, OnSearchReceived);
			m_View.Controller.UiController.AddSlideEventReceiver(this);
		}
		protected override void OnHide () {
			// Socket 通信解除
			CoopManager.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
			CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);

			CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;

			this.gameObject.SetActive(false);
			// OnSearchReceived subscribes each button again on every show. Without this removal a
			// reused button would call OnSelectButton once for each earlier show. Hiding also
			// keeps buttons beyond a shorter new list out of sight.
			m_StageButtons.ForEach(button => {
				button.Hide();
				button.OnSelect -= OnSelectButton;
			});
			m_View.Controller.UiController.RemoveSlideEventReceiver(this);
		}
		
		private void OnSearchReceived(bool success, CoopStageListModel coopStageList) {
			// The success flag is not read; only the contents of the model decide the layout.
			m_CoopStageList = coopStageList;
            // An empty or failed search shows the screen with no stages and takes the indicator
            // down.
            if(m_CoopStageList == null || m_CoopStageList.result == null || m_CoopStageList.result.stages.Count == 0)
            {
                this.gameObject.SetActive(true);
                m_View.Controller.UiController.NativeSceneManager.HideLoading();
                return;
            }
			List<CoopStageModel.CoopStage> list = m_CoopStageList.result.stages.Where(c => c.level == this.m_CurrentLevel).ToList();
			if(list.Count > 0) {
				var questContext = QuestManager.I.GetContext();
				var basicStageId = questContext != null ? questContext.SelectedLevel : 1;
				int cnt = 0;
				foreach(var coopStage in list) {
					CoopStageListView_SelectButton button;
					// Reuses the pooled button at this index when one exists, otherwise creates
					// and places a new one.
					if (m_StageButtons.Count > cnt)
					{
						button = m_StageButtons[cnt];
					}
					else {
						button = Instantiate(m_prefab.selectButton) as CoopStageListView_SelectButton;
						button.gameObject.name = string.Format("StageButton_{0}", cnt + 1);
						button.transform.parent = m_ListField;
						button.transform.localPosition = Vector3.zero;
						// The first button sits at y = -160, the second at -320, and so on below
						// m_ListField.
						button.transform.SetLocalPositionY(-DEFAULT_BUTTON_LENGTH * (cnt + 1));
						m_StageButtons.Add(button);
					}
					button.Init();
					button.OnSelect += OnSelectButton;
					button.Show(coopStage);
					cnt ++;
				}
                m_SlideFrame.ResetPosition();
                m_SlideFrame.SetEnable(cnt > SLIDE_BUTTON_MAX_PER_PAGE);
                // With 7 stages, extra = 7 + 1 - 5 = 3, so the range is 480 and scrolling is on.
                // With 3 stages extra is -1, clamped to 0. With 5 stages the range is 160 but
                // scrolling stays off.
                int extra = cnt + 1 - SLIDE_BUTTON_MAX_PER_PAGE;
                if (extra < 0) extra = 0;
                m_SlideFrame.SetSlideRange(DEFAULT_BUTTON_LENGTH * extra);
			}

			this.gameObject.SetActive(true);
			m_View.Controller.UiController.NativeSceneManager.HideLoading();

		}
		
		private void OnSelectButton(CoopStageModel.CoopStage stage) {
			// The level comes from the difficulty button, not from the search result, and is
			// written onto the stage before it is stored and sent.
			stage.level = m_ChangeDifficultyButton.SelectedLevel;
			CoopManager.I.UserLobby.stageId = stage.id;
			CoopManager.I.UserLobby.level = stage.level;

			CoopManager.I.NotifyStageSelected(stage);
			this.m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PARTY);
		}
		
		public override void OnTouchBackButton () {
			CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result) => {
				this.m_View.Controller.CloseCoopAndGotoTop();
			});
		}

		public void OnMove(Vector2 move) {
			// Only the vertical component of the drag is used.
			m_SlideFrame.Move (move.y);
		}

		public Object GetObject() {
			return this;
		}

		private void MySocket_Disconnected() {
			// Unsubscribing first means repeated connection errors open only one dialog. The -= in
			// OnHide is then a harmless no-op.
			CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;
			PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"), (PopupDialog.ButtonType type) => {
				CoopManager.I.Close();
				this.m_View.Controller.CloseCoopAndGotoTop();
			});
		}

		private void Socket_Disconnected(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
			if(slotInfo == null)
				return;

			CoopManager.I.DeletePlayer(slotInfo);
			string message = string.Format(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_USER"), slotInfo.userInfo.nm);
			PopupDialog.I.OpenOk(message, (PopupDialog.ButtonType type) => {
				// Unlike the waiting screen, there is no host branch or flag here. The room is
				// left only if at most one player remains when OK is pressed.
				if(CoopManager.I.PlayerNum <= 1)
					CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result) => {
						this.m_View.Controller.CloseCoopAndGotoTop();
					});
			});
		}
		
		private void Socket_Leaved(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
			if(slotInfo == null)
				return;

			CoopManager.I.DeletePlayer(slotInfo);
			string message = string.Format(Util.Translate("QUEST_POPUP_DESC_LEAVE_USER"), slotInfo.userInfo.nm);
			PopupDialog.I.OpenOk(message, (PopupDialog.ButtonType type) => {
				if(CoopManager.I.PlayerNum <= 1)
					CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result) => {
						this.m_View.Controller.CloseCoopAndGotoTop();
					});
			});
		}
	}

}
