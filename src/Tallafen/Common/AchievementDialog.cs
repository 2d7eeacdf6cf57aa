/*
 * Shows one achievement item inside the shared popup. Init must run first: it finds the child
 * objects by fixed paths, caches them, clears their text and hides the dialog. SetData then fills
 * every field from an ArugiraChallengeItem and picks one of three layouts: completed, achieved but
 * not yet received, or still in progress. OnReceive and OnClose pass the player's choice back to
 * the PopupDialog that owns this dialog.
 */
using UnityEngine;
using Tallafen.Farm;

namespace Tallafen.Common {
	public class AchievementDialog : MonoBehaviour {
		private PopupDialog m_PopupDialog;
		private exSpriteBorder m_Frame;
		private exSpriteBorder m_WoodBoard;
		private exAtlas m_WoodBoardAtlas;
		private SpriteRenderer m_ItemIcon;
		private SpriteRenderer m_ClearIcon;
		private AutoResizeTextMesh m_ItemName;
		private TextMesh m_ItemId;
		private GameObject m_Meter;
		private exSpriteFont m_MeterText;
		private exSpriteBorder m_MeterBoarder;
		private AutoNewLineTextMesh m_Desc;
		private TextMesh m_PointText;
		private TextMesh m_CookieText;
		private GeneralButton m_ReceiveButton;

		/// <summary>
		/// Each layout pairs a frame height with a Y position; the taller frame and the higher
		/// position leave room for the receive button.
		/// </summary>
		private readonly float FRAME_HEIGHT_NO_BUTTON = 360f;
		private readonly float FRAME_HEIGHT_WITH_BUTTON = 460f;
		private readonly float DIALOG_POS_Y_NO_BUTTON = 40f;
		private readonly float DIALOG_POS_Y_WITH_BUTTON = 105f;

		public Transform ButtonTrans {
			get {
				return m_ReceiveButton.transform;
			}
		}

		public void Init(PopupDialog dialog, exSpriteBorder frame) {
			m_PopupDialog = dialog;
			m_Frame = frame;
			// These child paths must match the prefab; if one is missing, FindChild returns null
			// and the GetComponent call on it throws.
			m_WoodBoard = transform.FindChild("Item").GetComponent<exSpriteBorder>();
			// The atlas is kept so that SetData can switch the board between the "ListWood" and
			// "ListWoodClear" sprites by name.
			m_WoodBoardAtlas = m_WoodBoard.atlas;
			m_ItemIcon = m_WoodBoard.transform.FindChild("Icon").GetComponent<SpriteRenderer>();
			m_ClearIcon = m_WoodBoard.transform.FindChild("ClearIcon").GetComponent<SpriteRenderer>();
			m_ItemName = m_WoodBoard.transform.FindChild("Title").GetComponent<AutoResizeTextMesh>();
			m_ItemName.SetText(string.Empty);
			m_ItemId = m_WoodBoard.transform.FindChild("Id").GetComponent<TextMesh>();
			m_ItemId.text = string.Empty;
			m_Meter = m_WoodBoard.transform.FindChild("Meter").gameObject;
			m_MeterBoarder = m_Meter.transform.FindChild("Meter").GetComponent<exSpriteBorder>();
			m_MeterText = m_MeterBoarder.transform.FindChild("Text").GetComponent<exSpriteFont>();
			m_MeterText.text = string.Empty;
			m_Desc = transform.FindChild("Middle/Desc").GetComponent<AutoNewLineTextMesh>();
			m_Desc.Init(440f);
			m_Desc.SetText(string.Empty);
			m_PointText = transform.FindChild("Bottom/Point/Text").GetComponent<TextMesh>();
			m_PointText.text = string.Empty;
			m_CookieText = transform.FindChild("Bottom/Cookie/Text").GetComponent<TextMesh>();
			m_CookieText.text = string.Empty;
			m_ReceiveButton = transform.FindChild("ReceiveButton").GetComponent<GeneralButton>();
			// The dialog stays hidden until SetData activates it.
			SetActive(false);
		}

