/*
 * Character detail screen. OnShow picks the user character: the id from setUserChara, or
 * Controller.beforeUserCharaId when opened from a party slot. It looks that character up in the
 * cached user-character model and fills the labels and title. The decide button shows only in
 * party-editing list states. In CHANGE_DETAIL it just opens the replacement list; otherwise it
 * posts deck/edit-unit, stores the returned decks and returns to the party.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// 一覧で選んだキャラの詳細。編成から来たときは決定ボタンで編成中のデッキの位置へ入れる
	/// （編成中の位置のキャラの詳細からは、入れ替えるキャラを選ぶ一覧へ）
	/// deck/edit-unit { N:デッキ番号, uNo:位置, ucId } → { userDecks:[…] }
	/// </summary>
	public class DetailView : ViewBase<UnitController>
	{
		[SerializeField] private TextMesh m_Name;
		[SerializeField] private TextMesh m_Level;
		[SerializeField] private TextMesh m_Hp;
		[SerializeField] private TextMesh m_Atk;
		[SerializeField] private TextMesh m_Description;
		[SerializeField] private GameObject m_DecideButton;

		/// <summary>
		/// Set through setUserChara before the view is shown; OnShow overwrites it in
		/// CHANGE_DETAIL.
		/// </summary>
		private int m_UserCharaId;

		/// <summary>
		/// 決定ボタン（編成のとき表示）
		/// </summary>
		public GameObject DecideButton
		{
			get { return m_DecideButton; }
		}

		public void setUserChara(int userCharaId)
		{
			m_UserCharaId = userCharaId;
		}

		public override void OnShow()
		{
			UnitController.ListState state = Controller.currentListState;
			m_DecideButton.SetActive(state == UnitController.ListState.ADD || state == UnitController.ListState.CHANGE || state == UnitController.ListState.CHANGE_DETAIL);
			// 編成中の位置から来たときは、その位置のキャラ
			if (state == UnitController.ListState.CHANGE_DETAIL)
			{
				m_UserCharaId = Controller.beforeUserCharaId;
			}

			ModelManager<UserCharaModelManager, UserCharaModel>.I.GetModel((JSONObject userCharas) => {
				JSONObject userChara = userCharas.list.Cast<JSONObject>().FirstOrDefault(j => j.GetField("id") != null && j.GetField("id").i == m_UserCharaId);
				if (userChara == null)
				{
					// When no entry has this id, the labels keep their previous text and the title
					// is not changed.
					return;
				}
				JSONObject chara = userChara.GetField("chara");
				m_Name.text = chara != null && chara.GetField("nm") != null ? chara.GetField("nm").str : string.Empty;
				m_Description.text = chara != null && chara.GetField("desc") != null ? chara.GetField("desc").str : string.Empty;
				// Level, hp and atk missing from the entry show as empty text.
				m_Level.text = userChara.GetField("lv") != null ? userChara.GetField("lv").i.ToString() : string.Empty;
				m_Hp.text = userChara.GetField("hp") != null ? userChara.GetField("hp").i.ToString() : string.Empty;
				m_Atk.text = userChara.GetField("atk") != null ? userChara.GetField("atk").i.ToString() : string.Empty;
				Controller.UiController.SetTitle(m_Name.text);
			}, null, false);
		}

		public override void OnTouchBackButton()
		{
			Controller.ChangeState(UnitController.UnitState.LIST);
		}

		/// <summary>
		/// 決定：選んだキャラを編成中のデッキの位置へ入れて編成へ戻る
		/// </summary>
		public void OnTouchDecideButton()
		{
			if (Controller.currentListState == UnitController.ListState.CHANGE_DETAIL)
			{
				// Switching to CHANGE before the state change makes the list open in replacement
				// mode, and no request is sent in this case.
				Controller.currentListState = UnitController.ListState.CHANGE;
				Controller.ChangeState(UnitController.UnitState.LIST);
				return;
			}
			Hashtable param = new Hashtable();
			param.Add("N", Controller.selectUserDeckNumber);
			param.Add("uNo", Controller.selectUserDeckUnitNumber);
			param.Add("ucId", m_UserCharaId);
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("deck/edit-unit", param, (JSONObject data) => {
				UiController.GetInstance().NativeSceneManager.HideLoading();
				// The server may report a failure under either error or message, and either one
				// stops the update.
				JSONObject error = data.GetField("error") ?? data.GetField("message");
				if (error != null)
				{
					PopupDialog.I.OpenOk(error.str, (bType) => { });
					return;
				}
				if (data.GetField("userDecks") != null)
				{
					// The cached deck JSON is replaced with the returned decks before the party
					// screen opens.
					ModelManager<UserDeckModelManager, UserDeckModel>.I.Json = data.GetField("userDecks");
				}
				Controller.ChangeState(UnitController.UnitState.PARTY);
			});
		}
	}
}
