/*
 * Fetches the player's present list one page at a time from the server and turns each entry into a
 * row under SlideFrame/SlideOrigin/PresentRows, with a Pager below the last row. GetList sends the
 * request, and its response handler either calls DrawList to build rows and PresentInfo records or
 * calls clearList when the page holds nothing. The Pager's page callback and a row button's accept
 * handler both feed back into GetList, the first through curPage and the second through Init,
 * while m_loadedPage and presents carry the previous load between calls. The accept-all path
 * filters presents locally and resets the pager and slide frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Present.Data;

namespace Tallafen.Common
{
	public class PresentController : MonoBehaviour, ISlideEventReceiver {

		/// <summary>
		/// The "list" field of the last present/list response, replaced on each load and filtered
		/// after an accept-all.
		/// </summary>
		private JSONObject presents;
		private SlideFrame m_SlideFrame;
		private UiController m_uiController;
		/// <summary>
		/// Not read anywhere in this class.
		/// </summary>
		private readonly int ITEM_NUM_IN_PAGE = 10;
		/// <summary>
		/// Vertical spacing between rows in local units, also used for the slide range and the
		/// pager position.
		/// </summary>
		private readonly float ROW_HEIGHT = 225.0f;
		[SerializeField]
		private PresentListRow m_resentListRowPrefab;
		[SerializeField]
		private GameObject m_noPresentText;
		[SerializeField]
		private Pager m_pagerPrefab;
		private Pager m_pager;
		public int curPage { get; private set; }
		private List<PresentInfo> m_presentInfoList = new List<PresentInfo>();
		/// <summary>
		/// Page number sent with the last list request; GetList compares it with curPage to spot a
		/// reload of the same page.
		/// </summary>
		private int m_loadedPage;
		
		// プレゼント受取データ
		private PresentAcceptData m_PresentAcceptData;
		// プレゼント受取メッセージ
		public PresentAcceptMessage m_PresentAcceptMessage;
		// プレゼント受取拒否メッセージ
		public PresentNotAcceptMessage m_PresentNotAcceptMessage;
		// プレゼント受取データ
		public PresentAcceptData PresentAccept { get { return m_PresentAcceptData; } }
		// プレゼント受取メッセージ
		public PresentAcceptMessage PresentAcceptMessage { get { return m_PresentAcceptMessage; } }
		// プレゼント受取拒否メッセージ
		public PresentNotAcceptMessage PresentNotAcceptMessage { get { return m_PresentNotAcceptMessage; } }
		
		/// <summary>
		/// The first call only creates the pager and hands it a callback that sets curPage and
		/// calls GetList, so currentPage is ignored and no request is made here. Later calls, once
		/// the pager exists, load currentPage directly. Every call re-initialises the slide frame
		/// and registers this object with UiController, whose slide events arrive through OnMove.
		/// </summary>
		public void Init(int currentPage = 1)
		{
			m_SlideFrame = transform.FindChild("SlideFrame").GetComponent<SlideFrame>();
			m_SlideFrame.Init(0.0f);
			m_SlideFrame.SetEnable(false);
			m_uiController = UiController.GetInstance();
			m_uiController.AddSlideEventReceiver(this);

			if (m_pager == null)
			{
				m_pager = Instantiate(m_pagerPrefab) as Pager;
				m_pager.transform.parent = this.m_SlideFrame.OriginTrans;
				m_pager.gameObject.layer = LayerMask.NameToLayer("HomeUI");
				// Both the pager object and all its children are moved to the HomeUI layer.
				Util.ChangeLayersRecursively(m_pager.transform, "HomeUI");
				m_pager.Init (1, delegate(int nowPage) {
					curPage = nowPage;
					GetList(this.curPage);
				});
			}
			else
			{
				curPage = currentPage;
				this.GetList(this.curPage);
			}
		}
		
		private void GetList(int page)
		{
			Hashtable ht = new Hashtable();
			// When the page being reloaded held one gift or none, step back one page, since accepting
			// that gift may have emptied it. This reads presents from the previous load, so it
			// assumes a list already exists when curPage is 2 or more.
			if (this.curPage >= 2 && this.curPage == this.m_loadedPage) {
				if (this.presents.list.Count <= 1) {
					this.curPage--;
				}
			}
			// Must come after the step-back so the request, m_loadedPage and the pager all use the
			// adjusted page.
			ht.Add("page", this.curPage);
			this.m_loadedPage = this.curPage;
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("present/list", ht, new WWWJsonResponse(delegate(JSONObject json) {
				UiController.GetInstance().NativeSceneManager.HideLoading();
				this.presents = json.GetField("list");

				bool isEmpty = false;
				// A single JSON null anywhere in the list marks the whole page as empty.
				foreach (JSONObject present in this.presents.list) {
					if (present.type == JSONObject.Type.NULL) {
						isEmpty = true;
					}
				}

				if (!isEmpty) {
					m_noPresentText.SetActive(false);
					this.DrawList();
				}
				else {
					m_noPresentText.SetActive(true);
					clearList();
				}

				// Runs for both empty and filled pages, so the page count stays current even when
				// the pager is then hidden.
				m_pager.SetMaxPage(json.GetField("pages").i);
				m_pager.redrawPage(this.curPage);
				m_pager.gameObject.SetActive(! isEmpty);
			}), null, null, delegate {
				UiController.GetInstance().NativeSceneManager.HideLoading();
			});
		}
		
		private void clearList() {
			Transform prevSlideFrameRow = transform.FindChild("SlideFrame/SlideOrigin/PresentRows");
			int childNum = prevSlideFrameRow.transform.childCount;
			
			for (var i = 0; i < childNum; i++) {
				GameObject child = prevSlideFrameRow.transform.GetChild(i).gameObject;
				Destroy (child);
			}

			// Refreshes the footer from the info model, which an accept clears beforehand.
			InfoModelManager.I.GetModel((InfoModel infoModel) => {
				this.m_uiController.UiFooter.SetInfos(infoModel);
			}, null);
		}
		
		/// <summary>
		/// Builds one row per entry in presents and rebuilds m_presentInfoList in the same order.
		/// Row i sits at y = 175 - 225*i, so rows 0, 1 and 2 land at 175, -50 and -275.
		/// </summary>
		private void DrawList()
		{
			Transform prevSlideFrameRow = transform.FindChild("SlideFrame/SlideOrigin/PresentRows");
			
			/* clear rows, attention:this is not immediately change */
			var childNum = prevSlideFrameRow.childCount;
			for(var j = 0; j < childNum; ++j)
			{
				Destroy(prevSlideFrameRow.GetChild(j).gameObject);
			}
			
			this.m_presentInfoList = new List<PresentInfo>();

			int i = 0;
			foreach (JSONObject present in this.presents.list)
			{
				var presentListRow = Instantiate(m_resentListRowPrefab) as PresentListRow;
				presentListRow.transform.parent = prevSlideFrameRow.transform;
				presentListRow.transform.localPosition = new Vector3(0, 175 + i * -this.ROW_HEIGHT, -1);
				PresentInfo presentInfo = new PresentInfo();
				// id is read as a JSON number, while most per-type amounts below are sent as
				// strings and go through int.Parse.
				presentInfo.id = (int)present.GetField("id").n;
				presentInfo.text = present.GetField("text").str;
				presentInfo.type = present.GetField("type").str;
				// A missing canAccept counts as acceptable.
				presentInfo.canAccept = present.HasField("canAccept") ? present.GetField("canAccept").b : true;

				switch (presentInfo.type) {
					case "money":
						presentInfo.money = int.Parse(present.GetField("money").str);
						break;
					case "chara":
						presentInfo.charaId = int.Parse(present.GetField("cId").str);
						presentInfo.charaImageId = (int)present.GetField("cIId").n;
						presentInfo.charaName = present.GetField("cN").str;
						presentInfo.charaType = (int)present.GetField("cT").n;
						presentInfo.charaRarity = (int)present.GetField("cR").n;
						break;
					case "charaExp":
						presentInfo.exp = int.Parse(present.GetField("exp").str);
						break;
					case "fp":
						presentInfo.fp = int.Parse(present.GetField("fp").str);
						break;
					case "gold":
						presentInfo.gold = int.Parse(present.GetField("gold").str);
						break;
					case "golem":
						presentInfo.title = present.GetField("title").str;
						presentInfo.itemId = int.Parse(present.GetField("gId").str);
						if (present.HasField("imagePath")) {
							presentInfo.imgPath = present.GetField("imagePath").str;
						}
						break;
					case "item":
						presentInfo.title = present.GetField("title").str;
						presentInfo.itemId = int.Parse(present.GetField("iId").str);
						if (present.HasField("imagePath")) {
							presentInfo.imgPath = present.GetField("imagePath").str;
						}
						break;
					// Any type not listed here uses the server-provided image and title, or a
					// built-in error image with an empty title when imagePath is absent.
					default:
						if (present.HasField("imagePath")) {
							presentInfo.imgPath = present.GetField("imagePath").str;
							presentInfo.title = present.GetField("title").str;
						} else {
							presentInfo.imgPath = "present/error/error.png";
							presentInfo.title = string.Empty;
						}
						break;
				}
				presentListRow.Init(this, presentInfo);

				this.m_presentInfoList.Add(presentInfo);
				i++;
			}
			
			// With one or two rows nothing scrolls; otherwise the range is (rows - 2.6) row
			// heights, e.g. 10 rows give 2250 - 585 = 1665.
			if (i <= 2) {
				this.m_SlideFrame.SetSlideRange(0.0f);
			} else {
				this.m_SlideFrame.SetSlideRange(i * this.ROW_HEIGHT - 2.6f * this.ROW_HEIGHT);
				
			}
			this.m_SlideFrame.SetPosition(0.0f);
			this.m_SlideFrame.SetEnable(true);
			// Places the pager at the height of the last row, e.g. -2025 for 10 rows.
			this.m_pager.transform.localPosition = new Vector3(0, -(i - 1) * this.ROW_HEIGHT, -1);

			InfoModelManager.I.GetModel((InfoModel infoModel) => {
				m_uiController.UiFooter.SetInfos(infoModel);
			}, null);
		}
		
		public void OnTouchCloseButton()
		{
			Destroy(gameObject);
		}
		
		public void OnMove(Vector2 move)
		{
			this.m_SlideFrame.Move(move.y);
		}
		
		public UnityEngine.Object GetObject()
		{
			return this;
		}

		public void OnTouchAllAcceptButton()
		{
			// Nothing is sent when the last drawn page had no rows.
			if (this.m_presentInfoList.Count == 0) {
				return;
			}

			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("present/all-accept", null, new WWWJsonResponse(delegate(JSONObject json) {
				UiController.GetInstance().NativeSceneManager.HideLoading();

				// レスポンスデータを保持する
				m_PresentAcceptData = new PresentAcceptData(json);
				// メッセージを保持する
				m_PresentAcceptMessage = new PresentAcceptMessage(json);

				// delIds lists the ids the server removed. Those entries are dropped from
				// presents, the info model cache is cleared, and the pager and slide frame are
				// reset to page 1. A response without delIds only stores the refusal message.
				if (json.GetField("result").HasField("delIds")) {
					List<int> presentIds = new List<int>();
					foreach (var p in json.GetField("result").GetField("delIds").list) {
						// Each id is parsed from the JSON element's text form.
						presentIds.Add(int.Parse(p.ToString()));
					}

					JSONObject newPresents = new JSONObject();
					foreach (var present in presents.list) {
						if (!presentIds.Contains((int)present.GetField("id").n)) {
							newPresents.Add(present);
						}
					}
					presents = newPresents;

					ModelManager<InfoModelManager, InfoModel>.I.ClearModel();

					m_pager.Init (1, delegate(int nowPage) {
						curPage = nowPage;
						GetList(this.curPage);
					});
					m_SlideFrame.Init(0.0f);
					m_SlideFrame.SetEnable(false);
				} else {
					// メッセージを保持する
					m_PresentNotAcceptMessage = new PresentNotAcceptMessage(json);
				}
			}), null, null, delegate {
				UiController.GetInstance().NativeSceneManager.HideLoading();
			});
		}

		[Serializable]
		public class PresentInfo
		{
			public int id;
			public string text;
			public string type;
			public int money;
			public int charaId;
			public int charaImageId;
			public string charaName;
			public int charaType;
			public int charaRarity;
			public int exp;
			public int fp;
			public int gold;
			public bool canAccept;
			public string title;
			public string imgPath;
			public int itemId;
		}
	}
}
