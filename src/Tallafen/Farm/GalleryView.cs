/*
 * Runs the golem gallery screen. OnInit wires the list and detail child views, registers the LIST
 * and DETAIL states, and starts hidden. Every show resets the list scroll and enters LIST. The
 * back button steps from detail to list, and from list back to the farm.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	/// <summary>
	/// ギャラリーView
	/// </summary>
	public class GalleryView : ViewBase
	{

		public enum GalleryState {
			LIST,		// リスト一覧画面
			DETAIL,		// 詳細表示画面
		};

		/// <summary>
		/// リストビュー
		/// </summary>
		private GalleryListView m_ListView;
		public GalleryListView GalleryListView {
			get {return m_ListView;}
		}

		/// <summary>
		/// 詳細ビュー
		/// </summary>
		private GalleryDetailView m_DetailView;
		public GalleryDetailView GalleryDetailView {
			get {return m_DetailView;}
		}

		/// <summary>
		/// ステート
		/// </summary>
		protected StateManager<GalleryState, GalleryView> m_StateManager = new StateManager<GalleryState, GalleryView>();

		public GalleryView (){}
		
		public void ChangeState(GalleryState state)
		{
			m_StateManager.Change(state);
		}
		
		public GalleryState GetCurrentStateNo()
		{
			return m_StateManager.CurrentStateNo;
		}
		
		protected override void OnInit()
		{
			m_ListView = transform.FindChild("ListView").GetComponent<GalleryListView>();
			m_ListView.Init(this);
			m_DetailView = transform.FindChild("DetailView").GetComponent<GalleryDetailView>();
			m_DetailView.Init(this);

			// Each state is registered with its handler type and this view as owner, so
			// ChangeState can target only these two.
			m_StateManager.AddState (GalleryState.LIST, typeof(State_GalleryList), this);
			m_StateManager.AddState (GalleryState.DETAIL, typeof(State_GalleryDetail), this);

			Hide();
		}
		
		public override void OnShow()
		{
			m_ListView.ResetSlidePos();
			ChangeState(GalleryState.LIST);
		}
		
		public override void OnHide()
		{
			m_ListView.Hide(false);
		}
		
		public override void OnTouchBackButton()
		{
			// In DETAIL the back button returns to the list instead of leaving the screen.
			switch(GetCurrentStateNo()) {
			case GalleryState.LIST:
				m_FarmController.ChangeState(FarmController.FarmState.FARM);
				break;
			case GalleryState.DETAIL:
				ChangeState(GalleryState.LIST);
				break;
			}
		}

		public override void ForceChangeScene(FarmController.FarmState state)
		{
			m_FarmController.ChangeState(state);
		}
		
		/// <summary>
		/// The first load passes false, so no new icons appear. Later updates pass true, so a golem
		/// first owned since then gets a new icon.
		/// </summary>
		public void SetUserGolemData(JSONObject data)
		{
			m_ListView.SetData(data, false);
		}

		public void UpdateUserGolemData(JSONObject data)
		{
			m_ListView.SetData(data, true);
		}
		
	}
}
