/*
 * Defines one state class for each unit screen that UnitController registers. On entry, each state
 * makes its view the controller's CurrentView, sets the header and footer, and shows the view. On
 * exit it hides that view. The states differ only in which view they use: Party and Top also set
 * the title, List forces the footer off, and CorrectionList calls SetHeaderY before showing its
 * view.
 */
using Ionic.Zlib;
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Units
{
	/// <summary>
	/// ユニット管理クラス状態: 修正詳細.
	/// </summary>
	public class State_CorrectionDetail : State<UnitController>
	{
		public override void OnEnter()
		{
			// CurrentView is set first because UnitController.Update and OnTouchBackButton send
			// input to whichever view it names.
			Owner.CurrentView = Owner.CorrectionDetailView;
			Owner.UiController.SetFooterVisible(false);
			Owner.CorrectionDetailView.Show();
		}

		public override void OnExit()
		{
			Owner.CorrectionDetailView.Hide();
		}
	}

	/// <summary>
	/// ユニット管理クラス状態: 修正キャラリスト.
	/// </summary>
	public class State_CorrectionList : State<UnitController>
	{
		public override void OnEnter()
		{
			Owner.CurrentView = Owner.CorrectionListView;
			Owner.UiController.SetFooterVisible(false);
			// The header position is set before Show, so the list is laid out with it in place.
			Owner.CorrectionListView.SetHeaderY();
			Owner.CorrectionListView.Show();
		}

		public override void OnExit()
		{
			Owner.CorrectionListView.Hide();
		}
	}


	/// <summary>
	/// ユニット管理クラス状態: 詳細.
	/// </summary>
	public class State_Detail : State<UnitController>
	{
		public override void OnEnter()
		{
			Owner.CurrentView = Owner.DetailView;
			Owner.UiController.SetFooterVisible(false);
			Owner.DetailView.Show();
		}

		public override void OnExit()
		{
			Owner.DetailView.Hide();
		}
	}


	/// <summary>
	/// ユニット管理クラス状態: 強化.
	/// </summary>
	public class State_Enhancement : State<UnitController>
	{
		public override void OnEnter()
		{
			Owner.CurrentView = Owner.EnhancementView;
			Owner.UiController.SetFooterVisible(false);
			Owner.EnhancementView.Show();
		}

		public override void OnExit()
		{
			Owner.EnhancementView.Hide();
		}
	}


	/// <summary>
	/// ユニット管理クラス状態: リスト.
	/// </summary>
	public class State_List : State<UnitController>
	{
		public override void OnEnter()
		{
			Owner.CurrentView = Owner.ListView;
			// This uses the forced variant of the footer setter rather than SetFooterVisible,
			// which the other non-top states use.
			Owner.UiController.SetFooterVisibleForce(false);
			Owner.ListView.Show();
		}

		public override void OnExit()
		{
			Owner.ListView.Hide();
		}
	}


	/// <summary>
	/// ユニット管理クラス状態: パーティ編成.
	/// </summary>
	public class State_Party : State<UnitController>
	{
		public override void OnEnter()
		{
			Owner.CurrentView = Owner.PartyView;
			// The title is set here and in State_Top, because the other states leave it unchanged.
			Owner.UiController.SetTitle(Util.Translate("UNIT_TITLE_MODIFY_PARTY"));
			Owner.UiController.SetFooterVisible(false);
			Owner.PartyView.Show();
		}

		public override void OnExit()
		{
			Owner.PartyView.Hide();
		}
	}


	/// <summary>
	/// ユニット管理クラス状態: トップ.
	/// </summary>
	public class State_Top : State<UnitController>
	{
		public override void OnEnter()
		{
			Owner.CurrentView = Owner.TopView;
			Owner.UiController.SetTitle(Util.Translate("UNIT_TITLE_PARTY"));
			// Of the states in this file, only the top state shows the footer.
			Owner.UiController.SetFooterVisible(true);
			Owner.TopView.Show();
		}

		public override void OnExit()
		{
			Owner.TopView.Hide();
		}
	}
}
