/*
 * Shows the waiting screen of a cooperative room until a STAGE_SELECTED packet names the stage,
 * then after two seconds moves the multiplayer view on to COOP_PARTY. OnShow registers handlers
 * with CoopManager for disconnects, room leaves, stage selection and this client's own connection
 * error, and OnHide removes them, so the two must stay paired. Every handler and the delayed timer
 * read m_ForceClose, so whichever path first commits to leaving wins. The later paths then do
 * nothing.
 */
using UnityEngine;
using Tallafen.Common;
using Tallafen.Coop;

namespace Tallafen.Quest.Coop
{
	public class CoopRuleWaiting : MultiPlayViewBase
	{
		[SerializeField] private TextMesh m_WaitingText;
		[SerializeField] private TextMesh m_FinishText;
		[SerializeField] private CoopCharaReadyView_PartnerDeck_None m_Waiting;
		[SerializeField] private CoopStageListView_SelectButton m_CoopStageListView_SelectButton;
		[SerializeField] private ChangeDifficultyButton m_ChangeDifficultyButton;
		[SerializeField] private TextMesh m_Navigation;

		/// <summary>
		/// Set once the screen has committed to leaving: by the back button, this client's
		/// connection error, the host dropping, or the last partner going. OnShow clears it, and
		/// the stage-selected timer and every socket handler return early or skip leaving while it
		/// is set.
		/// </summary>
		private bool m_ForceClose;

		protected override void OnInit () {
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// Starts in the waiting layout: waiting text and indicator visible, while the finish text,
		/// stage button, difficulty button and navigation stay hidden until a stage arrives.
		/// </summary>
		protected override void OnShow () {
			m_ForceClose = false;
			this.m_View.Controller.UiController.SetHeaderVisible(true);
			this.m_View.Controller.UiController.SetFooterVisible(false);
			this.m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_RULE"));

			m_WaitingText.gameObject.SetActive(true);
			m_FinishText.gameObject.SetActive(false);
			m_CoopStageListView_SelectButton.gameObject.SetActive(false);
			m_ChangeDifficultyButton.gameObject.SetActive(false);
			m_Navigation.gameObject.SetActive(false);

			m_Waiting.Init("待機中");

			// These handlers are removed by packet type in OnHide rather than by delegate, so the
			// lambdas need no stored reference.
			CoopManager.I.AddEvent(PACKET_TYPE.DISCONNECT, (slotInfo, coopModel) => Socket_Disconnected(slotInfo, coopModel));
			CoopManager.I.AddEvent(PACKET_TYPE.ROOM_LEAVE, (slotInfo, coopModel) => Socket_Leaved(slotInfo, coopModel));
			CoopManager.I.AddEvent(PACKET_TYPE.STAGE_SELECTED, (slotInfo, coopModel) => Socket_StageSelectEnd(slotInfo, coopModel));

			CoopManager.I.OnConnectErrorAction += MySocket_Disconnected;

			this.gameObject.SetActive(true);
			m_Waiting.Show();
		}
		/// <summary>
		/// Undoes every registration made in OnShow, so a hidden screen no longer reacts to room
		/// packets or connection errors.
		/// </summary>
		protected override void OnHide () {
			CoopManager.I.RemoveEvent(PACKET_TYPE.DISCONNECT);
			CoopManager.I.RemoveEvent(PACKET_TYPE.ROOM_LEAVE);
			CoopManager.I.RemoveEvent(PACKET_TYPE.STAGE_SELECTED);

			CoopManager.I.OnConnectErrorAction -= MySocket_Disconnected;
			this.gameObject.SetActive(false);
		}
		public override void OnTouchBackButton() {
			// Setting the flag before LeaveRoom makes the pending two-second timer and any late
			// socket packet do nothing while the room is left. The LeaveRoom result is ignored and
			// the quest controller always returns to TOP.
			m_ForceClose = true;
			CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result) => {
				this.m_View.Controller.ChangeState(QuestController.State.TOP);
			});
		}

