using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// キャラ図鑑（コレクション）の一覧。chara/collection の全件を cId 順に1ページ25枠で表示する
	/// 応答: { collections:[{ cId, id?, chara:{…}, cv? }] }（idの無い枠は未入手）
	/// </summary>
	public class CorrectionListView : ViewBase<UnitController>
	{
		private const int PAGE_SIZE = 25;

		[SerializeField] private CharaThumbCommon m_ThumbnailPrefab;
		[SerializeField] private GameObject m_ThumbRoot;
		[SerializeField] private SortAndFilterField m_SortFilter;
		[SerializeField] private TextMesh m_PageText;

		private List<JSONObject> m_collections = new List<JSONObject>();
		private int m_page = 1;

		/// <summary>
		/// 表示中のページのサムネイル（cIdの昇順）
		/// </summary>
		public List<CharaThumbCommon> m_sortCharas { get; private set; }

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
			if (m_collections.Count > 0)
			{
				ChangeSelectPage(m_page);
				return;
			}
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("chara/collection", null, (JSONObject data) => {
				UiController.GetInstance().NativeSceneManager.HideLoading();
				JSONObject collections = data.GetField("collections");
				m_collections = collections != null && collections.list != null ? collections.list.Cast<JSONObject>().OrderBy(c => c.GetField("cId") != null ? c.GetField("cId").i : 0).ToList() : new List<JSONObject>();
				ChangeSelectPage(1);
			});
		}

		public override void OnHide()
		{
		}

		public override void OnTouchBackButton()
		{
			m_collections.Clear();
			Controller.ChangeState(UnitController.UnitState.TOP);
		}

		public void ResetSortButton()
		{
			m_page = 1;
		}

		/// <summary>
		/// 指定のページのサムネイルを作り直す（同期）
		/// </summary>
		public void ChangeSelectPage(int page)
		{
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
				thumb.transform.localPosition = new Vector3((slot % 5) * 125 - 250, -(slot / 5) * 150 - 50, -1);
				thumb.InitAtCollection(Controller, collection, cId);
				m_sortCharas.Add(thumb);
			}
			m_PageText.text = m_page + "/" + MaxPage;
		}

		/// <summary>
		/// 前に入手済みのキャラがいるページ。無ければ -1
		/// </summary>
		public int GetEnablePrevPage()
		{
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
