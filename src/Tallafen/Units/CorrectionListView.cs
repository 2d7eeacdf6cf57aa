/*
 * Collection catalogue. The full list is fetched once, sorted by cId and cached in
 * m_allCollections. DrawWhere filters it into m_collections, and ChangeSelectPage lays out one
 * page of 25 thumbnails in a 5 by 5 grid. The cache survives hide and show, so returning from
 * detail redraws the same page. Only the back button clears it, which forces a fresh request next
 * time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// キャラ図鑑（コレクション）の一覧。chara/collection の全件を cId 順に、タイプ・レア度で絞り込んで1ページ25枠で表示する
	/// 応答: { collections:[{ cId, id?, chara:{…}, cv? }] }（idの無い枠は未入手）
	/// </summary>
	public class CorrectionListView : ViewBase<UnitController>
	{
		private const int PAGE_SIZE = 25;

		[SerializeField] private CharaThumbCommon m_ThumbnailPrefab;
		[SerializeField] private GameObject m_ThumbRoot;
		[SerializeField] private SortAndFilterField m_SortFilter;
		[SerializeField] private TextMesh m_PageText;
		[SerializeField] private List<GameObject> m_WhereUnitTypeButtons;
		[SerializeField] private List<GameObject> m_WhereRarityButtons;

		private List<JSONObject> m_allCollections = new List<JSONObject>();
		// 絞り込み後
		private List<JSONObject> m_collections = new List<JSONObject>();
		private int m_page = 1;
		private ListView.WhereUnitState m_whereUnitType = ListView.WhereUnitState.ALL;
		private ListView.WhereRarityState m_whereRarity = ListView.WhereRarityState.ALL;

		/// <summary>
		/// 表示中のページのサムネイル（cIdの昇順）
		/// </summary>
		public List<CharaThumbCommon> m_sortCharas { get; private set; }

		/// <summary>
		/// Ceiling of count over 25, never below 1. For example, 26 entries give (26 + 24) / 25 = 2
		/// pages, and 0 entries still give 1.
		/// </summary>
		private int MaxPage
		{
			get { return Mathf.Max(1, (m_collections.Count + PAGE_SIZE - 1) / PAGE_SIZE); }
		}

		protected override void OnInit()
		{
			m_sortCharas = new List<CharaThumbCommon>();
		}

		/// <summary>
		/// 並び替えボタンの並ぶ帯を画面上端へ置く
		/// </summary>
		public void SetHeaderY()
		{
			TransformWrapper.SetLocalPositionY(m_SortFilter.transform, 280f);
		}

		public override void OnShow()
		{
			Controller.currentListState = UnitController.ListState.Collection;
			m_SortFilter.Init(UnitController.ListState.Collection);
			// 詳細から戻ったときは読み込み済みのページをそのまま出す
			if (m_allCollections.Count > 0)
			{
				ChangeSelectPage(m_page);
				return;
			}
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("chara/collection", null, (JSONObject data) => {
				UiController.GetInstance().NativeSceneManager.HideLoading();
				JSONObject collections = data.GetField("collections");
				// Entries without a cId sort as 0, so they come first. A missing collections array
				// yields an empty list and a single empty page.
				m_allCollections = collections != null && collections.list != null ? collections.list.Cast<JSONObject>().OrderBy(c => c.GetField("cId") != null ? c.GetField("cId").i : 0).ToList() : new List<JSONObject>();
				DrawWhere();
			});
		}

		public override void OnHide()
		{
		}

		public override void OnTouchBackButton()
		{
			// Dropping the cache here is what makes the next OnShow request the collection again.
			m_allCollections.Clear();
			Controller.ChangeState(UnitController.UnitState.TOP);
		}

		/// <summary>
		/// Resets the fields only. Neither the filter buttons nor the thumbnails change until
		/// DrawWhere or ChangeSelectPage runs.
		/// </summary>
		public void ResetSortButton()
		{
			m_page = 1;
			m_whereUnitType = ListView.WhereUnitState.ALL;
			m_whereRarity = ListView.WhereRarityState.ALL;
		}

		/// <summary>
		/// タイプの絞り込みを次へ（全て→戦士→…→特殊→全て）
		/// </summary>
		public void OnTouchWhereUnitTypeButton()
		{
			// Adding 1 relies on the enum values being consecutive from ALL to SPECIAL.
			m_whereUnitType = m_whereUnitType == ListView.WhereUnitState.SPECIAL ? ListView.WhereUnitState.ALL : m_whereUnitType + 1;
			DrawWhere();
		}

		/// <summary>
		/// レア度の絞り込みを次へ（全て→N→…→SR→全て）
		/// </summary>
		public void OnTouchWhereRarityButton()
		{
			m_whereRarity = m_whereRarity == ListView.WhereRarityState.SR ? ListView.WhereRarityState.ALL : m_whereRarity + 1;
			DrawWhere();
		}

		public void OnTouchPrevPageButton()
		{
			ChangeSelectPage(m_page - 1);
		}

		public void OnTouchNextPageButton()
		{
			ChangeSelectPage(m_page + 1);
		}

		/// <summary>
		/// 絞り込みに合う枠（キャラ情報の無い枠は「全て」のときだけ）で1ページ目から出し直す
		/// </summary>
		private void DrawWhere()
		{
			// Each button list is indexed by enum value, so index 0 is the ALL button and exactly
			// one button per list stays active.
			for (int i = 0; i < m_WhereUnitTypeButtons.Count; i++) m_WhereUnitTypeButtons[i].SetActive(i == (int)m_whereUnitType);
			for (int i = 0; i < m_WhereRarityButtons.Count; i++) m_WhereRarityButtons[i].SetActive(i == (int)m_whereRarity);
			m_collections = m_allCollections.Where(c => {
				JSONObject chara = c.GetField("chara");
				if (chara == null || chara.GetField("type") == null || chara.GetField("r") == null)
				{
					// Entries lacking chara, type or r cannot be tested, so they appear only when
					// both filters are ALL.
					return m_whereUnitType == ListView.WhereUnitState.ALL && m_whereRarity == ListView.WhereRarityState.ALL;
				}
				return ListView.IsWhere(m_whereUnitType, m_whereRarity, chara.GetField("type").i, chara.GetField("r").i, c.GetField("cId").i);
			}).ToList();
			// Any filter change restarts at page 1, because the old page number may no longer
			// exist.
			ChangeSelectPage(1);
		}

		/// <summary>
		/// 指定のページのサムネイルを作り直す（同期）
		/// </summary>
		public void ChangeSelectPage(int page)
		{
			// Out-of-range pages are clamped, so Prev on page 1 or Next on the last page just
			// redraws that page.
			m_page = Mathf.Clamp(page, 1, MaxPage);
			foreach (CharaThumbCommon thumb in m_sortCharas)
			{
				Destroy(thumb.gameObject);
			}
			m_sortCharas.Clear();

			int start = (m_page - 1) * PAGE_SIZE;
			for (int i = start; i < m_collections.Count && i < start + PAGE_SIZE; i++)
			{
				JSONObject collection = m_collections[i];
				int cId = collection.GetField("cId") != null ? collection.GetField("cId").i : 0;
				CharaThumbCommon thumb = Instantiate(m_ThumbnailPrefab) as CharaThumbCommon;
				thumb.transform.parent = m_ThumbRoot.transform;
				int slot = i - start;
				// For example, slot 7 gives x = 2 * 125 - 250 = 0 and y = -1 * 150 - 50 = -200,
				// the middle of the second row.
				thumb.transform.localPosition = new Vector3((slot % 5) * 125 - 250, -(slot / 5) * 150 - 50, -1);
				thumb.InitAtCollection(Controller, collection, cId);
				// 入手済みの枠はタッチで詳細へ（未入手の枠はタッチを受けない）
				thumb.SetFadeOnOff(false);
				m_sortCharas.Add(thumb);
			}
			m_PageText.text = m_page + "/" + MaxPage;
		}

		/// <summary>
		/// 前に入手済みのキャラがいるページ。無ければ -1
		/// </summary>
		public int GetEnablePrevPage()
		{
			// Pages whose entries all lack an id are skipped. For example, from page 4 with only
			// page 1 holding collected entries, this returns 1.
			for (int page = m_page - 1; page >= 1; page--)
			{
				if (HasCollected(page)) return page;
			}
			return -1;
		}

		/// <summary>
		/// 後に入手済みのキャラがいるページ。無ければ -1
		/// </summary>
		public int GetEnableNextPage()
		{
			for (int page = m_page + 1; page <= MaxPage; page++)
			{
				if (HasCollected(page)) return page;
			}
			return -1;
		}

		private bool HasCollected(int page)
		{
			return m_collections.Skip((page - 1) * PAGE_SIZE).Take(PAGE_SIZE).Any(c => c.HasField("id"));
		}
	}
}
