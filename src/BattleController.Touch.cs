using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Tallafen.Battle;
using Tallafen.Common;
#if UNITY_EDITOR
using UnityEditor;
#endif
/**
 * Battle Controller
 *
 * 戦闘シーンでユニットに指示を出す。
 * また、戦闘の進行具合を仕切る。
 *
 * ex)相手の陣地にユニットを動かす
 */
public partial class BattleController : Singleton<BattleController>
	, ISceneEventReceiver
{
	/**
	 * 左クリック時の動作
	 */
	public void HandleMouseButtonInBattle(IgnoreAction ignoreAction = 0)
	{
		if(Pinch()) return;
		//左クリックを開始したとき更新
		if(Input.GetMouseButtonDown(0))
		{
			//レイ情報を保持
			tapStartRay = Singleton<BattleCameraMain>.I.ScreenPointToRay(Input.mousePosition);

			BattleUIButton.Type buttonType = BattleUIButton.Raycast(Input.mousePosition, m_UIMain.MiniMapCamera);
			if(buttonType == BattleUIButton.Type.None) {
				buttonType = BattleUIButton.Raycast(Input.mousePosition);
			}
			//左クリック押下時の判定処理
			switch(buttonType) {
			case BattleUIButton.Type.Menu:
				if( state == State.CombinePopup ) {
					// ポップアップ中は動作させない
					m_tapType = TapType.None;
				} else {
					m_tapType = TapType.Menu;
				}
				break;
			case BattleUIButton.Type.MiniMap:
				m_tapType = TapType.MiniMap;
				break;
			case BattleUIButton.Type.SkillSelected:
				m_tapType = TapType.Skill;
				break;
			case BattleUIButton.Type.CombinePopup:
				if( state == State.CombinePopup ) {
					// ポップアップ中は動作させない
					m_tapType = TapType.None;
				} else {
					// HP表示
					m_tapType = TapType.CombinePopup;
					Unit utmp = RaycastUnit(Input.mousePosition, BattleSide.Own);
					if(utmp != null) {
						if( utmp.ControllableByPlayer() ) {
							m_tappedUnit  = utmp;
						} else {
							m_tappedUnit  = null;
						}
					} else {
						utmp = RaycastUnitTip(Input.mousePosition);
						if(utmp != null) {
							if(utmp.ControllableByPlayer()) {
								m_tappedUnit = utmp;
							}
						}
					}
				}
				break;
			case BattleUIButton.Type.BattleUISymbol:
				Tallafen.Battle.UnitCharaImage charaImg = BattleUIButton.hitButton.GetComponent<Tallafen.Battle.UnitCharaImage>();
				if (charaImg.unit.battleSide != BattleSide.Own) {
					return;
				}
				m_tappedUnit = charaImg.unit;
				m_tapType = TapType.UnitTap;
				break;
			case BattleUIButton.Type.UICharaThumb:
				if( state == State.CombinePopup ) {
					// ポップアップ中は動作させない
					m_tapType = TapType.None;
				} else {
					var thumb = BattleUIButton.hitButton.GetComponent<Tallafen.Battle.CharaThumb>();
					m_selectingThumb = thumb.unitCopyImage;
					m_tapType = TapType.Thumb;
					if (thumb.unit.inField == true) {
						m_tappedUnit = thumb.unit;
					} else {
						m_tappedUnit = null;
					}
				}
				break;
			case BattleUIButton.Type.UnitCharaThumb:
				if( state == State.CombinePopup ) {
					// ポップアップ中は動作させない
					m_tapType = TapType.None;
				} else {
					m_targetUnitThumb = BattleUIButton.hitButton.GetComponent<UnitThumb>();
					if(m_targetUnitThumb != null) {
						m_tapType = TapType.UnitThumb;
					}
				}
				break;
			case BattleUIButton.Type.MenuArea:
				if( state == State.CombinePopup ) {
					// ポップアップ中は動作させない
					m_tapType = TapType.None;
				} else {
					m_tapType = TapType.UnitThumbBg;
				}
				break;
			case BattleUIButton.Type.MenuPopUp:
				m_tapType = TapType.Fotter;
				break;
			default:
				{
					Unit utmp = RaycastUnit(Input.mousePosition, BattleSide.Own);
					if(utmp != null) {
						if(utmp.inField && utmp.ControllableByPlayer()) {
							m_tappedUnit  = utmp;
							m_tapType = TapType.UnitTap;
						} else {
							m_tappedUnit  = null;
							m_tapType = TapType.Field;
						}
					} else {
						utmp = RaycastUnitTip(Input.mousePosition);
						if(utmp != null) {
							if(utmp.inField && utmp.ControllableByPlayer()) {
								m_tappedUnit = utmp;
								m_tapType = TapType.UnitTap;
							}
						} else {
							m_tappedUnit = null;
							m_tapType = TapType.Field;
						}
					}
				}
				break;
			}
			longTap.m_startMousePosition = m_beforeMousePosition = m_startMousePosition = Input.mousePosition;
			longTap.timer = 0.4f;
			longTap.m_type = m_tapType;
			longTap.isAble = true;
		}
		//左クリックを押している間処理
		if(Input.GetMouseButton(0))
		{
			float scale = BattleCameraMain.moveRate/2f * Mathf.Tan(m_cameraMain.fieldOfView*Mathf.PI/180f);
			var scaleVector = scale * new Vector3(1f, 1f/Mathf.Sin(m_cameraMain.transform.eulerAngles.x*Mathf.PI/180f), 1f);

			//左クリック中の判定処理
			switch(m_tapType) {
			case TapType.UnitTap:
			case TapType.Symbol:
				longTap.CountDown(Input.mousePosition);
				if(longTap.isSuccess) {
					m_tapType = TapType.FieldLongTap;
				} else {
					if(!Unit.currentFollowUnits.Contains(m_tappedUnit)) {
						Unit.currentFollowUnits = new List<Unit>{m_tappedUnit};
					}
					if( (m_startMousePosition - Input.mousePosition).sqrMagnitude > m_cameraMain.pixelWidth*m_cameraMain.pixelWidth/800f ) {
						m_tapType = TapType.UnitSwipe;
					}
				}
				break;
			case TapType.CombinePopup:
				// HP表示
				if(m_tappedUnit != null) {
					if( (m_startMousePosition - Input.mousePosition).sqrMagnitude > m_cameraMain.pixelWidth*m_cameraMain.pixelWidth/800f ) {
						m_tapType = TapType.UnitTap;
					}
				}
				break;
			case TapType.MiniMap:
				Vector3 pos = uiMain.MiniMap.ScreenPoint2WorldPos( Input.mousePosition );
				m_cameraMain.FocusByMiniMap(pos);
				break;
			case BattleController.TapType.EnemyTap:
				if (IsMoveMouse(m_startMousePosition, Input.mousePosition)) {
					if ((ignoreAction & IgnoreAction.MoveCamera) != IgnoreAction.MoveCamera) {
						var diff = Input.mousePosition - m_beforeMousePosition;
						diff = Vector3.Scale(scaleVector, diff);
						m_cameraMain.MovePosition(diff.x, diff.y);
					}
				}
				break;
			case TapType.UnitSwipe:
				if (Unit.currentFollowUnits.Count > 0 && !Unit.currentFollowUnits[0].ControllableByPlayer()) {
					break;
				}
				if ((ignoreAction & IgnoreAction.MoveCamera) != IgnoreAction.MoveCamera) {
					for(int n = 0; n < Unit.currentFollowUnits.Count; n++)
					{
						Unit.currentFollowUnits[n].OnTipCollider(false);
					}
					UpdateUnitTarget(Unit.currentFollowUnits, Input.mousePosition);
					if (Unit.currentFollowUnits.Count == 1) {
						Unit.currentFollowUnits[0].DispAttackRange();
					}
					Ray swipeRay = m_cameraMain.ScreenPointToRay(Input.mousePosition);
					RaycastHit swipeHit;
					if( Physics.Raycast(swipeRay.origin, swipeRay.direction, out swipeHit, Mathf.Infinity, 1 << 17) || m_isUnitSwipInField ) {
						Singleton<BattleCameraMain>.I.MoveByUnitSwipe(Input.mousePosition, true);
						m_isUnitSwipInField = true;
					}
				}
				break;
			case TapType.Field:
				if ((ignoreAction & IgnoreAction.MoveCamera) != IgnoreAction.MoveCamera) {
					longTap.CountDown(Input.mousePosition);
					if(longTap.isSuccess) {
						m_tapType = TapType.FieldLongTap;
					} else {
						var diff = Input.mousePosition - m_beforeMousePosition;
						diff = Vector3.Scale(scaleVector, diff);
						m_cameraMain.MovePosition(diff.x, diff.y);
					}
				}
				break;
			case TapType.FieldLongTap:
				longTap.CountDown(Input.mousePosition);
				float baseScale = 20f;
				//レイ
				var rayHit = tapStartRay;
				//地平線との交点
				var rate = -rayHit.origin.y/rayHit.direction.y;
				//追従の輪
				var multiSelect = m_multiSelect.longTapCircle;
				multiSelect.gameObject.SetActive(true);
				multiSelect.position = rayHit.origin + rate * rayHit.direction + new Vector3(0f, 0.01f, 0f);
				float timer = Mathf.Min(FloatWrapper.Abs(longTap.timer), 0.5f);
				multiSelect.localScale = baseScale * Vector3.Scale(new Vector3(2f,1f,2f), new Vector3(timer, 0.01f, timer));
				if(timer == 0.5f) {
					m_multiSelect.anim.SetTrigger("Run");
				}

				List<Unit> tmpUnits = new List<Unit>();
				//タップの状態がスワイプになったら、サークル非表示;
				var distance = Input.mousePosition - m_beforeMousePosition;
				if(Mathf.Abs(distance.y) >= 10 || Mathf.Abs(distance.x) >= 10) {
					m_tapType = BattleController.TapType.UnitSwipe;
					multiSelect.gameObject.SetActive(false);
				}
				//サークルの範囲にいるユニットを関節的に追加;
				for(int i=0; i < m_units.Count; i++) {
					Unit unit = m_units[i];
					if (unit.ControllableByPlayer() == false) {
						continue;
					}
					if (unit.inField == false) {
						continue;
					}
					float dis = (unit.transform.position - multiSelect.position).sqrMagnitude;
					if(dis < Mathf.Pow(multiSelect.localScale.x/4 + 0.5f, 2)) {
						tmpUnits.Add(unit);
					}
				}
				if(tmpUnits.Count > 0) {
					Unit.currentFollowUnits = tmpUnits;
					m_multiSelect.selectSuccess = true;
					if(m_tappedUnit == null) {
						m_tappedUnit = Unit.currentFollowUnits[0];
					}
				}
				break;
			case BattleController.TapType.Thumb:
				var buttonType = BattleUIButton.Raycast(Input.mousePosition);
				if( m_tappedUnit == null ) {
					// 何もタップしてなかったら何もしない
				} else if( buttonType == BattleUIButton.Type.UICharaThumb || buttonType == BattleUIButton.Type.MenuArea ) {
					// 宛先指定中にThumbエリアに帰ってきた
					// 何もしなくていい
				} else if( m_tappedUnit.inField ) {
					// 出撃中キャラの移動に変化させる
					Unit.currentFollowUnits = new List<Unit>{m_tappedUnit};
					m_tapType = TapType.UnitSwipe;
					App.PlaySound("BATTLE_TARGET_LOCATION");
					m_isUnitSwipInField = false;
				}
				break;
			case BattleController.TapType.UnitThumbBg:
				if( m_selectingThumb != null ) {
					m_selectingThumb.gameObject.SetActive(false);
				}
				break;
			case BattleController.TapType.Fotter:
				break;
			}
			m_beforeMousePosition = Input.mousePosition;
		}
		//左クリックを終了したときの処理
		if(Input.GetMouseButtonUp(0)) {
			//マウスボタンを離したとき、何か起動させるオブジェクトを用意する
			Unit fieldTapUnit = null;
			CharaThumb selectCharaThumb = null;
			//ユニット選択用Thumbのタップ直後だった場合、直下のThumb対象コンポーネントを取得する
			if( m_selectingThumb != null ) {
				selectCharaThumb = m_selectingThumb.transform.parent.GetComponent<CharaThumb>();
			}
			//どのボタン判定だったか
			switch(m_tapType) {
			case TapType.Field:
				//クーックタップした場所が未編成エリア以外だったら追従解除
				if( !IsMoveMouse(m_startMousePosition, Input.mousePosition) ) {
					Unit.currentFollowUnits = new List<Unit>();
				}
				break;
			case TapType.FieldLongTap:
				m_multiSelect.selectSuccess = false;
				break;
			case TapType.Menu:
				if( BattleUIButton.hitButtonType == BattleUIButton.Type.Menu ) {
					if(this.state == State.InBattle) {
						Resources.UnloadUnusedAssets();

						uiMenu.transform.parent = m_UiController.PopupViewTrans;
						uiMenu.transform.localPosition = Vector3.zero;
						uiMenu.Show(m_battleData);
						this.state = State.Menu;
						StopUnitMotion();
					}
				}
				break;
			case TapType.Symbol:
				if (BattleUIButton.hitButton == null) {
					return;
				}

				Symbol symbol = BattleUIButton.hitButton.GetComponent<Symbol>();
				if (m_tappedUnit == symbol.unit) {
					m_cameraMain.Focus( m_tappedUnit.pos );
					//シンボルタップで行動を伴わないときちんと更新しておく;
					Unit.currentFollowUnits = new List<Unit>{m_tappedUnit};
				}
				break;
			case TapType.CombinePopup:
				if( BattleUIButton.hitButtonType == BattleUIButton.Type.CombinePopup ) {
					// ゲージが減り終えてなかったら
					if(uiMain.BattleUICombineGauge.Gauge < uiMain.BattleUICombineGauge.GaugeFinal && uiMain.BattleUICombineGauge.GaugeFinal >= 2f){
						// ゲージを減らし終える
						uiMain.BattleUICombineGauge.SkipAnimation();
						uiMain.ShowCombineButton(true);
					}
					//ここから先ガード
					if(uiMain.BattleUICombineGauge.Gauge < 2f) { break;}

					var TeamNum = units
						.Where( u => (u.battleSide == battleData.ownSide) )
						.Where( u => u.combineUnitNum == 1 ) 
						.Where( u => u.hp > 0 ) 
						.Count()
						;
					if( TeamNum < 2 ) 
					{ 
						break; 
					}

					this.state = State.CombinePopup;

					Resources.UnloadUnusedAssets();
					CancelAttackAll();
					StopUnitMotion();
					//ダイアログ表示;
					uiCombinePopup.Show();
				}
				break;
			case BattleController.TapType.Thumb:
				if( BattleUIButton.hitButtonType == BattleUIButton.Type.UICharaThumb && selectCharaThumb != null && m_tappedUnit == selectCharaThumb.unit ) 
				{
					App.PlaySound("BATTLE_TARGET_LOCATION");
					m_cameraMain.Focus( m_tappedUnit.pos );
					Unit.currentFollowUnits = new List<Unit>{m_tappedUnit};
				}
				break;
			case BattleController.TapType.UnitThumb:
				m_targetUnitThumb.Scaling();
				m_targetUnitThumb = null;
				break;
			case BattleController.TapType.UnitTap:
				if( m_tappedUnit.ControllableByPlayer() ) {
					App.PlaySound("BATTLE_TARGET_LOCATION");
					Unit.currentFollowUnits = new List<Unit>{m_tappedUnit};
				}
				break;
			case TapType.UnitSwipe:
				if (m_tappedUnit == null || !m_tappedUnit.ControllableByPlayer()) {
					break;
				}
				m_tappedUnit.HideAttackRange();

				m_tappedUnit.OnTipCollider(true);
				foreach(Unit u in Unit.currentFollowUnits)
				{
					u.OnTipCollider(true);
				}

				var playType = BattleTargetPoint.Move;
				//攻撃対称に攻撃のターゲットが未設定なら、移動のボイスを再生
				if( m_tappedUnit.targetObject == null ) {
					playType = BattleTargetPoint.Move;
					App.PlaySound("BATTLE_TARGET_LOCATION");
				} else {
					playType = BattleTargetPoint.Battle;
					App.PlaySound("BATTLE_TARGET_ENEMY");
				}
				m_tappedUnit.PlayVoiceByTargeting(playType);
				break;
			case TapType.Skill:
				// レイを飛ばして対象を判定する
				var skillType = BattleUIButton.Raycast(Input.mousePosition);
				// メダルに当たってなければ終了
				if(skillType != BattleUIButton.Type.SkillSelected ) { return; }
				// 戦闘中ではなかったら終了
				if(state != State.InBattle) { return; }
				//選択が１体のときのみEXスキル発動;
				if(Unit.currentFollowUnits.Count() == 1)
				{
					Resources.UnloadUnusedAssets();
					if( Unit.currentFollowUnits[0].inField
						&& Unit.currentFollowUnits[0].CanSkillMoreThanOne()
						&& !uiConfirmSkill.IsActive()
						&& !m_isBattleEnd
					)
					{
						uiConfirmSkill.Activate(Unit.currentFollowUnits[0]);
					}
				}
				break;
			case BattleController.TapType.Fotter:
				// インスペクトに当たってなければ終了
				if(BattleUIButton.hitButtonType != BattleUIButton.Type.MenuPopUp ) { return; }
				//Unitのインスペクトエリアに触れたら小さくする
				m_UIMain.CharaThumbList.PopSlideWaku(false);
				break;
			default:break;
			}
			if( fieldTapUnit != null ) {
				//タップした場所にカメラを持っていく;
				m_cameraMain.Focus(fieldTapUnit.pos);
			}
			if(m_tappedUnit != null) {
				m_tappedUnit.HideAttackRange();
			}
			m_tapType = TapType.None;
			if(m_multiSelect != null) {
				m_multiSelect.longTapCircle.gameObject.SetActive(false);
				m_multiSelect.anim.SetTrigger("Idle");
			}
			if( selectCharaThumb != null ) selectCharaThumb.unitCopyImage.SetActive(false);
			Singleton<BattleCameraMain>.I.subCamera.EnableCamera(false);
			Singleton<BattleCameraMain>.I.FadeOut( 0.5f, 0f, null );
		}
	}

	public void UpdateCharaThumbAppearState()
	{ 
	}

	/** 戦況確認 */
	public JudgeResult JudgeSweep()
	{
		foreach( BattleSide savedSide in m_CurrentBattleSide )
		{
			BattleSide tmp = savedSide;
			BattleSideStats stats = battleStats.GetBattleSideStats( tmp );
			stats.crystalNum = (XorInt)m_crystals.Where( c => c.battleSide == tmp ).Count();
		}

		JudgeResult result;
		if(IsDominationBattle()) {
			result = judgeManager.Execute(JudgeAction.Domination);
		} else if (IsEventBattle()) {
			result = judgeManager.Execute(JudgeAction.Wave);
		} else {
			result = judgeManager.Execute(JudgeAction.Sweep);
		}
		switch(result)
		{
		case JudgeResult.Win:
			WinBattle();
			break;
		case JudgeResult.Lose:
			if( IsEventBattle() ) {
				EndEventBattle();
			} else {
				StartCoroutine(LoseBattle());
			}
			break;
		//ボスが残っているなら強制出撃;
		case JudgeResult.BossRemain:
			var normalEnemyNum = battleStats.ForceEnemyAppearance();
			if(normalEnemyNum == 0 && battleStats.readyBossCount == 0) {
				WinBattle();
			}
			break;
		}
		return result;
	}

	private void EndEventBattle()
	{
		var winParameter = new WholeEffectManager.Parameter() {
			type = WholeEffectManager.Type.Finish,
			oncomplete = ()=>{EventResult(false);},
		};
		this.wholeEffectManager.PlayQueue(winParameter);

		//すべて停止させる
		state = State.Pause;
		m_units.Where(u=>u.battleSide.Contains(BattleSide.Enemy_And_Opponent)).Where(u=>u.inField).ToList().ForEach(u => u.StopMotion());
		m_units.Where(u=>u.battleSide.Contains(BattleSide.Own_And_Partner)).Where(u=>u.inField).ToList().ForEach(u => u.StopMotion());
		Singleton<BattleCameraMain>.I.SaveCameraData();
	}

	/** 左クリックの各種初期化 */
	void InitMouseButton()
	{
		m_isMoveCamera = false;
		m_lockingUnits.Clear();
		m_tapType = TapType.None;
	}

	/** スクリーン座標からRayCastし、命中したUnitを返す */
	public Unit RaycastUnitTip(Vector3 screenPoint)
	{
		//ベースのレイを取得;
		Ray ray = m_cameraMain.ScreenPointToRay(screenPoint);
		//可能ならベースのレイが当たったオブジェクトを返す;
		RaycastHit[] hits = Physics.RaycastAll(ray);
		if(hits == null) {
			return null;
		}
		foreach( RaycastHit hit in hits )
		{
			if(hit.collider.gameObject.name == "Tip") {
				var unit = hit.collider.transform.parent.parent.GetComponent<Unit>();
				if( unit != null ) {
					var newUnit = unit.transform.GetComponent<Unit>();
					unit = newUnit;
				}
				return unit;
			}
		}
		return null;
	}
	/** スクリーン座標からRayCastし、命中したUnitを返す */
	public Unit RaycastUnit(Vector3 screenPoint, BattleSide side=BattleSide.Own)
	{
		//判定を飛ばす
		Ray ray = m_cameraMain.ScreenPointToRay(screenPoint);
		//判定オブジェクトが取れなかったら戻す;
		RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity);

		if(hits.Length == 0)
		{
			return null;
		}

		//マウス位置と当たり判定オブジェクトとの位置でソート取る
		Unit unit = null;
		float dis = Mathf.Infinity;
		Vector3 mousePos = Singleton<BattleCameraUI>.I.camera.ScreenToWorldPoint(screenPoint);
		foreach(RaycastHit hit in hits)
		{
			//地面オブジェクトと判定を取っても意味が薄いので除外
			if(hit.point.y < 0){
				continue;
			}
			Unit n = hit.collider.GetComponent<Unit>();
			if(n == null){
				continue;
			}
			//頭上のタップを拾ってしまう;
			if( !side.Contains(n.battleSide) ) {
				continue;
			}
			//キャラクター座標;
			Vector3 charPos = Singleton<BattleCameraUI>.I.GetPositionFrom3DPos( n.unitModel.GetRootPos() );
			//キャラクターのクリックエリアとマウスポインタの距離を取る;
			var tmpDis = (mousePos - charPos).sqrMagnitude;
			if(dis > tmpDis)
			{
				unit = n;
				dis = tmpDis;
			}
		}
		return unit;
	}
	/** スクリーン座標からRayCastし、命中したBattleObjectを返す */
	public BattleObject RaycastBattleObject(Vector3 screenPoint, BattleSide side=BattleSide.Own)
	{
		//判定を飛ばす
		Ray ray = m_cameraMain.ScreenPointToRay(screenPoint);
		RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity);
		
		if(hits.Length == 0)
		{
			return null;
		}
		
		//マウス位置と当たり判定オブジェクトとの位置でソート取る
		BattleObject battleObject = null;
		float dis = Mathf.Infinity;
		Vector3 mousePos = Singleton<BattleCameraUI>.I.camera.ScreenToWorldPoint(screenPoint);
		foreach(RaycastHit hit in hits)
		{
			//地面オブジェクトと判定を取っても意味が薄いので除外
			if(hit.point.y < 0){
				continue;
			}
			BattleObject n = hit.collider.GetComponent<BattleObject>();
			if(n == null){
				continue;
			}
			//頭上のタップを拾ってしまう;
			if(!side.Contains(n.battleSide) && n.battleSide != BattleSide.Others) {
				continue;
			}
			Vector3 charPos = Vector3.zero;
			if(n is Unit) {
				//キャラクター座標;
				Vector3 pos = ((Unit)n).unitModel.GetRootPos();
				charPos = Singleton<BattleCameraUI>.I.GetPositionFrom3DPos( pos );
			} else {
				//キャラクター座標;
				Vector3 pos = new Vector3(n.pos.x,0.5f,n.pos.y);
				charPos = Singleton<BattleCameraUI>.I.GetPositionFrom3DPos( pos );
			}
			//キャラクターのクリックエリアとマウスポインタの距離を取る;
			var tmpDis = (mousePos - charPos).sqrMagnitude;
			if(dis > tmpDis)
			{
				battleObject = n;
				dis = tmpDis;
			}
		}
		return battleObject;
	}

	/** クリックしたスクリーン座標から向きを取ってユニットの向きを変える */
	public void UpdateUnitTarget(List<Unit> followUnits, Vector3 screenPoint, bool relay = true)
	{
		//判定を飛ばす
		Ray ray = m_cameraMain.ScreenPointToRay(screenPoint);
		//判定オブジェクトが取れなかったら戻す
		RaycastHit hit;
		if( !Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity , 1 << 17) )
		{
			return;
		}

		var mousePos = new Vector2(hit.point.x, hit.point.z);
		UpdateUnitTarget(followUnits, mousePos, relay);
	}

}
