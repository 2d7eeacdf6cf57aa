/*
 * Owned-character list reused by several UnitController list states. OnShow destroys the old
 * thumbnails and builds one per cached user character. DrawUserCharaList then sorts them, applies
 * the type and rarity filters by hiding thumbnails, and packs the visible ones into a 5-column
 * grid inside a SlideFrame. The view registers itself as a slide receiver on init and unregisters
 * on destroy, forwarding vertical drags to the frame. IsWhere is static so the collection screen
 * can apply the same filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// 所持キャラの一覧。UnitController.currentListState（通常・編成・強化ベース・素材）で使われ、
	/// サムネイル（CharaThumbCommon）のタッチはサムネイル側が状態に合わせて処理する
	/// </summary>
	public class ListView : ViewBase<UnitController>, ISlideEventReceiver
	{
		/// <summary>
		/// サムネイルのタッチで1体を選ぶか、複数を選ぶか
		/// </summary>
		public enum SelectType
		{
			SINGLE,
			MULTIPLE,
		}

		[Serializable]
		public enum OrderState
		{
			LEVEL,
			HP,
			ATK,
		}

		/// <summary>
		/// タイプの絞り込み（戦士～ドラゴンはタイプ1～5）
		/// </summary>
		[Serializable]
		public enum WhereUnitState
		{
			/// <summary>
			/// ALL must stay 0 and the order must stay as declared, because values 1 to 5 are
			/// compared directly with the type field and the button lists are indexed by value.
			/// </summary>
			ALL,
			SOLDIER,
			MAGICIAN,
			ANGEL,
			DEAMON,
			DRAGON,
			SPECIAL,
		}

		/// <summary>
		/// レア度の絞り込み（N～SRはレア度10～40）
		/// </summary>
		public enum WhereRarityState
		{
			/// <summary>
			/// Each value times 10 is the rarity number; for example, R is 3 and matches rarity 30.
			/// </summary>
			ALL,
			N,
			N_PLUS,
			R,
			SR,
		}

		[SerializeField] private GameObject m_SlideFramePrefab;
		[SerializeField] private CharaThumbCommon m_ThumbnailPrefab;
		[SerializeField] private TextMesh m_CharaCount;
		[SerializeField] private SortAndFilterField m_SortFilter;
		// 絞り込み・並び順のボタンの表示（状態ごとに1つ、並び順は名前 Level / Atk / Hp）
		[SerializeField] private List<GameObject> m_WhereUnitTypeButtons;
		[SerializeField] private List<GameObject> m_WhereRarityButtons;
		[SerializeField] private List<GameObject> m_OrderTypeButtons;

		/// <summary>
		/// Created in OnInit as a child of this view. Thumbnails are parented to its OriginTrans so
		/// they move with it.
		/// </summary>
		private SlideFrame m_SlideFrame;
		private OrderState m_OrderType = OrderState.LEVEL;
		private WhereUnitState m_whereUnitType = WhereUnitState.ALL;
		private WhereRarityState m_whereRarity = WhereRarityState.ALL;

		public SelectType selectType { get; set; }

		public SortAndFilterField SortFilter
		{
			get { return m_SortFilter; }
		}

		public List<CharaThumbCommon> m_userCharas { get; private set; }

		protected override void OnInit()
		{
			m_userCharas = new List<CharaThumbCommon>();
			GameObject obj = Instantiate(m_SlideFramePrefab) as GameObject;
			obj.transform.parent = this.transform;
			// The frame starts disabled; DrawUserCharaList enables sliding only when more than 25
			// thumbnails are visible.
			obj.transform.localPosition = new Vector3(0.0f, 230.0f, -2.0f);
			m_SlideFrame = obj.GetComponent<SlideFrame>();
			m_SlideFrame.Init(0.0f);
			m_SlideFrame.SetEnable(false);
			Controller.UiController.AddSlideEventReceiver(this);
		}

		private void OnDestroy()
		{
			if (Controller != null && Controller.UiController != null)
			{
				Controller.UiController.RemoveSlideEventReceiver(this);
			}
		}

		public override void OnShow()
		{
			m_SortFilter.Init(Controller.currentListState);
			foreach (CharaThumbCommon thumb in m_userCharas)
			{
				Destroy(thumb.gameObject);
			}
			m_userCharas.Clear();

			// Decks and My are taken from the cached model JSON, not reloaded, and each thumbnail
			// receives them along with the full list.
			JSONObject userDecks = ModelManager<UserDeckModelManager, UserDeckModel>.I.Json;
			JSONObject my = ModelManager<MyModelManager, MyModel>.I.Json;
			ModelManager<UserCharaModelManager, UserCharaModel>.I.GetModel((JSONObject userCharas) => {
				int count = 0;
				foreach (JSONObject userChara in userCharas.list)
				{
					CharaThumbCommon thumb = Instantiate(m_ThumbnailPrefab) as CharaThumbCommon;
					// Names follow creation order (th000, th001 and so on) and are not changed by
					// later sorting.
					thumb.name = "th" + count.ToString("000");
					thumb.Init(Controller, userChara, userCharas, userDecks, my);
					m_userCharas.Add(thumb);
					count++;
				}
				DrawUserCharaList();
			}, null, false);

			m_SlideFrame.ResetPosition();
			m_SlideFrame.gameObject.SetActive(true);
		}

		public override void OnHide()
		{
			m_SlideFrame.SetEnable(false);
			m_SlideFrame.gameObject.SetActive(false);
		}

		/// <summary>
		/// 一覧の呼び出し元へ戻る
		/// </summary>
		public override void OnTouchBackButton()
		{
			switch (Controller.currentListState)
			{
			case UnitController.ListState.ADD:
			case UnitController.ListState.CHANGE:
			case UnitController.ListState.CHANGE_DETAIL:
				Controller.ChangeState(UnitController.UnitState.PARTY);
				break;
			case UnitController.ListState.MATERIAL:
				Controller.ChangeState(UnitController.UnitState.ENHANCEMENT);
				break;
			default:
				Controller.ChangeState(UnitController.UnitState.TOP);
				break;
			}
		}

		/// <summary>
		/// 並び順と絞り込みを初期値（レベル順・全て）へ戻す。一覧は描き直さない
		/// </summary>
		public void ResetSortButton()
		{
			m_OrderType = OrderState.LEVEL;
			m_whereUnitType = WhereUnitState.ALL;
			m_whereRarity = WhereRarityState.ALL;
			// Only the buttons are updated. The thumbnails keep the old order and filter until the
			// next draw.
			ChangeSortButtons();
		}

		/// <summary>
		/// タイプの絞り込みを次へ（全て→戦士→…→特殊→全て）
		/// </summary>
		public void OnTouchWhereUnitTypeButton()
		{
			m_whereUnitType = m_whereUnitType == WhereUnitState.SPECIAL ? WhereUnitState.ALL : m_whereUnitType + 1;
			ChangeSortButtons();
			DrawUserCharaList();
		}

		/// <summary>
		/// レア度の絞り込みを次へ（全て→N→…→SR→全て）
		/// </summary>
		public void OnTouchWhereRarityButton()
		{
			m_whereRarity = m_whereRarity == WhereRarityState.SR ? WhereRarityState.ALL : m_whereRarity + 1;
			ChangeSortButtons();
			DrawUserCharaList();
		}

		/// <summary>
		/// 並び順を次へ（レベル→攻撃力→HP→レベル）
		/// </summary>
		public void OnTouchSortButton()
		{
			// The cycle differs from the declared order: LEVEL goes to ATK, ATK to HP, and HP back
			// to LEVEL.
			m_OrderType = m_OrderType == OrderState.LEVEL ? OrderState.ATK : m_OrderType == OrderState.ATK ? OrderState.HP : OrderState.LEVEL;
			ChangeSortButtons();
			DrawUserCharaList();
		}

		private void ChangeSortButtons()
		{
			for (int i = 0; i < m_WhereUnitTypeButtons.Count; i++) m_WhereUnitTypeButtons[i].SetActive(i == (int)m_whereUnitType);
			for (int i = 0; i < m_WhereRarityButtons.Count; i++) m_WhereRarityButtons[i].SetActive(i == (int)m_whereRarity);
			// Order buttons are matched by their upper-cased object name, so a button named Atk is
			// shown for ATK.
			foreach (GameObject order in m_OrderTypeButtons) order.SetActive(order.name.ToUpper() == m_OrderType.ToString());
		}

		/// <summary>
		/// 絞り込みに合うキャラか（特殊キャラはcIdの頭で見る）
		/// </summary>
		public static bool IsWhere(WhereUnitState whereUnitType, WhereRarityState whereRarity, int type, int rarity, int cId)
		{
			bool unitType = whereUnitType == WhereUnitState.ALL
				|| (whereUnitType == WhereUnitState.SPECIAL ? cId / 100000 == UnitController.DefautlSpecialCharaHeadId : type == (int)whereUnitType);
			// With SOLDIER and R selected, a character passes only with type 1 and rarity 30.
			return unitType && (whereRarity == WhereRarityState.ALL || rarity == (int)whereRarity * 10);
		}

		/// <summary>
		/// 合成チュートリアル用：チュートリアルのキャラのカードを一覧の先頭へ出して返す
		/// </summary>
		public CharaThumbCommon AddSpecialTutorialCompoChara()
		{
			// Falls back to the first thumbnail when no tutorial character is owned, and returns
			// null for an empty list.
			CharaThumbCommon thumb = m_userCharas.FirstOrDefault(c => Controller.EnhancementView.IsTutorialCompoCharaID(c.charaThumbInfo.cId));
			if (thumb == null)
			{
				thumb = m_userCharas.FirstOrDefault();
			}
			if (thumb != null)
			{
				m_userCharas.Remove(thumb);
				m_userCharas.Insert(0, thumb);
				// Drawing without sorting keeps the moved thumbnail in the first grid slot,
				// provided the filters let it show.
				DrawUserCharaList(false);
			}
			return thumb;
		}

		/// <summary>
		/// 並べ替えて、絞り込みに合うキャラを5列の格子に並べる
		/// </summary>
		private void DrawUserCharaList(bool sort = true)
		{
			if (sort)
			{
				switch (m_OrderType)
				{
				case OrderState.LEVEL:
					m_userCharas = m_userCharas.OrderByDescending(j => j.charaThumbInfo.level).ToList();
					break;
				case OrderState.HP:
					m_userCharas = m_userCharas.OrderByDescending(j => j.charaThumbInfo.hp).ToList();
					break;
				case OrderState.ATK:
					m_userCharas = m_userCharas.OrderByDescending(j => j.charaThumbInfo.atk).ToList();
					break;
				}
			}

			int setCount = 0;
			for (int i = 0; i < m_userCharas.Count; i++)
			{
				CharaThumbCommon thumb = m_userCharas[i];
				bool isVisible = IsWhere(m_whereUnitType, m_whereRarity, thumb.charaThumbInfo.type, thumb.charaThumbInfo.rarity, thumb.charaThumbInfo.cId);
				thumb.showParam(m_OrderType);
				thumb.transform.parent = m_SlideFrame.OriginTrans;
				// Hidden thumbnails do not advance setCount, so visible ones pack into the grid
				// without gaps; setCount 6 gives x -125, y -200.
				thumb.transform.localPosition = new Vector3((setCount % 5) * 125 - 250, -(setCount / 5) * 150 - 50, -1);
				thumb.gameObject.SetActive(isVisible);
				setCount += isVisible ? 1 : 0;
			}

			JSONObject my = ModelManager<MyModelManager, MyModel>.I.Json;
			// The count shows every owned character, not only the filtered ones, against maxUc
			// from My, or empty text when maxUc is missing.
			m_CharaCount.text = string.Format(Util.Translate("UNIT_LIST_CHARA_NUM"), m_userCharas.Count.ToString(), my != null && my.GetField("maxUc") != null ? my.GetField("maxUc").n.ToString() : string.Empty);

			// 5行（25体）を超えた分だけスライドできる
			if (setCount > 25)
			{
				// The range covers the rows beyond five. For example, 27 visible give (27 + 4) / 5
				// = 6 rows, so the range is (6 - 5) * 150 = 150.
				m_SlideFrame.SetSlideRange(((setCount + 4) / 5 - 5) * 150);
				m_SlideFrame.SetEnable(true);
			}
			else
			{
				m_SlideFrame.SetSlideRange(0.0f);
				m_SlideFrame.SetEnable(false);
			}
		}

		public void OnMove(Vector2 move)
		{
			m_SlideFrame.Move(move.y);
		}

		public UnityEngine.Object GetObject()
		{
			return this;
		}
	}
}
