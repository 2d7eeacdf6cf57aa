/*
 * Shows the farm shop's challenge items as two scrollable lists, one not completed and one
 * completed, and links them to the native achievement service. Init must run first: it builds the
 * slide frame, the almost-achieved item and the Google Play frame, registers for slide and native
 * callbacks, and loads the saved ids already unlocked on Google Play. Server JSON flows through
 * UpdateItem into one item per id. ResetList sorts ids into the two lists and lays them out, and
 * Show displays the list that m_IsShowCompletedList selects. Tapping an item opens a claim popup;
 * Ok sends a reward request, and OnCompleteGetIncentive then unlocks the matching achievement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>
	/// あるぎらちゃれんじの残り表示と、Native宛の接続
	/// </summary>
	public class ArugiraChallengeView : MonoBehaviour, Tallafen.Common.ISlideEventReceiver, IArugiraChallengeEventReceiver
	{
		[SerializeField] private GameObject m_SlideFramePrefab;
		
		[SerializeField] private GameObject m_ItemPrefab;

		[SerializeField] private List<Sprite> m_ButtonLabelList;

		[SerializeField] private GameObject m_AlmostAchievedItemPrefab;
		private AlmostAchievedItem m_AlmostAchievedItem;

		private SlideFrame m_SlideFrame;

		/// <summary>
		/// Keyed by item id. SortedDictionary gives its Values in ascending id order, so ResetList
		/// fills both id lists in that order and the item layout follows it.
		/// </summary>
		private SortedDictionary<int, ArugiraChallengeItem> m_ItemDict = new SortedDictionary<int, ArugiraChallengeItem>();
		/// <summary>
		/// Ids of items not completed, and ids of completed items. Only ResetList rebuilds these
		/// lists, so an item changed through UpdateItem stays in its old list until ResetList runs
		/// again.
		/// </summary>
		private List<int> m_NormalItemIdList = new List<int>();
		private List<int> m_CompletedItemIdList = new List<int>();
		/// <summary>
		/// Vertical spacing between items, and the slide frame's starting position. SlideToItem
		/// measures its scroll from SLIDE_ORIGIN.
		/// </summary>
		private readonly float ITEM_HEIGHT = 125f;
		private readonly float SLIDE_ORIGIN = -260f;

		private float m_SlidePos;

		/// <summary>
		/// m_TouchItemId holds the item under the current touch, or DEFAULT_TOUCH_ID when there is
		/// none. m_TouchMove sums the absolute drag distance since that touch began, which tells a
		/// tap from a drag.
		/// </summary>
		private readonly int DEFAULT_TOUCH_ID = -1;
		private int m_TouchItemId;
		private bool m_IsTouch;
		private Vector2 m_TouchMove = Vector2.zero;

		private ShopController m_Controller;
		public ShopController ShopController { get { return m_Controller; } }

		public void ResetFlag()
		{
			m_IsShowCompletedList = false;
		}

		/// <summary>
		/// False shows the not-completed list and true shows the completed list.
		/// OnTouchChangeButton flips it and ResetState sets it.
		/// </summary>
		private bool m_IsShowCompletedList;

		/// <summary>
		/// True while SlideToItem's tween runs; the touch, move, back and change-button handlers
		/// return early during that time.
		/// </summary>
		private bool m_IsSlideAnim;
		private readonly float ALMOST_ACHIEVEMENT_ITEM_OFFSET = 220f;
		/// <summary>
		/// Id drawn by LotteryAlmostAchievedItemId for the almost-achieved item above the normal
		/// list, or -1 when there is none. A value other than -1 pushes the normal list down by
		/// ALMOST_ACHIEVEMENT_ITEM_OFFSET.
		/// </summary>
		private int m_AlmostAchievedItemId = -1;

		private ProductionView m_ProductionView;

		private bool m_IsComminucation;
		public bool IsComminucation {
			get { return m_IsComminucation; }
			set { m_IsComminucation = value; }
		}

		private TextMesh m_NoItemLabel;

		private GooglePlayFrame m_GooglePlayFrame;
		/// <summary>
		/// Ids whose Google Play unlock OnCompleteGooglePlayUnlock has confirmed. The list is saved
		/// under GOOGLE_PLAY_COMPLETED_ITEM_ID_LIST_KEY in OnDestroy and checked before any unlock
		/// is sent.
		/// </summary>
		private IList<int> m_GooglePlayCompletedItemIdList;
		/// <summary>
		/// Set on the first ResetList after Init, so the bulk unlock of completed items is tried
		/// once. It is set before the connection check, so no later ResetList tries again.
		/// </summary>
		private bool mIsCheckedGooglePlayCompleted;
		public GooglePlayFrame GooglePlayFrame { get { return m_GooglePlayFrame; } }

		private readonly string GOOGLE_PLAY_COMPLETED_ITEM_ID_LIST_KEY = "GOOGLE_PLAY_COMPLETED_ITEM_ID_LIST";

		/// <summary>
		/// Transform of the first not-completed item, in id order, whose IsAchieved is true; null
		/// when there is none.
		/// </summary>
		public Transform AchievedTrans
		{
			get
			{
				foreach (int id in m_NormalItemIdList)
				{
					if (m_ItemDict[id].IsAchieved)
					{
						return m_ItemDict[id].transform;
					}
				}
				return null;
			}
		}

		private void LoadGooglePlayItemIdList()
		{
			// A missing saved value leaves an empty list, so later Contains and Add calls never
			// meet null.
			m_GooglePlayCompletedItemIdList = Serialize.Load<IList<int>>(GOOGLE_PLAY_COMPLETED_ITEM_ID_LIST_KEY);
            if (m_GooglePlayCompletedItemIdList == null)
            {
            	m_GooglePlayCompletedItemIdList = new List<int>();
            }
		}

		private void SaveGooglePlayItemIdList()
		{
			if (m_GooglePlayCompletedItemIdList == null) {
				return;
			}
			Serialize.Save<IList<int>>(GOOGLE_PLAY_COMPLETED_ITEM_ID_LIST_KEY, m_GooglePlayCompletedItemIdList);
		}

		/// <summary>
		/// Wires this view to its shop controller and builds its child objects. Every other method
		/// uses the objects created here, so this must run first. The slide frame starts disabled
		/// at SLIDE_ORIGIN until ShowList enables it.
		/// </summary>
		public void Init(ShopController controller)
		{
			m_Controller = controller;
			m_ProductionView = m_Controller.ShopView.FarmController.ProductionView;

			GameObject frame = GameObject.Instantiate(m_SlideFramePrefab) as GameObject;

			frame.transform.parent = this.transform;
			frame.transform.localPosition = Vector3.zero;

			m_SlideFrame = frame.GetComponent<SlideFrame>();
			m_SlideFrame.Init(SLIDE_ORIGIN);

			m_SlideFrame.SetEnable(false);
			m_SlideFrame.setArrowUpPosition(-200);
			m_SlideFrame.setArrowDownPosition(-1095);

			// Registers for slide input (OnMove) and for native achievement callbacks such as
			// OnCompleteGooglePlayUnlock. OnDestroy removes the slide registration.
			m_Controller.ShopView.FarmController.UiController.AddSlideEventReceiver(this);
			m_Controller.ShopView.FarmController.UiController.NativeSceneManager.SetArugiraChallengeReceiver(this);

			m_SlidePos = SLIDE_ORIGIN;
			m_TouchItemId = DEFAULT_TOUCH_ID;
			m_IsShowCompletedList = false;
			m_IsSlideAnim = false;

			GameObject tempItem = GameObject.Instantiate(m_AlmostAchievedItemPrefab) as GameObject;
			tempItem.transform.parent = m_SlideFrame.OriginTrans;

			m_AlmostAchievedItem = tempItem.GetComponent<AlmostAchievedItem>();
			m_AlmostAchievedItem.Init(this);

			m_IsComminucation = false;

			m_NoItemLabel = transform.FindChild("NoItemLabel").GetComponent<TextMesh>();
			m_NoItemLabel.text = string.Empty;

			m_GooglePlayFrame = transform.FindChild("GooglePlayFrame").GetComponent<GooglePlayFrame>();
			m_GooglePlayFrame.Init();

			mIsCheckedGooglePlayCompleted = false;
			LoadGooglePlayItemIdList();
		}

		/// <summary>
		/// Removes the slide registration and hides the shop button when the UI controller still
		/// exists, then saves the list of unlocked ids.
		/// </summary>
		private void OnDestroy()
		{
			UiController ui = UiController.GetInstanceIfPossible();
			if (ui != null)
			{
				ui.RemoveSlideEventReceiver(this);
				ui.SetArugiraChallengeButtonVisible(false);
			}

			SaveGooglePlayItemIdList();
		}

		/// <summary>
		/// Expects data.achievements.none and data.achievements.clear arrays. Items from both are
		/// merged into m_ItemDict, and then the lists and layout are rebuilt.
		/// </summary>
		public void SetItemListData(JSONObject data)
		{
			JSONObject achievements = data.GetField("achievements");

			UpdateItemList(achievements.GetField("none"));
			UpdateItemList(achievements.GetField("clear"));

			ResetList();
		}

		/// <summary>
		/// Applies partial updates from a server response. The lists and layout are rebuilt and
		/// shown only when showList is true; otherwise the new data waits for the next ResetList.
		/// </summary>
		public void UpdateItemListForResponse(JSONObject data, bool showList)
		{
			if (data.HasField("achievements"))
			{
				UpdateItem(data.GetField("achievements"));
			}

			if (data.HasField("nextAchievements"))
			{
				UpdateItem(data.GetField("nextAchievements"));
			}

			if (showList)
			{
				ResetList();
				Show();
			}
		}

		/// <summary>
		/// Splits items by IsCompleted, lays out each list from the top, then draws the
		/// almost-achieved item. Example: when one is drawn, normal item index 2 gets origin y =
		/// -(125*2 + 220) = -470; when none is drawn it gets -250.
		/// </summary>
		private void ResetList()
		{
			m_NormalItemIdList.Clear();
			m_CompletedItemIdList.Clear();

			foreach (ArugiraChallengeItem item in m_ItemDict.Values)
			{
				if (item.IsCompleted)
				{
					m_CompletedItemIdList.Add(item.ItemId);
				}
				else
				{
					m_NormalItemIdList.Add(item.ItemId);
				}
			}

			ResetListItemPos(m_CompletedItemIdList, 0);

			m_AlmostAchievedItemId = LotteryAlmostAchievedItemId();
			if (m_AlmostAchievedItemId == -1)
			{
				ResetListItemPos(m_NormalItemIdList, 0);
			}
			else
			{
				ResetListItemPos(m_NormalItemIdList, ALMOST_ACHIEVEMENT_ITEM_OFFSET);
			}

			// First run only: if the achievement service is connected, an unlock is sent for each
			// completed item not yet recorded as unlocked on Google Play.
			if ( ! mIsCheckedGooglePlayCompleted)
			{
				mIsCheckedGooglePlayCompleted = true;

				if (NetworkNative.isAchievementServicesConnected())
				{
					foreach (int completedItemId in m_CompletedItemIdList)
					{
						// GooglePlayスキップリストに無かったら送信してしまう
						if (! m_GooglePlayCompletedItemIdList.Contains(completedItemId))
						{
							NetworkNative.unlockAchievement(m_ItemDict[completedItemId].ItemModel);
						}
					}
				}

			}
			
		}

		private void UpdateItemList(JSONObject data)
		{
			// Null entries in the array are skipped.
			foreach (JSONObject achievement in data.list)
			{
				if (achievement.type == JSONObject.Type.NULL)
				{
					continue;
				}

				UpdateItem(achievement);
			}
		}

		private void UpdateItem(JSONObject data)
		{
			if (data.type == JSONObject.Type.NULL)
			{
				return;
			}

			// The JSON number is cast to int. An id already present updates that item in place; a
			// new id creates an item under the slide frame's origin.
			int id = (int)data.GetField("id").n;

			if (m_ItemDict.ContainsKey(id))
			{
				m_ItemDict[id].UpdateData(data);
			}
			else
			{
				GameObject item = GameObject.Instantiate(m_ItemPrefab) as GameObject;
				item.transform.parent = m_SlideFrame.OriginTrans;

				ArugiraChallengeItem cItem = item.GetComponent<ArugiraChallengeItem>();

				cItem.Init(this, id, data);

				m_ItemDict.Add(id, cItem);
			}
		}

		/// <summary>
		/// Stacks items downward from offset in the given order. Positions depend only on the
		/// index, so the same list order always gives the same layout.
		/// </summary>
		private void ResetListItemPos(List<int> idList, float offset)
		{
			for (int i = 0; i < idList.Count; i++)
			{
                m_ItemDict[idList[i]].SetOrigin(Vector3.down * (ITEM_HEIGHT * (float)i + offset));
			}
		}

		public void ResetSlidePos()
		{
			m_SlidePos = SLIDE_ORIGIN;
		}

		/// <summary>
		/// Opens on the completed list only when there are no not-completed items.
		/// </summary>
		public void ResetState()
		{
			if (m_NormalItemIdList.Count == 0)
			{
				m_IsShowCompletedList = true;
			}
			else
			{
				m_IsShowCompletedList = false;
			}
		}

		/// <summary>
		/// Hides every item, then shows only the selected list, sets the empty-list message and the
		/// button label, and shows the shop button except during the tutorial. On the not-completed
		/// list it then scrolls toward the first achieved item, if there is one.
		/// </summary>
		public void Show()
		{
			m_GooglePlayFrame.SetCount(m_CompletedItemIdList.Count);

			foreach (ArugiraChallengeItem item in m_ItemDict.Values)
			{
				item.Hide(false);
			}

			m_NoItemLabel.text = string.Empty;

			m_AlmostAchievedItem.Hide(false);

			if (m_IsShowCompletedList)
			{
				ShowList(m_CompletedItemIdList);
				if (m_CompletedItemIdList.Count == 0)
				{
					m_NoItemLabel.text = Util.Translate("FARM_SHOP_ARUGIRA_CHALLENGE_NO_ITEM_ACHIEVED");
				}
			}
			else
			{
				if (m_AlmostAchievedItemId != -1)
				{
					m_AlmostAchievedItem.SetItem(m_ItemDict[m_AlmostAchievedItemId]);
					m_AlmostAchievedItem.Show(true);
				}
				ShowList(m_NormalItemIdList);

				if (m_NormalItemIdList.Count == 0)
				{
					m_NoItemLabel.text = Util.Translate("FARM_SHOP_ARUGIRA_CHALLENGE_NO_ITEM_NOT_ACHIEVED");
				}
			}

			SetChangeLabel();

			if (m_Controller.ShopView.FarmController.IsArugiraChallengeTutorial)
			{
				m_Controller.ShopView.FarmController.UiController.SetArugiraChallengeButtonVisible(false);
			}
			else
			{
				m_Controller.ShopView.FarmController.UiController.SetArugiraChallengeButtonVisible(true);
			}

			if (!m_IsShowCompletedList)
			{
				foreach (int id in m_NormalItemIdList)
				{
					if (m_ItemDict[id].IsAchieved)
					{
						SlideToItem(id);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Animates the frame from SLIDE_ORIGIN so the item sits about 300 units below the top,
		/// clamped so the list does not scroll past its end. Example with no almost-achieved item:
		/// item index 8 has origin y -1000, so slideMove = -260 + 1000 - 300 = 440. With 10 items,
		/// max = 3*125 - 50 = 325, so slideMove is clamped to 65, and time = 0.8*325/5000 = 0.052
		/// s.
		/// </summary>
		private void SlideToItem(int id)
		{
			// これから先にachieveなListがあるなら移動。そうではないならしない
			float slideMove = SLIDE_ORIGIN - m_ItemDict[id].Origin.y - 300f;
			float maxSlide = 5000;
			int listCount = m_NormalItemIdList.Count;
			// Seven items fit when there is no almost-achieved item and five when there is one; a
			// list that fits returns without scrolling.
			if (m_AlmostAchievedItemId == -1)
			{
				if (listCount > 7)
				{
					float max = (listCount - 7) * ITEM_HEIGHT - 50f;
					if (SLIDE_ORIGIN + max < slideMove)
					{
						slideMove = SLIDE_ORIGIN + max;
					}
				}
				else
				{
					return;
				}
			}
			else
			{
				if (listCount > 5)
				{
					float max = (listCount - 5) * ITEM_HEIGHT - 80f;
					if (SLIDE_ORIGIN + max < slideMove)
					{
						slideMove = SLIDE_ORIGIN + max;
					}
				}
				else
				{
					return;
				}
			}

			// もしスライド量がマイナスならスライドしない
			if (slideMove <= SLIDE_ORIGIN)
			{
				return;
			}

			m_IsSlideAnim = true;
			float time = 0.8f * (slideMove - SLIDE_ORIGIN) / maxSlide;

			// スライドアニメーション開始
			iTween.ValueTo(base.gameObject, iTween.Hash(
				"from", SLIDE_ORIGIN,
				"to", slideMove,
				"time", time,
				"easetype", iTween.EaseType.easeOutQuart,
				"onupdate", (System.Action<float>)((float nowValue) =>
			{
				m_SlideFrame.SetPosition(nowValue);
			}),

			"oncomplete", (System.Action)(() =>
			{
				m_IsSlideAnim = false;
			})
			));
		}

		/// <summary>
		/// Picks uniformly at random among the not-completed items with IsAlmostAchieved.
		/// Random.Range with int bounds excludes max, so the index stays in range. Returns -1 when
		/// there are none.
		/// </summary>
		private int LotteryAlmostAchievedItemId()
		{
			List<int> almostAchievedItemList = new List<int>();

			foreach (int id in m_NormalItemIdList)
			{
				if (m_ItemDict[id].IsAlmostAchieved)
				{
					almostAchievedItemList.Add(id);
				}
			}

			int max = almostAchievedItemList.Count;

			if (max == 0)
			{
				return -1;
			}

			return almostAchievedItemList[Random.Range(0, max)];
		}

		/// <summary>
		/// Label sprite 0 is used while the completed list is shown, and sprite 1 otherwise.
		/// </summary>
		private void SetChangeLabel()
		{
			if (m_IsShowCompletedList)
			{
				m_Controller.ShopView.FarmController.UiController.SetArugiraChallengeButtonLabel(m_ButtonLabelList[0]);
			}
			else
			{
				m_Controller.ShopView.FarmController.UiController.SetArugiraChallengeButtonLabel(m_ButtonLabelList[1]);
			}
		}

		/// <summary>
		/// Sets the scroll range from the item count. Six rows fit normally and four when the
		/// almost-achieved item is shown. Example: 10 items give (10-6)*125 = 500, or (10-4)*125 -
		/// 20 = 730 with it.
		/// </summary>
		private void ShowList(List<int> list)
		{
			int itemCount = list.Count;

			if (m_AlmostAchievedItemId == -1 || m_IsShowCompletedList)
			{
				if (itemCount > 6)
				{
					float range = (itemCount - 6) * ITEM_HEIGHT;
					m_SlideFrame.SetSlideRange(range);
				}
				else
				{
					m_SlideFrame.SetSlideRange(0f);
				}
			}
			else
			{
				if (itemCount > 4)
				{
					float range = (itemCount - 4) * ITEM_HEIGHT - 20f;
					m_SlideFrame.SetSlideRange(range);
				}
				else
				{
					m_SlideFrame.SetSlideRange(0f);
				}
			}


			m_SlideFrame.ResetPosition();

			m_SlideFrame.SetEnable(true);

			App.PlaySound("PAGE", 1f);

			for (int i = 0; i < list.Count; i++)
			{
				m_ItemDict[list[i]].Show(true);
			}
		}

		/// <summary>
		/// Hides the shop button, the message, the almost-achieved item, every item and the Google
		/// Play frame, and disables the slide frame.
		/// </summary>
		public void Hide(bool isAnim)
		{

			m_Controller.ShopView.FarmController.UiController.SetArugiraChallengeButtonVisible(false);

			m_NoItemLabel.text = string.Empty;
			m_AlmostAchievedItem.Hide(false);

			foreach (ArugiraChallengeItem item in m_ItemDict.Values)
			{
				item.Hide(false);
			}

			m_SlideFrame.SetEnable(false);

			m_GooglePlayFrame.Hide(false);
		}

		public void OnTouchItemStart(int id)
		{
			if (m_IsSlideAnim)
			{
				return;
			}

			m_TouchItemId = id;
			m_TouchMove = Vector2.zero;
		}

		/// <summary>
		/// Counts as a tap only when the touch ends on the item where it started and the summed
		/// drag stays at or below 50. Example: 30 horizontal plus 25 vertical gives 55, so the
		/// touch is treated as a drag and ignored.
		/// </summary>
		public void OnTouchItemEnd(int id, ArugiraChallengeItem item)
		{
			if (m_IsSlideAnim)
			{
				return;
			}

			if (m_TouchItemId != id)
			{
				// FarmControllerの判定をすり抜けていた場合など
				m_TouchItemId = DEFAULT_TOUCH_ID;
				m_TouchMove = Vector2.zero;
				return;
			}

			m_TouchItemId = DEFAULT_TOUCH_ID;


			if (m_TouchMove.x + m_TouchMove.y > 50f)
			{
				m_TouchMove = Vector2.zero;
				return;
			}

			m_TouchMove = Vector2.zero;

			// During the tutorial only achieved items respond, and only when the tutorial accepts
			// the TOUCH_ITEM event.
			if (m_Controller.ShopView.FarmController.IsArugiraChallengeTutorial)
			{
				if (!item.IsAchieved)
				{
					return;
				}

				if (!m_Controller.ShopView.FarmController.OnChangeChallengeEvent(TutorialController.ChallengeEvent.TOUCH_ITEM))
				{
					return;
				}
			}

			item.PlayTouchAnim();
			// Item colliders are off while the popup is open. Cancel turns them back on through
			// the controller's view, and Ok leaves them off.
			OnChallengeItemCollider(false);

			Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenAchievement(m_ItemDict[id], (type) =>
			{
				if (type == Tallafen.Common.PopupDialog.ButtonType.Ok)
				{
					// Stored so that OnCompleteGetIncentive knows which achievement to unlock once
					// the reward request finishes.
					m_CurrentItemId = id;
					m_Controller.ShopView.FarmController.SendAchievementGetIncentive(m_ItemDict[id].UserAchievementId);
				}
				else
				{
					m_Controller.ArugiraChallengeView.OnChallengeItemCollider(true);
				}
			});
		}

		public void OnChallengeItemCollider(bool on)
		{
			List<int> list = m_IsShowCompletedList ? m_CompletedItemIdList : m_NormalItemIdList;
			for (int i = 0; i < list.Count; i++)
			{
				m_ItemDict[list[i]].collider.enabled = on;
			}
		}

		private int m_CurrentItemId = -1;

		/// <summary>
		/// Unlocks the claimed item's achievement if the service is connected and the item is not
		/// yet recorded as unlocked. Every path past the first check clears m_CurrentItemId.
		/// </summary>
		public void OnCompleteGetIncentive()
		{
			if (m_CurrentItemId == -1)
			{
				return;
			}
			if (m_GooglePlayCompletedItemIdList.Contains(m_CurrentItemId))
			{
				m_CurrentItemId = -1;
				return;
			}
			if (NetworkNative.isAchievementServicesConnected())
			{
				NetworkNative.unlockAchievement(m_ItemDict[m_CurrentItemId].ItemModel);
			}
			m_CurrentItemId = -1;
		}

		/// <summary>
		/// Drag distance is summed as absolute values on each axis, so back-and-forth motion still
		/// counts toward the 50-unit tap limit.
		/// </summary>
		public void OnMove(Vector2 move)
		{
			if (m_IsSlideAnim)
			{
				return;
			}

			if (m_TouchItemId != DEFAULT_TOUCH_ID)
			{
				m_TouchMove += new Vector2(Mathf.Abs(move.x), Mathf.Abs(move.y));
			}

			if (m_Controller.ShopView.FarmController.IsArugiraChallengeTutorial)
			{
				return;
			}

			m_SlideFrame.Move(move.y);
		}

		public Object GetObject()
		{
			return this;
		}

		/// <summary>
		/// Ignored during a slide animation or while the production view is active.
		/// </summary>
		public void OnTouchChangeButton()
		{
			if (m_IsSlideAnim)
			{
				return;
			}

			if (m_ProductionView.IsActive())
			{
				return;
			}


			m_IsShowCompletedList = !m_IsShowCompletedList;
			SetChangeLabel();
			Show();
		}

		/// <summary>
		/// Native callback after a Google Play unlock. It records the id of the first item whose
		/// model key matches, only once, so that OnDestroy saves it.
		/// </summary>
		public void OnCompleteGooglePlayUnlock(string key)
		{
			foreach (ArugiraChallengeItem item in m_ItemDict.Values)
			{
				if (item.ItemModel.key == key)
				{
					if (! m_GooglePlayCompletedItemIdList.Contains(item.ItemId))
					{
						m_GooglePlayCompletedItemIdList.Add(item.ItemId);
					}
					return;
				}
			}
		}

		public void OnTouchBackButton()
		{
			if (m_IsComminucation)
			{
				return;
			}
			if (m_IsSlideAnim)
			{
				return;
			}

			if (m_ProductionView.IsActive())
			{
				return;
			}

			m_Controller.ChangeState(ShopController.ShopState.MAIN);
		}

		/// <summary>
		/// True when any not-completed item reports IsAchieved.
		/// </summary>
		public bool IsExistNotReceivedReword()
		{
			foreach (int id in m_NormalItemIdList)
			{
				if (m_ItemDict[id].IsAchieved)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsExistCompletedItem()
		{
			if (m_CompletedItemIdList.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Opens the native achievement list when connected; otherwise it opens a login popup whose
		/// Ok starts Google Play Games sign-in.
		/// </summary>
		public void OnTouchGooglePlay()
		{
			if (NetworkNative.isAchievementServicesConnected())
			{
				NetworkNative.showAchievementsList();
			}
			else
			{
                Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenGooglePlayLogin( (type) =>
				{
					if (type == Tallafen.Common.PopupDialog.ButtonType.Ok)
					{
						NetworkNative.goGooglePlayGamesSignIn();
					}
				});
			}
		}
	}

}
