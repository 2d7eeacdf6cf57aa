/*
 * Runs the battle popup where the player picks up to five living own-side units to merge. Show
 * fills the thumbnails from the battle controller's unit list, caps the selection at the floored
 * combine gauge and registers the popup's event dispatchers. Each tap goes through SelectChara,
 * which updates the count, the masks, the button sprite and the circle effect, and then through
 * SetCombineChara, which rolls a result with UnitCombiner and draws its icon, skill sprites and
 * digits. m_CurrentCount, m_MaxCount and m_MainUnit are shared by these handlers. OnTouchCombine
 * submits the last rolled result, and Hide unregisters the dispatchers and destroys the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle {
	/// <summary>
	/// リミットボールの合成ポップアップ
	/// </summary>
	public class BattleUICombinePopup : BattleUI {
		/// <summary>
		/// 合成エフェクト
		/// </summary>
		[SerializeField]
		protected BattleUICombinePopup_MagicCircle m_MagicCircle;

		/// <summary>
		/// キャラの親
		/// </summary>
		[SerializeField]
		protected List<BattleUICombinePopup_CharaThumb> m_CharaPoints;

		/// <summary>
		/// 数字スプライト
		/// </summary>
		[SerializeField]
		protected List<Sprite> m_Nums;

		/// <summary>
		/// 選択可能数
		/// </summary>
		[SerializeField]
		protected SpriteRenderer m_AllNum;

		/// <summary>
		/// 選択数
		/// </summary>
		[SerializeField]
		protected SpriteRenderer m_SelectNum;

		/// <summary>
		/// 合成ボタン
		/// </summary>
		[SerializeField]
		protected SpriteRenderer m_Button;

		/// <summary>
		/// ボタンオンスプライト
		/// </summary>
		[SerializeField]
		protected Sprite m_ButtonOn;

		/// <summary>
		/// ボタンオフスプライト
		/// </summary>
		[SerializeField]
		protected Sprite m_ButtonOff;

		/// <summary>
		/// ボタン空表示スプライト
		/// </summary>
		[SerializeField]
		protected Sprite m_ButtonBlank;

		/// <summary>
		/// Registered with the UI controller in Show and removed in Hide, so it only receives
		/// events while the popup is open.
		/// </summary>
		[SerializeField]
		protected Tallafen.Common.EventDispatcher m_UIEventDispatcher;

		/// <summary>
		/// Registered and removed together with m_UIEventDispatcher.
		/// </summary>
		[SerializeField]
		protected Tallafen.Common.EventDispatcher m_BackButtonEventDispatcher;

		/// <summary>
		/// 合成結果のアイコン
		/// </summary>
		[SerializeField]
		protected SpriteRenderer m_CombineTypeIcon;

		/// <summary>
		/// 合成結果
		/// </summary>
		[SerializeField]
		protected SpriteRenderer m_CombineSkillName;

		/// <summary>
		/// 合成結果
		/// </summary>
		[SerializeField]
		protected SpriteRenderer m_CombineSkillType;

		/// <summary>
		/// 合成結果
		/// </summary>
		[SerializeField]
		protected SpriteRenderer m_CombineSkillDetailButton;

		/// <summary>
		/// 合成結果攻撃力
		/// </summary>
		[SerializeField]
		protected List<SpriteRenderer> m_AtkNums;

		/// <summary>
		/// 合成結果体力
		/// </summary>
		[SerializeField]
		protected List<SpriteRenderer> m_HpNums;

		/// <summary>
		/// Indexed by digit value, so entry 0 is drawn for the digit 0; SetCombineChara needs one
		/// entry for each digit 0 to 9.
		/// </summary>
		[SerializeField]
		protected List<Sprite> m_AtkSprite;
		[SerializeField]
		protected List<Sprite> m_HpSprite;

		/// <summary>
		/// Drives the skill detail popup through the "openCombineDetail" and "closeCombineDetail"
		/// triggers.
		/// </summary>
		[SerializeField]
		protected Animator m_CombineSkillDetailAnimator;
		[SerializeField]
		protected SpriteRenderer m_CombineSkillDetailSkillName;
		[SerializeField]
		protected SpriteRenderer m_CombineSkillDetailSkillType;
		[SerializeField]
		protected Tallafen.Common.AutoNewLineTextMesh m_CombineSkillDetailDesc;

		/// <summary>
		/// Upper limit on selections, taken as the floor of the combine gauge (a gauge of 3.7
		/// allows 3).
		/// </summary>
		protected int m_MaxCount;
		/// <summary>
		/// Number of thumbnails currently selected; it also indexes m_Nums, so it must stay within
		/// that list.
		/// </summary>
		protected int m_CurrentCount;

		/// <summary>
		/// The first unit selected after the count was zero; it is passed to the lottery as the
		/// base and its position is used when combining.
		/// </summary>
		protected Unit m_MainUnit;

		/// <summary>
		/// Set once the combine is submitted so a second tap cannot submit it again.
		/// </summary>
		protected bool m_IsTouched;

		/// <summary>
		/// 合成結果
		/// </summary>
		protected UnitCombiner.LotteryUnit m_CombineUnit;

		/// <summary>
		/// Tracks the detail popup's state, because the animator is only ever sent triggers.
		/// </summary>
		protected bool m_IsOpenDetailPopup;

		public int CurrentCount { 
			get {
				return m_CurrentCount;
			}
		}

		/// <summary>
		/// 開く
		/// </summary>
		public virtual void Show () {
			// Clears the result display, since no result has been rolled for this opening yet.
			m_CombineTypeIcon.sprite = null;
			m_CombineSkillName.sprite = null;
			m_CombineSkillType.sprite = null;
			m_CombineSkillDetailButton.gameObject.SetActive(false);

			m_CombineSkillDetailDesc.Init(400f);

			ResetHpAtk();

			m_IsTouched = false;
			m_Button.sprite = m_ButtonOff;
			m_MagicCircle.Init();
			m_CharaPoints.ForEach(chara => chara.Reset());


			// バトルメンバ最大数(５体だけど、５体以下なら数に合わせて取得)取得
			var unitList = battleController.units.Where(u => u.battleSide == battleController.battleData.ownSide && u.combineUnitNum == 1 && u.hp > 0).OrderByDescending(u => u.inField).Take(5).OrderBy(u => u.startNum);
			// Show and RefreshListAfterDeadMember build this list in the same order: Take(5) runs
			// before the startNum sort, so in-field units are picked first. The query is lazy, so
			// it runs again when it is enumerated below.
			var count = 0;
			// Fills the thumbnails in list order starting at slot 0; slots past the number of
			// eligible units keep the state given by Reset. m_CharaPoints must hold at least five
			// entries.
			foreach( var p in unitList ){
				var unit = p;
				m_CharaPoints[ count ].Init( ref unit,false );
				count++;
			}
						
			// The gauge is floored, so a partly filled segment does not count; m_Nums must have an
			// entry for this value.
			m_MaxCount = Mathf.FloorToInt(battleController.uiMain.BattleUICombineGauge.Gauge);
			m_AllNum.sprite = m_Nums[m_MaxCount];
			// m_CurrentCount is not reset here, so the counter shows whatever value it holds at
			// this point (zero after Hide).
			m_SelectNum.sprite = m_Nums[m_CurrentCount];


			// プラスで出る詳細ポップアップ
			// 100kで表示される
			Tallafen.Common.TransformWrapper.SetLocalPositionZ( m_CombineSkillDetailAnimator.gameObject.transform, 50000 );
			// The detail popup is pushed far forward on Z and its background is turned off until
			// it is opened.
			m_CombineSkillDetailAnimator.gameObject.transform.FindChild("Bg").gameObject.SetActive(false);

			// 自分の次に進むゲージありならば、今選択しているキャラを自動で選択する
			battleController.UiController.AddEventDispatcher(m_UIEventDispatcher);
			battleController.UiController.AddEventDispatcher(m_BackButtonEventDispatcher);
			
			gameObject.SetActive(true);
			// With exactly one following unit, the matching thumbnail is selected and its result
			// is shown at once; otherwise the popup opens with nothing selected.
			if( Unit.currentFollowUnits.Count == 1 ){
				// Starts at 1 because SelectChara takes a 1-based index.
				var currentindex = 1;
				foreach (var p in unitList) {
					if (p == Unit.currentFollowUnits [0]) {
						SelectChara (currentindex);
						SetCombineChara ();
						break;
					}
					currentindex++;
				}
			} else {
				//連携キャラ不在
				m_MainUnit = null;
			}
		}

		/// <summary>
		/// 開いているかどうか.
		/// </summary>
		public virtual bool IsOpen() {
			// Open state is simply whether the popup's GameObject is active.
			return this.gameObject.activeSelf;
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		public virtual void Hide () {
			m_IsTouched = false;
			// Lets units move again when the popup closes.
			battleController.ResumeUnitMotion();

			m_MaxCount = 0;
			m_CurrentCount = 0;
			// Undoes the registrations made in Show.
			battleController.UiController.RemoveEventDispatcher(m_UIEventDispatcher);
			battleController.UiController.RemoveEventDispatcher(m_BackButtonEventDispatcher);
			gameObject.SetActive(false);
			// Uses m_MainUnit before any reset, so the minimap returns that unit's thumbnail to
			// idle (null if nothing was selected).
			battleController.uiMain.MiniMap.IdleCharaThumb( m_MainUnit );
			// The popup is destroyed through the controller, so it cannot be reopened; a new
			// instance is needed.
			BattleController.I.DestroyBattleUICombinePopup();
			Resources.UnloadUnusedAssets();

		}

		/// <summary>
		/// Toggles the thumbnail at the 1-based index. Empty slots are ignored, and a thumbnail
		/// that refuses selection or deselection leaves every count unchanged.
		/// </summary>
		public virtual void SelectChara(int index) {
			var chara = m_CharaPoints[index - 1];
			if (chara.CurrentUnit == null) {
				return;
			}

			// Compared with endCount afterwards to know whether this call selected (+1),
			// deselected (-1) or did nothing (0).
			var startCount = m_CurrentCount;
			if (chara.IsSelect()) {
				// 解除
				if( chara.OnDeSelect() == false ){//解除不可
					return;
				}
				// After a deselect, every other filled slot is unmasked so it can be picked again.
				m_CharaPoints.Where(c => !c.IsSelect()).Where(c => c.CurrentUnit != null).ToList().ForEach(obj => obj.Mask(false));
				App.PlaySound("BATTLE_COMBINE_CHARA_DESELECT");
				m_CurrentCount--;
				// Once the last selection is removed, the next unit selected becomes the new main
				// unit.
				if( m_CurrentCount == 0 ){
					m_MainUnit = null;
				}
				m_SelectNum.sprite = m_Nums[m_CurrentCount];

				var selectCount = m_CharaPoints.Where(c => c.IsSelect()).Count();
				// Masks the slots again if the selection is still at or above the cap, for example
				// when the cap is lower than the number already selected.
				if (selectCount >= m_MaxCount) {
					m_CharaPoints.Where(c => !c.IsSelect()).Where(c => c.CurrentUnit != null).ToList().ForEach(obj => obj.Mask(true));
				}
			} else {
				var selectCount = m_CharaPoints.Where(c => c.IsSelect()).Count();
				// Selects only while there is room under the cap; with a cap of 3 and 3 selected,
				// the tap does nothing.
				if (selectCount + 1 <= m_MaxCount) {
					// 選択
					if( chara.OnSelect() == false ){//選択不可
						return;
					}
					App.PlaySound("BATTLE_COMBINE_CHARA_SELECT");
					m_CurrentCount++;
					// The first unit of a selection becomes the main unit and is also marked on
					// the minimap.
					if( m_CurrentCount == 1 ){
						m_MainUnit = chara.CurrentUnit;
						battleController.uiMain.MiniMap.selectedUnit = m_MainUnit;
					}
					m_SelectNum.sprite = m_Nums[m_CurrentCount];

					// Stops the counter animation first so it plays again from the start on quick
					// repeated taps.
					if (m_SelectNum.animation.IsPlaying("combine_popup_num_up")) {
						m_SelectNum.animation.Stop("combine_popup_num_up");
					}
					m_SelectNum.animation.Play("combine_popup_num_up");

					// When this pick reaches the cap, the remaining unselected filled slots are
					// masked.
					if (selectCount + 1 >= m_MaxCount) {
						m_CharaPoints.Where(c => !c.IsSelect()).Where(c => c.CurrentUnit != null).ToList().ForEach(obj => obj.Mask(true));
					}
				}
			}
			var endCount = m_CurrentCount;

			/////////////////////////////
			// ボタンエフェクトの制御
			/////////////////////////////
			// 最初にキャラを1つ選択した場合はエフェクトの色を変更する
			if (m_CurrentCount == 1 && endCount - startCount > 0) {
				// Moves the circle effect to the first chosen thumbnail.
				m_MagicCircle.OnSelect(chara.transform.position);
			}

			// ボタンを
			if ((m_CurrentCount == 2 && endCount - startCount > 0) || (m_CurrentCount >= 2 && m_CurrentCount <= m_MaxCount && endCount - startCount < 0)) {
				// The button turns on when a select brings the count to 2, or when a deselect
				// leaves between 2 and the cap. It turns off when a deselect drops the count to 1,
				// and the circle is released at 0.
				m_Button.sprite = m_ButtonOn;
			} else if (m_CurrentCount == 1 && endCount - startCount < 0) {
				m_Button.sprite = m_ButtonOff;
			} else if (m_CurrentCount == 0 && endCount - startCount < 0) {
				m_MagicCircle.OnDeSelect();
			}

			// エフェクト回転速度
			if (2 <= m_CurrentCount && m_CurrentCount <= 5 && m_CurrentCount <= m_MaxCount) {
				// Speed grows by 0.5 for each unit over one: 2 units give 0.5, 3 give 1.0, 5 give
				// 2.0. Counts below 2 or above the cap stop the rotation.
				m_MagicCircle.SetRotateSpeed(0.5f * (m_CurrentCount - 2) + 0.5f);
			} else {
				m_MagicCircle.SetRotateSpeed(0.0f);
			}
		}

		/// <summary>
		/// 合成結果詳細を表示する.
		/// </summary>
		public virtual void SetCombineChara() {
			// With nothing selected, the result display is cleared and no lottery is run.
			if (m_CurrentCount == 0) {
				m_CombineTypeIcon.sprite = null;
				m_CombineSkillName.sprite = null;
				m_CombineSkillType.sprite = null;
				m_CombineSkillDetailButton.gameObject.SetActive(false);

				ResetHpAtk();
				return;
			}
			var customUnits = new List<Unit>();
			var chara = m_CharaPoints.Where(c => c.IsSelect());
			foreach (var c in chara) {
				customUnits.Add(c.CurrentUnit);
			}

			// A new lottery is rolled on every call, so each tap can change the result that
			// OnTouchCombine will submit.
			m_CombineUnit = UnitCombiner.I.Lottery(m_MainUnit, customUnits);

			// 合成結果のアイコン
			m_CombineTypeIcon.sprite = Tallafen.Common.UnitType.GetInstance().GetLargeSprite((int)m_CombineUnit.targetUnit.type);

			// うケーション合成スキル名
			m_CombineSkillName.sprite = CombineSkillSprite.I.GetSkillName(m_CombineUnit.combineSkillData.CombineSkillId);

			// スキルタイプ
			m_CombineSkillType.sprite = CombineSkillSprite.I.GetSkillType(m_CombineUnit.combineSkillData.CombineSkillId);

			// 詳細ボタン
			m_CombineSkillDetailButton.gameObject.SetActive(true);
			m_CombineSkillDetailSkillName.sprite = CombineSkillSprite.I.GetSkillName(m_CombineUnit.combineSkillData.CombineSkillId);
			m_CombineSkillDetailSkillType.sprite = CombineSkillSprite.I.GetSkillType(m_CombineUnit.combineSkillData.CombineSkillId);
			m_CombineSkillDetailDesc.SetText(m_CombineUnit.combineSkillData.CombineSkillDesc);


			// 位置調整
			if (m_CombineSkillType.sprite == null) {
				// Without a type sprite, the detail button sits right after the name's scaled
				// width, and the name in the detail popup is centred on its own width.
				var sw1 = m_CombineSkillName.sprite.textureRect.width * m_CombineSkillName.transform.localScale.x;
				var p1 = m_CombineSkillName.transform.localPosition;
				Tallafen.Common.TransformWrapper.SetLocalPositionX(m_CombineSkillDetailButton.transform, p1.x + sw1);

				var w5 = m_CombineSkillDetailSkillName.sprite.textureRect.width;
				Tallafen.Common.TransformWrapper.SetLocalPositionX(m_CombineSkillDetailSkillName.transform, -w5 / 2);
			} else {
				var sw2 = m_CombineSkillName.sprite.textureRect.width * m_CombineSkillName.transform.localScale.x;
				var sw3 = m_CombineSkillType.sprite.textureRect.width * m_CombineSkillType.transform.localScale.x;
				var p1 = m_CombineSkillName.transform.localPosition;
				Tallafen.Common.TransformWrapper.SetLocalPositionX(m_CombineSkillType.transform, p1.x + sw2);
				Tallafen.Common.TransformWrapper.SetLocalPositionX(m_CombineSkillDetailButton.transform, p1.x + sw2 + sw3 + 10);

				// The name and type sit side by side, centred as one group. With widths 100 and 60
				// the name goes to -80 and the type to 20. In the header the button goes 10 units
				// after the type.
				var w5 = m_CombineSkillDetailSkillName.sprite.textureRect.width * m_CombineSkillDetailSkillName.transform.localScale.x;
				var w6 = m_CombineSkillDetailSkillType.sprite.textureRect.width * m_CombineSkillDetailSkillType.transform.localScale.x;
				Tallafen.Common.TransformWrapper.SetLocalPositionX(m_CombineSkillDetailSkillName.transform, -(w5 + w6)/2 );
				Tallafen.Common.TransformWrapper.SetLocalPositionX(m_CombineSkillDetailSkillType.transform, -(w5 + w6) / 2 + w5);
			}

			var index = 0;
			// Clears every digit slot first, so a result with fewer digits leaves no old digits
			// behind.
			ResetHpAtk();
			//攻撃
			foreach (var c in m_CombineUnit.combineBaseAttack.ToString().ToCharArray()) {
				// Each character of the decimal value picks a sprite for the next slot: 1250 fills
				// four slots with 1, 2, 5 and 0. m_AtkNums must hold as many slots as the value
				// has digits.
				var num = System.Convert.ToInt16(c.ToString());
				m_AtkNums[index++].sprite = m_AtkSprite[num];
			}
			
			index = 0;
			//体力
			foreach (var c in m_CombineUnit.combineMaxHpBase.ToString().ToCharArray()) {
				// Same digit-by-digit mapping as the attack value, into the HP slots.
				var num = System.Convert.ToInt16(c.ToString());
				m_HpNums[index++].sprite = m_HpSprite[num];
			}
		}

		protected virtual void ResetHpAtk() {
			foreach (var s in m_AtkNums) {
				s.sprite = null;
			}
			foreach (var s in m_HpNums) {
				s.sprite = null;
			}
		}

		public virtual void OnTouchChara(Tallafen.Common.EventHandler handler) {
			// The event parameter carries the 1-based thumbnail index.
			SelectChara(System.Convert.ToInt32(handler.param));
			SetCombineChara();
		}

		public virtual void OnTouchCharaButton(string param) {
			SelectChara(System.Convert.ToInt32(param));
			SetCombineChara();
		}

		/// <summary>
		/// 全解除ボタン
		/// </summary>
		public virtual void OnTouchAllRelease() {
			// false sorts before true, so the non-base selections are released first and the base
			// unit last. Each release lowers m_CurrentCount whatever OnDeSelect returns.
			var bases = m_CharaPoints.Where(c => c.IsSelect()).OrderBy(c => c.IsBaseUnit);
			foreach (var b in bases) {
				b.OnDeSelect();
				m_CurrentCount--;
			}

			m_MainUnit = null;

			// Unmasks every slot because nothing is selected any more.
			m_CharaPoints.ForEach(obj => obj.Mask(false));
			m_MagicCircle.OnDeSelect();
			m_Button.sprite = m_ButtonOff;
			m_MagicCircle.SetRotateSpeed(0.0f);

			m_CombineTypeIcon.sprite = null;
			m_CombineSkillName.sprite = null;
			m_CombineSkillType.sprite = null;
			m_CombineSkillDetailButton.gameObject.SetActive(false);

			ResetHpAtk();
			m_SelectNum.sprite = m_Nums[0];
		}

		/// <summary>
		/// 「合成」ボタン
		/// </summary>
		public virtual void OnTouchCombine() {
			// A combine needs at least two units and no more than the cap.
			if (m_CurrentCount < 2 || m_MaxCount < m_CurrentCount) {
				return;
			}
			if (m_IsTouched) {
				return;
			}
			m_IsTouched = true;
			// Uses the result rolled by the last SetCombineChara and the main unit's position;
			// Hide follows at once.
			battleController.Combine(m_CombineUnit,m_MainUnit.pos);
			Hide();
		}

		/// <summary>
		/// 「戻る」ボタン
		/// </summary>
		public virtual void OnTouchBack() {
			// Hide runs before the state is set back to InBattle.
			Hide();
			battleController.state = BattleController.State.InBattle;
		}

		/// <summary>
		/// うケーション合成の詳細ポップアップを開く.
		/// </summary>
		public virtual void OnTouchCombineSkillDetailPopupOpen() {
			m_IsOpenDetailPopup = true;
			m_CombineSkillDetailAnimator.SetTrigger("openCombineDetail");
		}

		/// <summary>
		/// うケーション合成の詳細ポップアップを閉じる.
		/// </summary>
		public virtual void OnTouchCombineSkillDetailPopupClose() {
			m_IsOpenDetailPopup = false;
			m_CombineSkillDetailAnimator.SetTrigger("closeCombineDetail");
		}

		/// <summary>
		/// うケーション合成の詳細ポップアップを開いているかどうか.
		/// </summary>
		public virtual bool IsOpenDetailPopup() {
			return m_IsOpenDetailPopup;
		}

		/// <summary>
		/// メンバーが死亡した後にパネルの表示をリフレッシュする。
		/// </summary>
		public virtual void RefreshListAfterDeadMember( Unit deadUnit ) {
			// 今選択しているキャラリストを保存する。
			var currentList = m_CharaPoints.Where(c => c.IsSelect()).Where(c => c.CurrentUnit != deadUnit).ToList();
			// The units are kept apart from the thumbnails because the thumbnails are reset and
			// filled again below.
			List<Unit> unitlist = new List<Unit> ();
			foreach (var u in currentList) {
				unitlist.Add (u.CurrentUnit);
			}
			//主ユニット
			Unit baseUnit = null;
			//現在選択した連携ユニットは0の場合
			if (currentList.Where(c => c.IsBaseUnit).Count () == 0) {
				currentList = new List<BattleUICombinePopup_CharaThumb>();
				unitlist = new List<Unit> ();
			} else {
				baseUnit = currentList.Where(c => c.IsBaseUnit).First().CurrentUnit;
			}

			// 選択を解除する。
			OnTouchAllRelease();


			// ミニマップ側のリストをリフレッシュ
			battleController.uiMain.MiniMap.ForceHideCharaThumb();

			// 合成結果のアイコン
			m_CombineTypeIcon.sprite = null;

			// うケーション合成スキル名
			m_CombineSkillName.sprite = null;

			// スキルタイプ
			m_CombineSkillType.sprite = null;

			// 詳細ボタン
			m_CombineSkillDetailButton.gameObject.SetActive(false);
			// From here the reset and refill follow the same steps as Show, so each slot again
			// maps to the same unit as in Show.
			m_CombineSkillDetailDesc.Init(400f);

			ResetHpAtk();

			m_IsTouched = false;
			m_Button.sprite = m_ButtonOff;
			m_MagicCircle.Init();
			m_CharaPoints.ForEach(chara => chara.Reset());


			// バトルメンバ最大数(５体だけど、５体以下なら数に合わせて取得)取得
			var unitList = battleController.units.Where(u => u.battleSide == battleController.battleData.ownSide && u.combineUnitNum == 1 && u.hp > 0).OrderByDescending(u => u.inField).Take(5).OrderBy(u => u.startNum);
			var count = 0;
			foreach( var p in unitList ){
				var unit = p;
				m_CharaPoints[ count ].Init( ref unit,false );
				count++;
			}

						
			m_MaxCount = Mathf.FloorToInt(battleController.uiMain.BattleUICombineGauge.Gauge);
			m_AllNum.sprite = m_Nums[m_MaxCount];
			// OnTouchAllRelease has already brought m_CurrentCount back to zero, so the counter
			// shows 0 here.
			m_SelectNum.sprite = m_Nums[m_CurrentCount];


			// プラスで出る詳細ポップアップ
			// 100kで表示される
			Tallafen.Common.TransformWrapper.SetLocalPositionZ( m_CombineSkillDetailAnimator.gameObject.transform, 50000 );
			m_CombineSkillDetailAnimator.gameObject.transform.FindChild("Bg").gameObject.SetActive(false);



			// Active後に仮キャラを表示する。時間がかかる処理なので。
			battleController.uiMain.MiniMap.ShowCharaThumb();
			gameObject.SetActive(true);

			// リストで指定されたキャラを選び合成結果も表示する。
			if (baseUnit != null) {
				// 主ユニットを選ぶ
				var targetThumb = m_CharaPoints.Where (c => c.CurrentUnit == baseUnit).First ();
				var index = m_CharaPoints.IndexOf (targetThumb);
				// The base is selected first so that SelectChara, seeing a count of 1, makes it
				// the main unit again. The other survivors follow, each still limited by the new
				// cap.
				SelectChara( index + 1 );
				foreach (var su in unitlist) {
					if (su == baseUnit) {
						continue;
					}
					var tg = m_CharaPoints.Where (c => c.CurrentUnit == su).First ();
					index = m_CharaPoints.IndexOf (tg);
					SelectChara( index + 1 );

				}


			}
		}


		/// <summary>
		/// メンバーが死亡したときに、一覧のHPゲージを更新する。
		/// </summary>
		public virtual void RefreshHpGauge() {
			// 死亡のタイミングが、うフモンのプレハブ生成タイミングと被るので、デッドユニットが紛れ込む場合がある。のでその判定をする。
			var unitList = battleController.units.Where(u => u.battleSide == battleController.battleData.ownSide && u.combineUnitNum == 1 && u.hp > 0).OrderByDescending(u => u.inField).Take(5).OrderBy(u => u.startNum);
			// Uses the same query and order as Show, so slot i is updated with the unit that Show
			// placed in slot i.
			var count = 0;
			foreach( var p in unitList ){
				var unit = p;
				m_CharaPoints[ count ].UpdateCharaHp( ref unit );
				count++;
			}			
		}





	}
}