		public void OnReceive() {
			m_PopupDialog.OnOk();
			// The achievement sound plays 0.3 seconds after the popup is answered, not at the same
			// moment.
			Util.SetTimeout(() => {
				App.PlaySound("FARM_GOAL_ACHIEVEMENT", 1f, false);
			}, 0.3f);
		}

		/// <summary>OnCancel() と分けて定義しておく</summary>
		public void OnClose() {
			if(UiController.GetInstance().NativeSceneManager.TutorialManager.CurrentTutorialId == 202) {
				// 達成称号チュートリアル中は閉じられないようにする
				return;
			}
			m_PopupDialog.OnCancel();
		}

		public void SetData(ArugiraChallengeItem item) {
			SetActive(true);
			// Completed is tested first, so an item that is both completed and achieved gets the
			// completed layout, with no button.
			if(item.IsCompleted) {
				m_WoodBoard.SetBorder(m_WoodBoard.guiBorder, m_WoodBoardAtlas, m_WoodBoardAtlas.GetIndexByName("ListWood"));
				m_ClearIcon.sprite = item.CompleteSprite;
				m_ClearIcon.gameObject.SetActive(true);
				m_ReceiveButton.gameObject.SetActive(false);
				m_Frame.height = FRAME_HEIGHT_NO_BUTTON;
				transform.SetLocalPositionY(DIALOG_POS_Y_NO_BUTTON);
			} else if(item.IsAchieved) {
				m_WoodBoard.SetBorder(m_WoodBoard.guiBorder, m_WoodBoardAtlas, m_WoodBoardAtlas.GetIndexByName("ListWoodClear"));
				m_ClearIcon.sprite = item.ClearSprite;
				m_ClearIcon.gameObject.SetActive(true);
				m_ReceiveButton.gameObject.SetActive(true);
				m_Frame.height = FRAME_HEIGHT_WITH_BUTTON;
				transform.SetLocalPositionY(DIALOG_POS_Y_WITH_BUTTON);
			} else {
				// In progress: plain board, no clear icon and no button.
				m_WoodBoard.SetBorder(m_WoodBoard.guiBorder, m_WoodBoardAtlas, m_WoodBoardAtlas.GetIndexByName("ListWood"));
				m_ClearIcon.gameObject.SetActive(false);
				m_ReceiveButton.gameObject.SetActive(false);
				m_Frame.height = FRAME_HEIGHT_NO_BUTTON;
				transform.SetLocalPositionY(DIALOG_POS_Y_NO_BUTTON);
			}
			m_ItemName.SetText(item.Title);
			m_ItemId.text = item.ItemNumberStr;
			if(item.IsNeedMeter) {
				var finalCount = item.UserCount;
				var needCount = item.NeedCount;
				// The count is clamped so the bar never runs past full; UserCount 7 with NeedCount
				// 5 shows "5/5".
				if(finalCount > needCount) {
					finalCount = needCount;
				}
				// A zero count disables the bar border. This also skips the division when the
				// clamp has brought the count down to a NeedCount of 0.
				if(finalCount == 0) {
					m_MeterBoarder.enabled = false;
				} else {
					m_MeterBoarder.enabled = true;
					// The width runs from 20 to 196 because 176f makes the math floating point; 2
					// of 8 gives 176*2/8+20 = 64.
					m_MeterBoarder.width = 176f * finalCount / needCount + 20f;
				}
				m_MeterText.text = finalCount.ToString() + "/" + needCount.ToString();
				m_Meter.SetActive(true);
			} else {
				m_Meter.SetActive(false);
			}
			m_ItemIcon.sprite = item.ItemIconSprite;
			m_Desc.SetText(item.Desc);
			m_PointText.text = item.Exp.ToString();
			m_CookieText.text = item.Gold.ToString();
		}

		public void SetActive(bool isActive) {
			gameObject.SetActive(isActive);
		}
	}
}