		protected void Socket_StageSelectEnd(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
			// Throws InvalidCastException if the packet model is not a Coop_Model_Stage_Selected.
			var socket_Receive = (Coop_Model_Stage_Selected)coopModel;
			var coopStage = socket_Receive.coopStage;
			CoopManager.I.UserLobby.stageId = coopStage.id;
			CoopManager.I.UserLobby.level = coopStage.level;

			m_CoopStageListView_SelectButton.Show(coopStage);
			
			// The chosen stage is shown only for display: disabling the button's collider stops it
			// from being touched.
			m_CoopStageListView_SelectButton.SetEnable(false);

			m_FinishText.gameObject.SetActive(true);
			m_WaitingText.gameObject.SetActive(false);
			m_Navigation.gameObject.SetActive(true);
			m_Waiting.Hide();

			// The timer does nothing if the room is being left within the two seconds.
			Util.SetTimeout(() => {
				if(m_ForceClose)
					return;
				this.m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PARTY);
			}, 2f);
		}

		protected void MySocket_Disconnected() {
			// Only the first connection error opens a dialog. This exit closes the CoopManager
			// connection instead of calling LeaveRoom as the other exits do.
			if(m_ForceClose)
				return;
			m_ForceClose = true;

			PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"), (PopupDialog.ButtonType type) => {
				CoopManager.I.Close();
				this.m_View.Controller.CloseCoopAndGotoTop();
			});
		}

		/// <summary>
		/// Packets without a slot are ignored. DeletePlayer runs before PlayerNum is read, so the
		/// count already excludes the player who dropped.
		/// </summary>
		protected void Socket_Disconnected(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
			if(slotInfo == null)
				return;

			if(m_ForceClose)
				return;

			CoopManager.I.DeletePlayer(slotInfo);

			// A dropped host ends the session for everyone left: the flag is set at once, and
			// pressing OK leaves the room and closes the coop flow.
			if(slotInfo.IsHost) {
				m_ForceClose = true;
				PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_HOST_USER"), (PopupDialog.ButtonType type) => {
					CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result) => {
						this.m_View.Controller.CloseCoopAndGotoTop();
					});
				});
			}
			else {
				// For example, in a two-player room one partner drops, PlayerNum becomes 1 and
				// this client is alone, so the room is left once OK is pressed. With partners
				// still present the dialog only informs.
				if(CoopManager.I.PlayerNum <= 1)
					m_ForceClose = true;
				string message = string.Format(Util.Translate("QUEST_POPUP_DESC_DISCONNECT_USER"), slotInfo.userInfo.nm);
				PopupDialog.I.OpenOk(message, (PopupDialog.ButtonType type) => {
					// The flag is read when OK is pressed, not when the dialog opens.
					if(m_ForceClose)
						CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result) => {
							this.m_View.Controller.CloseCoopAndGotoTop();
						});
				});
			}
		}
		
		/// <summary>
		/// Same flow as Socket_Disconnected, using the leave messages instead of the disconnect
		/// ones.
		/// </summary>
		protected void Socket_Leaved(Tallafen.Common.RoomModel.SlotInfo slotInfo, Coop_Model_Base coopModel) {
			if(slotInfo == null)
				return;
			if(m_ForceClose)
				return;

			CoopManager.I.DeletePlayer(slotInfo);

			if(slotInfo.IsHost) {
				m_ForceClose = true;
				PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_LEAVE_HOST_USER"), (PopupDialog.ButtonType type) => {
					CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result) => {
						this.m_View.Controller.CloseCoopAndGotoTop();
					});
				});
			}
			else {
				if(CoopManager.I.PlayerNum <= 1)
					m_ForceClose = true;
				string message = string.Format(Util.Translate("QUEST_POPUP_DESC_LEAVE_USER"), slotInfo.userInfo.nm);
				PopupDialog.I.OpenOk(message, (PopupDialog.ButtonType type) => {
					if(m_ForceClose)
						CoopManager.I.LeaveRoom(CoopManager.I.IsRoomOwner(), (bool result) => {
							this.m_View.Controller.CloseCoopAndGotoTop();
						});
				});
			}
		}

	}
}
