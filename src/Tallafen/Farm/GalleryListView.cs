/*
 * Lays out golem entries in a two-column scrolling grid. SetData creates one GalleryItem for each
 * golem id not yet seen and reveals the owned ones. GetSlideRange sizes the scroll from the entry
 * count, and the id of a selected entry is passed to the gallery's detail view.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	/// <summary>
	/// ギャラリーリスト
	/// </summary>
	public class GalleryListView : Tallafen.Common.SlideListViewBase
	{
		/// <summary>
		/// ギャラリーView
		/// </summary>
		private GalleryView m_GalleryView;

		/// <summary>
		/// リストのアイテムプレハブ
		/// </summary>
		[SerializeField]
		private GameObject m_GalleryItemPrefab;

		/// <summary>
		/// SLIDE_ORIGIN goes to the base list. ITEM_HEIGHT is the row pitch, and ITEM_POS_X is the
		/// column offset on either side of centre.
		/// </summary>
		private readonly float SLIDE_ORIGIN = -300f;
		private readonly float ITEM_HEIGHT = 250f;
		private readonly float ITEM_POS_X = 150f;
	
		public void Init( GalleryView view )
		{
			m_GalleryView = view;
			base.Init(SLIDE_ORIGIN);
			m_SlideFrame.setArrowUpPosition(-200f);
			m_SlideFrame.setArrowDownPosition(-1095f);
		}

		/// <summary>
		/// データの設定
		/// </summary>
		public void SetData(JSONObject golemList, bool IsNeedNewCheck)
		{

			// Entries are keyed by golem id, so a repeated call creates entries only for new ids
			// and reuses the rest.
			foreach(JSONObject golem in golemList.list) {
				int golemId = (int)golem.GetField("id").n;
				if(!m_ListItemDict.ContainsKey(golemId)) {
					// Even indexes go left and odd ones go right. Integer division of a negative
					// number truncates toward zero, so index 5 gives x 150 and row -5/2 = -2,
					// which is y -500.
					int itemIndex = m_ListItemDict.Count;
					
					// 横位置を算出
					float posX = itemIndex%2==0 ? -ITEM_POS_X : ITEM_POS_X;

					// 縦位置を算出
					float posY = (-itemIndex / 2) * ITEM_HEIGHT;

					GameObject itemObject = Instantiate(m_GalleryItemPrefab) as GameObject;
					itemObject.transform.parent = m_SlideFrame.OriginTrans;
					itemObject.name = golemId.ToString();
					GalleryItem item = itemObject.GetComponent<GalleryItem>();
					if(item == null) {
						Debug.Assert( false, golem.ToString() );
					}
					item.Init(	this, new Vector3(posX, posY, 0f)
							,	m_GalleryView
							,	golem
							);
					m_ListItemDict.Add(golemId, item);
				}
				// Only golems with a positive count are revealed. IsNeedNewCheck lets the new icon
				// appear on the first reveal.
				int count = (int)golem.GetField("count").n;
				if(count > 0) {
					GalleryItem item = m_ListItemDict[golemId] as GalleryItem;
					item.SetVisible(IsNeedNewCheck);
					
				}
			}
		}
	
		public override float GetSlideRange()
		{
			int itemNum = m_ListItemDict.Count;
			
			if(itemNum > 6) {
				// Six entries, three rows, fit without scrolling. Nine entries give ceil(3/2) = 2
				// extra rows, and 2*250 - 200 = 300.
				return (float)Mathf.CeilToInt((itemNum-6) / 2f) * ITEM_HEIGHT - 200f;
			}
			else {
				return 0f;	
			}
		}
	
		public override void OnShow()
		{
		}

		
		public override void OnHide()
		{
		}
		
		public override void OnSelectItem(int itemId)
		{
			m_GalleryView.GalleryDetailView.SetGolemId(itemId);
		}
	}
}
