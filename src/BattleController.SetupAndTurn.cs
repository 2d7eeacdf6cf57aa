/*
 * Sets up, runs and ends one battle. Start takes one of two paths. Multiplayer initialises through
 * InitPvp and sums each side's power. Solo calls InitBattle, which clears old objects, parses the
 * battle JSON into crystals and units, places them, copies enemy appearance data into the stats
 * and builds the AIs. StartBattle or StartCoop then plays the opening effects, and only when these
 * finish does the turn clock start. ExecuteTurn runs over the shared unit, crystal and effect
 * lists each TURN_INTERVAL. WinBattle, SendData and Close report the result and leave.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Battle;
using Tallafen.Common;
using Tallafen.Coop;

/**
 * Battle Controller
 *
 * 起動 (userBattleCurrent の読み込み, 駒の生成), ターンの進行, 終了 (結果の送信).
 */
public partial class BattleController : Singleton<BattleController>, ISceneEventReceiver
{
	/// <summary>1ターンの長さ (秒).</summary>
	public const float TURN_INTERVAL = 0.2f;

	/// <summary>同じ2体の衝突処理を続けて行わないターン数.</summary>
	private const int COLLISION_INTERVAL = 1;

	/// <summary>同時に場に出る駒の数.</summary>
	private const int REGULAR_COUNT = 5;

	#region モード

	public bool IsPvp { get { return m_IsPvp; } }
	public bool IsCoop { get { return m_IsCoop; } }
	public bool IsMulti { get { return IsPvp || IsCoop; } }
	/// <summary>
	/// True only in PvP with a CoopManager that reports IsPvpFree; the manager's flag alone is
	/// ignored in coop or solo.
	/// </summary>
	public bool IsPvpFree { get { return IsPvp && CoopManager.I != null && CoopManager.I.IsPvpFree; } }

	/// <summary>
	/// 敵を動かし勝敗を決める側か. ソロは常に, マルチは部屋主 (部屋主が抜けて引き継いだ時も).
	/// </summary>
	public bool IsOwner
	{
		// Solo is always the owner. In multiplayer, m_IsForceOwner or the manager's room-owner
		// flag decides, and with no CoopManager only the forced flag can make it true.
		get { return !IsMulti || m_IsForceOwner || (CoopManager.I != null && CoopManager.I.IsRoomOwner()); }
	}

	public bool IsDisConnect
	{
		get { return m_IsDisConnect; }
		set { m_IsDisConnect = value; }
	}

	/// <summary>同時に場に出る駒の数. startNum がこれ以下の駒が最初から出る.</summary>
	public int RegularCount
	{
		get { return REGULAR_COUNT; }
	}

	/// <summary>対戦の自分側の戦力 (HP と攻撃力の和). 準備画面が決める.</summary>
	public int MySumPower { get { return m_mySumPower; } set { m_mySumPower = value; } }
	public int EnemySumPower { get { return m_enemySumPower; } set { m_enemySumPower = value; } }

	public bool IsEventBattle()
	{
		// Compares the raw winType integer from the battle JSON with the enum value, so it means
		// something only after InitJson has filled battleData.
		return battleData.winType == (int)WinType.Wave;
	}

	public bool IsDominationBattle()
	{
		return battleData.winType == (int)WinType.Domination;
	}

	/// <summary>
	/// 協力プレイで2人目の味方 (userId が部屋の2番目の参加者) か.
	/// </summary>
	public bool IsSecondPartner(int userId)
	{
		// IndexOf gives -1 for an absent user, so only the user at list position 1 counts. Start
		// fills the list only in coop.
		return m_PartnerList.IndexOf(userId) == 1;
	}

	/// <summary>
	/// 敵の登場演出を飛ばすか. マルチは止められないので飛ばす.
	/// </summary>
	public bool IsSkipEnemyEvent()
	{
		return m_skipEnemyEvent || IsMulti;
	}

	#endregion

	#region アクセサ

	public UiController UiController
	{
		get { return m_UiController; }
	}

	public TutorialController tutorialController
	{
		get { return m_TutorialController; }
	}

	public List<Unit> statusEffectAddUnits
	{
		get { return m_statusEffectAddUnits; }
	}

	#endregion

	#region 起動

	protected override void Awake()
	{
		// The mode flags are copied from CoopManager once, at wake time; a later change in the
		// manager is not seen by IsPvp or IsCoop.
		base.Awake();
		if (CoopManager.I != null)
		{
			m_IsPvp = CoopManager.I.IsPvp;
			m_IsCoop = CoopManager.I.IsCoop;
		}
		fieldManager = GetComponentInChildren<FieldManager>();
		// When no FieldManager exists among the children, one is created as a child here, so
		// InitBattle's fieldManager.Create always has one to call.
		if (fieldManager == null)
		{
			fieldManager = new GameObject("FieldManager").AddComponent<FieldManager>();
			fieldManager.transform.parent = transform;
		}
		cutInManager = GetComponentInChildren<CutInManager>();
		// Links the stats back to this controller in Awake, before Start reaches InitBattle and
		// m_battleStats.Init.
		m_battleStats.battleController = this;
	}

	private void Start()
	{
		// The UiController may be absent; every use of m_UiController below, and in InitJson,
		// WinBattle and Close, checks it for null first.
		m_UiController = UiController.GetInstanceIfPossible();
		m_TutorialController = FindObjectOfType<TutorialController>();
		m_cameraMain = Singleton<BattleCameraMain>.I;
		if (Singleton<BattleCameraUI>.I != null)
		{
			m_cameraUI = Singleton<BattleCameraUI>.I.camera;
		}
		if (m_UiController != null)
		{
			m_UiController.NativeSceneManager.SetEventReceiver(this);
			m_UiController.SetHeaderVisible(false);
			m_UiController.SetFooterVisible(false);
		}

		// Multiplayer returns early. Its units come from InitPvp, and the tutorial and ready
		// screen are skipped.
		if (IsPvp || IsCoop)
		{
			InitPvp(m_param);
			uiMain.Init();
			if (IsCoop)
			{
				m_PartnerList = CoopManager.I.SlotInfos.Where(s => s.userInfo != null).Select(s => s.userInfo.id).ToList();
			}
			m_mySumPower = GetSumPower(UserId());
			// Each enemy's hp and attack are cast to int and added. Two enemies with hp 100 and
			// attack 20, and hp 80 and attack 15, give 215.
			m_enemySumPower = m_units.Where(u => u.battleSide == BattleSide.Enemy).Sum(u => (int)u.hp + (int)u.attack);
			return;
		}

		// Solo with an empty m_param falls back to s_debugParam; InitJson reads game data only if
		// that is empty too.
		InitBattle(string.IsNullOrEmpty(m_param) ? s_debugParam : m_param);

		// With a TutorialController in the scene the tutorial starts the battle; otherwise the
		// ready screen does.
		if (m_TutorialController != null)
		{
			state = State.TutorialReady;
			m_TutorialController.StartTutorialBattle();
		}
		else
		{
			uiReady.Init();
		}
	}

	/// <summary>
	/// ソロの戦闘を用意する. 駒を作って配置し, 準備画面で待つ.
	/// </summary>
	private void InitBattle(string param)
	{
		// The clock and counters are zeroed, then ClearBattleObjects runs before InitJson, which
		// appends to m_units and m_crystals and takes unit ids from a counter reset to 0.
		m_executedTurnTime = 0f;
		m_nextTurnTime = 0f;
		m_turn = 0;
		state = State.Ready;
		m_battleStats.state = BattleStats.State.Ready;
		ClearBattleObjects();
		InitJson(param);
		// The field is built from the parsed field data, so this must follow InitJson.
		fieldManager.Create(m_battleData.fieldData);
		App.PlayBgm(battleData.bgmId);
		m_battleStats.Init();
		// After m_battleStats.Init, each crystal's stats entry takes that crystal's side and hp
		// from the JSON.
		foreach (var crystal in m_crystals)
		{
			var stats = m_battleStats.GetCrystalStats(crystal.id);
			stats.battleSide = crystal.battleSide;
			stats.hp = crystal.hp;
		}
		// Each side present among the units is recorded once; Contains keeps duplicates out.
		foreach (var side in m_units.Select(u => u.battleSide).Distinct())
		{
			if (!m_CurrentBattleSide.Contains(side))
			{
				m_CurrentBattleSide.Add(side);
			}
		}
		// The own crystal is the first crystal data whose side equals ownSide. With none, id 0 is
		// passed, and InitUnitPos then falls back to any crystal on the Own side.
		var ownCrystal = m_battleData.crystalDatas.FirstOrDefault(c => c.side == (int)m_battleData.ownSide);
		InitUnitPos(ownCrystal != null ? ownCrystal.id : 0, false);
		SetEnemyAppearanceDatas();
		// IsOwner is always true in solo, so the enemy AI runs automatically here.
		CreateBattleAIs(IsOwner);
		uiMain.Init();
		if (m_UiController != null)
		{
			m_UiController.NativeSceneManager.HideLoadingScreen(null);
		}
	}

	/// <summary>
	/// バトルの JSON ({"userBattleCurrent": {...}}) を battleData に読み, 水晶と駒を作る.
	/// param が空ならゲームデータの BattleData "UserBattleCurrent" を読む.
	/// </summary>
	public void InitJson(string param)
	{
		string json = param;
		// Game data is consulted only when param is empty and a UiController exists. A string
		// field is used as its raw text, and any other JSON value is re-serialised with ToString.
		if (string.IsNullOrEmpty(json) && m_UiController != null)
		{
			var current = m_UiController.NativeSceneManager.GameData.BattleData.GetField("UserBattleCurrent");
			json = current == null ? null : (current.type == JSONObject.Type.STRING ? current.str : current.ToString());
		}
		if (string.IsNullOrEmpty(json))
		{
			// Throws when neither source gave JSON, so no battle is built from nothing.
			throw new InvalidOperationException("no userBattleCurrent");
		}
		var inStream = new JSONInStream(json);
		m_battleData = new BattleData();
		// Both a wrapped {"userBattleCurrent": {...}} and the bare inner object are accepted;
		// Start steps into the wrapper only when it is present.
		if (inStream.Has("userBattleCurrent"))
		{
			inStream.Start("userBattleCurrent");
		}
		m_battleData.SetJsonData(inStream);
		m_resultType = (ResultType)m_battleData.resultType;
		// Continuing is never allowed in multiplayer, whatever canContinue says. IsMulti reads the
		// flags already set in Awake.
		m_canContinue = m_battleData.canContinue != 0 && !IsMulti;

		// 水晶. 位置はフィールドの crystals の同じ id の点.
		foreach (var data in m_battleData.crystalDatas)
		{
			var point = m_battleData.fieldData.crystals.FirstOrDefault(c => c.id == data.id);
			// Without a crystal prefab, a bare object carries the component.
			var crystal = m_prefabCrystal != null
				? (BattleCrystal)Instantiate(m_prefabCrystal)
				: new GameObject("Crystal").AddComponent<BattleCrystal>();
			crystal.name = "Crystal" + data.id;
			crystal.transform.parent = m_view3D;
			var baseData = m_battleData.crystalBaseDatas.FirstOrDefault(b => b.side == data.side);
			// A crystal without a point of the same id in fieldData sits at the origin. The field
			// point's 3D x and z become the crystal's 2D x and y.
			var pos = point != null ? new Vector2(point.position.x, point.position.z) : Vector2.zero;
			crystal.Init(data.id, data, baseData, pos);
			// Crystals get CoopObjId 2000 plus their id (id 3 gives 2003), while units get 1 plus
			// theirs.
			crystal.CoopObjId = 2000 + data.id;
			m_crystals.Add(crystal);
		}

		foreach (var folder in m_battleData.unitFolders)
		{
			CreateUnit(folder);
		}
	}

	/// <summary>
	/// 駒を1つ作る. id は作った順の連番.
	/// </summary>
	public Unit CreateUnit(UnitFolder unitFolder)
	{
		// A prefab unit is placed at the folder's 2D position on the ground plane, as (x, 0, y).
		// The fallback object is created at the origin.
		Unit unit = m_prefabUnit != null
			? (Unit)Instantiate(m_prefabUnit, new Vector3(unitFolder.pos.x, 0f, unitFolder.pos.y), Quaternion.identity)
			: new GameObject("Unit").AddComponent<Unit>();
		// Ids count up from 0 after the last ClearBattleObjects, and they key the stats table. The
		// unit with id 4 is named Unit4 and has CoopObjId 5.
		int id = m_nextObjectId++;
		unit.name = "Unit" + id;
		unit.transform.parent = m_view3D;
		unit.Init(id, unitFolder);
		unit.CoopObjId = 1 + id;
		m_unitFolders.Add(unitFolder);
		m_units.Add(unit);
		// 陣営, 種類, 骨格と HP, 攻撃力は作った時に渡す (UnitStats).
		var stats = m_battleStats.GetUnitStats(id);
		stats.battleSide = unit.battleSide;
		stats.unitType = unit.type;
		stats.boneType = unit.boneType;
		stats.hp = unit.hp;
		stats.maxHp = stats.baseMaxHp = unit.maxHp;
		stats.atk = stats.baseAtk = unit.baseAttack;
		return unit;
	}

	/// <summary>
	/// 控えの敵から, 出ていない生きた敵を type で num 体選ぶ. 足りなければ同じ種類の敵を複製して作る.
	/// </summary>
	public List<Unit> CreateExtraEnemyUnit(int num, AppearType type)
	{
		var result = new List<Unit>();
		// The reserve is enemies that are alive, off the field and not bosses, of the asked type
		// (Zako accepts any), lowest startNum first. For num 3 with two in reserve, both are used
		// and one more is cloned.
		var reserve = m_units
			.Where(u => u.battleSide == BattleSide.Enemy && !u.inField && !u.boss && u.hp > 0)
			.Where(u => type == AppearType.Zako || (int)u.type == (int)type)
			.OrderBy(u => u.startNum)
			.ToList();
		for (int i = 0; i < num; i++)
		{
			if (i < reserve.Count)
			{
				result.Add(reserve[i]);
				continue;
			}
			// A clone copies the unitFolder of the first non-boss enemy of the type, dead or
			// alive. With none, the loop stops and fewer than num units are returned.
			var template = m_units.FirstOrDefault(u => u.battleSide == BattleSide.Enemy && !u.boss && (type == AppearType.Zako || (int)u.type == (int)type));
			if (template == null)
			{
				break;
			}
			var unit = CreateUnit(template.unitFolder);
			// A clone starts off the field and hidden, like the reserve units it stands beside.
			unit.inField = false;
			unit.gameObject.SetActive(false);
			result.Add(unit);
		}
		foreach (var u in result)
		{
			// Every returned unit is healed to full and queued, so the next ExecuteTurn applies
			// the running combine and item effects to it.
			u.hp = u.maxHp;
			m_statusEffectAddUnits.Add(u);
		}
		return result;
	}

	/// <summary>
	/// 部屋主から届いた敵の出現. 同じ id の駒があればそれを, 無ければ種類の同じ敵を複製して使う.
	/// </summary>
	public List<Unit> CreateExtraEnemyUnitForCoop(int[] ids, int[] types)
	{
		var result = new List<Unit>();
		for (int i = 0; i < ids.Length; i++)
		{
			// Ids from the owner are looked up as local unit ids. A missing id gets a clone with a
			// new local id, and a missing type defaults to Fencer. A type with no enemy template
			// is skipped, which shortens the result.
			var unit = m_units.FirstOrDefault(u => u.id == ids[i]);
			if (unit == null)
			{
				var type = i < types.Length ? (Unit.Type)types[i] : Unit.Type.Fencer;
				var template = m_units.FirstOrDefault(u => u.battleSide == BattleSide.Enemy && u.type == type);
				if (template == null)
				{
					continue;
				}
				unit = CreateUnit(template.unitFolder);
			}
			unit.hp = unit.maxHp;
			m_statusEffectAddUnits.Add(unit);
			result.Add(unit);
		}
		return result;
	}

	/// <summary>
	/// 味方を自陣の水晶 (crystalId) の前に, 敵を敵の水晶の前に並べ, 最初から出る駒を場に出す.
	/// </summary>
	public void InitUnitPos(int crystalId, bool isContinue)
	{
		// Falls back to the first Own crystal when no crystal has crystalId. With no crystal at
		// all, allies keep their positions but still face up.
		var own = m_crystals.FirstOrDefault(c => c.id == crystalId) ?? m_crystals.FirstOrDefault(c => c.battleSide == BattleSide.Own);
		// Only allies and partners with startNum 1 to RegularCount (5) are placed, each in the
		// slot numbered by its startNum.
		foreach (var u in m_units.Where(u => BattleSide.Own_And_Partner.Contains(u.battleSide) && u.startNum > 0 && u.startNum <= RegularCount))
		{
			if (own != null)
			{
				u.SetRelativePosition(own.pos, u.startNum, Unit.RelativePositionSide.CenterSide);
			}
			u.direction = u.nextDirection = Vector2.up;
		}
		// A continue repositions allies only; enemies and who is on the field stay as they are.
		if (isContinue)
		{
			return;
		}
		var enemyCrystals = m_crystals.Where(c => c.battleSide == BattleSide.Enemy).OrderBy(c => c.pos.x).ToList();
		var enemies = m_units.Where(u => u.battleSide == BattleSide.Enemy && !u.boss && u.startNum > 0).OrderBy(u => u.startNum).ToList();
		// Enemies go round-robin over the enemy crystals ordered by x, with slots repeating every
		// RegularCount. With two crystals, the seventh enemy (i 6) goes to crystal 0 at slot 2.
		// With no enemy crystal, no enemy moves.
		for (int i = 0; i < enemies.Count && enemyCrystals.Count > 0; i++)
		{
			enemies[i].SetRelativePosition(enemyCrystals[i % enemyCrystals.Count].pos, i % RegularCount + 1, Unit.RelativePositionSide.CenterSide);
			enemies[i].direction = enemies[i].nextDirection = -Vector2.up;
		}
		foreach (var u in m_units)
		{
			// Units of any side with startNum 1 to 5 that are not bosses start on the field and
			// visible. The rest, bosses included, are hidden and off the field, and only units on
			// the field get an appearance counted.
			bool appear = u.startNum > 0 && u.startNum <= RegularCount && !u.boss;
			u.inField = appear;
			u.gameObject.SetActive(appear);
			if (appear)
			{
				var s = m_battleStats.GetUnitStats(u.id);
				s.appearCount++;
				s.state = UnitStats.State.In;
			}
		}
	}

	/// <summary>
	/// battleData の敵の出現データを battleStats に渡す.
	/// </summary>
	public void SetEnemyAppearanceDatas()
	{
		m_battleStats.enemyAppearances = m_battleData.enemyAppearances;
		m_battleStats.waveEnemyAppearances = m_battleData.waveEnemyAppearances;
		m_battleStats.enemySetDatas = m_battleData.enemySetDatas;
		m_battleStats.enemyDatas = m_battleData.enemyDatas;
		m_battleStats.enemyBaseParamRatioDatas = m_battleData.enemyBaseParamRatioDatas;
		m_battleStats.skillDatas = m_battleData.skillDatas;
		// Counts boss enemies whether alive or not at the time of the call.
		m_battleStats.remainBossCount = m_units.Count(u => u.battleSide == BattleSide.Enemy && u.boss);
	}

	/// <summary>
	/// 陣営ごとの AI を作る. 敵の AI は敵を動かす側 (isOwner) だけが動かす.
	/// </summary>
	public void CreateBattleAIs(bool isOwner)
	{
		// Clearing first means a repeated call replaces the two AIs instead of adding more. The
		// own AI follows battleData.ownSide, and the enemy AI runs automatically only for the
		// owner.
		m_battleAIs.Clear();
		m_battleAIs.Add(new BattleAI(m_battleData.ownSide));
		var enemy = new BattleAI_Enemy(BattleSide.Enemy);
		enemy.SetAuto(isOwner);
		m_battleAIs.Add(enemy);
	}

	/// <summary>
	/// 前の戦闘の駒と水晶を捨てる.
	/// </summary>
	public void ClearBattleObjects()
	{
		// Entries that are already null are skipped. Unity's Destroy takes effect at the end of
		// the frame, while the lists below empty at once.
		foreach (var u in m_units)
		{
			if (u != null) Destroy(u.gameObject);
		}
		foreach (var c in m_crystals)
		{
			if (c != null) Destroy(c.gameObject);
		}
		m_units.Clear();
		m_crystals.Clear();
		m_unitFolders.Clear();
		m_downUnitids.Clear();
		m_CurrentBattleSide.Clear();
		m_statusEffectAddUnits.Clear();
		m_unitCollisionTable.Clear();
		m_CombineSkillFactory.Clear();
		m_ItemEffectFactory.Clear();
		// Resetting the counter makes the next CreateUnit start again at id 0.
		m_nextObjectId = 0;
		Unit.currentFollowUnits = new List<Unit>();
	}

	/// <summary>
	/// 戦闘で作ったものを全て捨てる (シーンを離れる前).
	/// </summary>
	public void DestroyBattleObjects()
	{
		// ClearBattleObjects runs first; then come the effect circles, the field frame and each
		// battle UI and effect manager.
		ClearBattleObjects();
		foreach (var ef in effectiveCircles)
		{
			if (ef != null) Destroy(ef.gameObject);
		}
		effectiveCircles.Clear();
		if (fieldManager != null)
		{
			fieldManager.DestroyFieldFrame();
		}
		DestroyUIReady();
		DestroyUIMain();
		DestroyUIMenu();
		DestroyUISetting();
		DestroyBattleUICombinePopup();
		DestroyUiResultStory();
		DestroyUiResultEvent();
		DestroyUiContinue();
		DestroyUIConfirmSkill();
		DestroyWholeEffectManager();
		DestroyJudgeManager();
	}

	/// <summary>
	/// 準備画面から出撃. 開始演出の後に戦闘を始める.
	/// </summary>
	public void StartBattle(State startState)
	{
		// Coop goes through StartCoop, which also places units and builds the AIs; solo has
		// already done that in InitBattle.
		if (IsCoop)
		{
			StartCoop(startState);
			return;
		}
		// The ready screen's white-out plane is kept so that RemoveWhiteOut can destroy it later.
		m_WhiteOut = uiReady.WhiteOutPlane;
		foreach (var u in m_units)
		{
			u.SetViewType(Unit.ViewType.Normal);
			u.InitMove();
		}
		foreach (var c in m_crystals)
		{
			c.StartBattle();
		}
		StartEffect(startState);
	}

	/// <summary>
	/// 協力プレイの開始 (全員の準備ができた後).
	/// </summary>
	public void StartCoop(State startState)
	{
		state = State.InWholeEffect;
		InitUnitPosForCoop();
		AppearAllUnitForCoop();
		SetEnemyAppearanceDatas();
		CreateBattleAIs(IsOwner);
		foreach (var u in m_units)
		{
			u.SetViewType(Unit.ViewType.Normal);
			u.InitMove();
		}
		foreach (var c in m_crystals)
		{
			c.gameObject.SetActive(true);
			c.StartBattle();
		}
		// Only the owner starts the turn and battle-info sync; the others receive it.
		if (IsOwner)
		{
			StartTurnSync();
			StartBattleInfoSync();
		}
		StartEffect(startState);
	}

	/// <summary>
	/// 開始演出 (カメラ移動, 開始の文字) を流し, 終わったら startState にする.
	/// </summary>
	public void StartEffect(State startState)
	{
		state = State.InWholeEffect;
		m_battleStats.state = BattleStats.State.In;
		ShowUi();
		// Two effects run one after the other through callbacks. Only when the second ends is the
		// first turn due, one TURN_INTERVAL later.
		wholeEffectManager.PlayQueue(WholeEffectManager.Type.StartCamera, null, () =>
		{
			wholeEffectManager.PlayQueue(WholeEffectManager.Type.Start, null, () =>
			{
				m_completeStartEffect = true;
				m_executedTurnTime = Time.time;
				m_nextTurnTime = Time.time + TURN_INTERVAL;
				// Until this point state is InWholeEffect, in which ExecuteTurn does not run the
				// AIs.
				state = startState;
				// 出撃前に選んだアイテムは戦闘の始まりから効く.
				m_battleData.itemDatas.ForEach(AddItemEffect);
				BattleVoice.I.RandomPlay(BattleVoice.VoiceType.Nina, BattleVoice.ActionType.Start);
			});
		});
	}

	public void BattleStartCameraMove()
	{
		Singleton<BattleCameraMain>.I.BattleStartMove();
	}

	public void BattleStartCameraStop()
	{
		Singleton<BattleCameraMain>.I.BattleStartMoveEnd();
	}

	/// <summary>
	/// 出撃演出の白い幕を消す.
	/// </summary>
	public void RemoveWhiteOut()
	{
		if (m_WhiteOut != null)
		{
			Destroy(m_WhiteOut);
			m_WhiteOut = null;
		}
	}

	/// <summary>
	/// 中断した戦闘を再開したところか (保存した経過から戻した戦闘).
	/// </summary>
	public bool _IsRecoverBattle()
	{
		// True whenever m_recover holds any text.
		return !string.IsNullOrEmpty(m_recover);
	}

	private int UserId()
	{
		// Gives the user id of the first Own unit, or 0 when there is none; Start uses it for the
		// own power sum.
		var own = m_units.FirstOrDefault(u => u.battleSide == BattleSide.Own);
		return own != null ? own.userId : 0;
	}

	#endregion

	#region ターン

	/// <summary>
	/// 0.2 秒ごとに1ターン進める. 止めている間は PauseTurn が時刻を先送りする.
	/// </summary>
	public void ExecuteTurn()
	{
		// The next turn is scheduled from the current time, not from the previous due time, so a
		// late frame delays later turns instead of running several at once. Called at 1.05 s with
		// 1.0 due, the next is due at 1.25 s.
		if (Time.time < m_nextTurnTime)
		{
			return;
		}
		m_executedTurnTime = Time.time;
		m_nextTurnTime = m_executedTurnTime + TURN_INTERVAL;
		m_turn++;

		// The on-field list is taken once. A unit that leaves the field during this turn is
		// skipped by the inField check below, and one that enters waits for the next turn.
		var inField = m_units.Where(u => u.inField).ToList();
		foreach (var u in inField)
		{
			u.CopyNext();
			u.BeforeTurn();
		}
		foreach (var c in m_crystals)
		{
			c.BeforeTurn();
		}

		// The AIs act only in these two battle states, not during effects, menus or skill pauses.
		if (state == State.InBattle || state == State.InBattleWithoutAppear)
		{
			foreach (var ai in m_battleAIs)
			{
				ai.Turn();
			}
		}

		// inAction collects the ids of units that attacked this turn and is passed to each crystal
		// by ref.
		var inAction = new HashSet<int>();
		foreach (var u in inField)
		{
			if (!u.inField)
			{
				continue;
			}
			u.TurnSkillState();
			u.TurnBadStatus();
			MoveUnit(u, inAction);
		}
		foreach (var c in m_crystals)
		{
			c.ExecuteTurn(ref inAction);
		}
		// ToList lets a finished circle be removed during the loop. Each circle acts on every
		// on-field unit before its Turn reports whether it has ended.
		foreach (var ef in effectiveCircles.ToList())
		{
			foreach (var u in m_units.Where(u => u.inField))
			{
				ef.Exert(u);
			}
			if (ef.Turn())
			{
				effectiveCircles.Remove(ef);
				Destroy(ef.gameObject);
			}
		}
		m_CombineSkillFactory.Turn();
		m_ItemEffectFactory.Turn();
		// Queued units get the running combine and item effects after those effects have ticked
		// this turn; then the queue is emptied.
		foreach (var u in m_statusEffectAddUnits)
		{
			m_CombineSkillFactory.Add(u);
			m_ItemEffectFactory.Add(u);
		}
		m_statusEffectAddUnits.Clear();
		uiMain.ExecuteTurn();
		uiMain.ActiveCombineButton();

		m_battleStats.restTurn = m_turn;
		// With timeLimit 180 at turn 26, 26 × 0.2 = 5.2 floors to 5, leaving 175; Max keeps it
		// from going below 0.
		m_battleStats.remainTime = Mathf.Max(0, m_battleData.timeLimit - Mathf.FloorToInt(m_turn * TURN_INTERVAL));
		if (state != State.InBattleWithoutAppear)
		{
			m_battleStats.Turn();
		}
		// UpdateTime is called every turn, since it comes first in the condition. A sweep is
		// judged only in InBattle, before the end, and only by the owner.
		if (UpdateTime() && !m_isBattleEnd && state == State.InBattle && IsOwner)
		{
			JudgeSweep();
		}
	}

	/// <summary>
	/// 1体の1ターン: 攻撃できる相手がいれば攻撃し, いなければ行き先へ speed だけ進む.
	/// </summary>
	private void MoveUnit(Unit u, HashSet<int> inAction)
	{
		// A target that has left the field or died is dropped before anything else is chosen.
		var target = u.targetObject;
		if (target != null && (!target.inField || (target is Unit && ((Unit)target).IsDead())))
		{
			u.ResetTarget();
			target = null;
		}
		// 場に出ていて射程に入った相手がいれば自動で攻撃する.
		if (target == null && u.auto)
		{
			var other = BattleObject.OtherSide(u.battleSide);
			// Auto units pick the nearest attackable enemy on the field. Squared distance orders
			// the same as true distance without a square root.
			target = m_units.Where(o => o.inField && other.Contains(o.battleSide) && u.IsAttackable(o))
				.OrderBy(o => (o.pos - u.pos).sqrMagnitude).FirstOrDefault();
			if (target != null)
			{
				u.SetTargetObjectSimple(target);
			}
		}
		if (target != null && u.IsAttackable(target))
		{
			var d = target.pos - u.pos;
			// A zero vector cannot be normalised, so a unit standing on its target keeps its
			// facing.
			if (d.sqrMagnitude > 0f)
			{
				u.nextDirection = d.normalized;
			}
			// An attacking unit stays in place for the turn.
			u.nextPos = u.pos;
			u.Attack(target);
			inAction.Add(u.id);
			return;
		}
		Vector2 to = target != null ? target.pos : u.targetPos;
		var v = to - u.pos;
		float dist = v.magnitude;
		// Within 0.01 of the goal the unit stops rather than stepping back and forth over it.
		if (dist <= 0.01f)
		{
			u.nextPos = u.pos;
			return;
		}
		var dir = v / dist;
		u.nextDirection = dir;
		// The step is capped at the remaining distance, so it lands on the goal: speed 0.5 with
		// 0.3 left moves 0.3.
		u.nextPos = u.pos + dir * Mathf.Min(u.speed, dist);
	}

	/// <summary>
	/// 場の駒どうしが次の位置で重ならないようにする.
	/// </summary>
	public void UpdateCollisionUnit()
	{
		// Each on-field pair is visited once (j > i), keyed by the ids in list order.
		// m_unitCollisionTable.Use decides, given this turn and COLLISION_INTERVAL, whether the
		// pair is handled now.
		for (var i = 0; i < m_units.Count; i++)
		{
			if (!m_units[i].inField) continue;
			for (var j = i + 1; j < m_units.Count; j++)
			{
				if (!m_units[j].inField) continue;
				var key = m_units[i].id + ":" + m_units[j].id;
				if (!m_unitCollisionTable.Use(key, m_turn, COLLISION_INTERVAL))
				{
					continue;
				}
				// Only the first unit of the pair is steered; the second keeps its next position.
				CalcCollistionWith(m_units[i], m_units[j]);
			}
		}
	}

	/// <summary>
	/// c の次の位置が o と重なるなら, o を避ける向きに c の行き先を曲げる.
	/// </summary>
	public void CalcCollistionWith(Unit c, Unit o)
	{
		// Acts only when the move newly runs into o; units that already overlap at their current
		// positions are left alone.
		if (!o.IsCollision(c.nextPos, c.collisionSize) || o.IsCollision(c.pos, c.collisionSize))
		{
			return;
		}
		var dir = c.nextPos - c.pos;
		if (dir.sqrMagnitude <= 0f)
		{
			return;
		}
		var around = AroundUnit(c, dir.normalized, o, m_units.Where(u => u.inField).ToList());
		// A zero from AroundUnit means no way round, and c stays put. Otherwise it moves in the
		// returned direction by no more than its speed or its planned step.
		c.nextPos = around == Vector2.zero ? c.pos : c.pos + around * Mathf.Min(c.speed, dir.magnitude);
	}

	/// <summary>
	/// side の駒のスキル演出中は戦闘を止めるか. 止めるのはソロだけ.
	/// </summary>
	public bool CheckPauseInSkill(BattleSide side)
	{
		return !IsMulti && side.Contains(m_battleData.ownSide);
	}

	#endregion

	#region 入力

	/// <summary>前のフレームで Fire2 (マウスのピンチ) を押していたか.</summary>
	private bool m_isPinchButton;

	/// <summary>
	/// 2本指の位置と状態. マウスでは Fire2 を押した位置を中心に対称な2点とする.
	/// </summary>
	public TouchPhase GetTouchPositions(out Vector2 p1, out Vector2 p2)
	{
		if (Input.touchCount >= 2)
		{
			var t1 = Input.GetTouch(0);
			var t2 = Input.GetTouch(1);
			p1 = t1.position;
			p2 = t2.position;
			// Phases rank Began, Ended, Moved, Stationary: if either finger began, that wins over
			// the other one ending.
			if (t1.phase == TouchPhase.Began || t2.phase == TouchPhase.Began) return TouchPhase.Began;
			if (t1.phase == TouchPhase.Ended || t2.phase == TouchPhase.Ended) return TouchPhase.Ended;
			if (t1.phase == TouchPhase.Moved || t2.phase == TouchPhase.Moved) return TouchPhase.Moved;
			return TouchPhase.Stationary;
		}
		var center = new Vector2(Screen.width / 2f, Screen.height / 2f);
		var m = (Vector2)Input.mousePosition;
		p1 = m;
		// The second point mirrors the mouse through the screen centre. On 800×600, the mouse at
		// (500,400) gives (300,200).
		p2 = center * 2f - m;
		bool pressed = Input.GetButton("Fire2");
		bool wasPressed = m_isPinchButton;
		// The button state is stored on every call, so a second call in the same frame reports
		// Moved or Stationary instead of Began or Ended.
		m_isPinchButton = pressed;
		if (pressed && !wasPressed) return TouchPhase.Began;
		if (!pressed && wasPressed) return TouchPhase.Ended;
		// Movement is judged against m_beforeMousePosition, which this method only reads.
		return (Vector2)m_beforeMousePosition != m ? TouchPhase.Moved : TouchPhase.Stationary;
	}

	/// <summary>
	/// 押した位置から指が動いたとみなすか (タップしきい値より大きく動いた).
	/// </summary>
	public bool IsMoveMouse(Vector3 start, Vector3 current)
	{
		// Comparing squared distance with tapThreshold puts the threshold in squared units: 100
		// means a move of more than 10 pixels.
		return (start - current).sqrMagnitude > tapThreshold;
	}

	/// <summary>
	/// 選んだ駒の行き先をフィールド上の点 mousePos にする. 相手の駒か水晶があればそれを狙う.
	/// </summary>
	public void UpdateUnitTarget(List<Unit> followUnits, Vector2 mousePos, bool relay)
	{
		if (followUnits == null || followUnits.Count == 0)
		{
			return;
		}
		var side = BattleObject.OtherSide(followUnits[0].battleSide);
		// An enemy unit under the point wins over a crystal. Crystals are checked only when no
		// unit is hit, and only those not on the first unit's side.
		BattleObject target = m_units.Where(u => u.inField && side.Contains(u.battleSide) && u.IsCollision(mousePos)).FirstOrDefault();
		if (target == null)
		{
			target = m_crystals.Where(c => c.inField && c.battleSide != followUnits[0].battleSide && c.IsCollision(mousePos)).FirstOrDefault();
		}
		var ids = new List<int>();
		var targets = new List<Vector2>();
		// Every unit gets the same goal, and targets records mousePos even when an object was hit.
		foreach (var u in followUnits)
		{
			if (target != null)
			{
				u.SetTargetObject(target);
			}
			else
			{
				u.SetTargetPosMulti(mousePos, relay);
			}
			ids.Add(u.id);
			targets.Add(mousePos);
		}
		// Only a relayed move is sent to the other players; relay is also passed to
		// SetTargetPosMulti.
		if (relay)
		{
			SendUnitsMoveToSocket(ids, targets);
		}
	}

	#endregion

	#region 駒

	/// <summary>
	/// 倒れた駒を場から下げる.
	/// </summary>
	public void DownUnit(Unit unit)
	{
		// m_downUnitids makes a second call for the same unit do nothing, so the enemy defeat
		// count rises once per fall.
		if (unit == null || m_downUnitids.Contains(unit.id))
		{
			return;
		}
		m_downUnitids.Add(unit.id);
		unit.Down();
		// Units that targeted the fallen one lose their target at once.
		foreach (var u in m_units.Where(u => u.targetObject == unit))
		{
			u.ResetTarget();
		}
		var stats = m_battleStats.GetBattleSideStats(unit.battleSide);
		if (unit.battleSide == BattleSide.Enemy)
		{
			m_battleStats.defeatCount++;
		}
		UpdateDiedUnitCombineSkill(unit);
		RefreshCombineMembers(unit);
	}

	public void StopUnitMotion()
	{
		m_units.Where(u => u.inField).ToList().ForEach(u => u.StopMotion());
	}

	public void ResumeUnitMotion()
	{
		m_units.Where(u => u.inField).ToList().ForEach(u => u.ResumeMotion());
	}

	public void CancelAttackAll()
	{
		m_units.Where(u => u.inField).ToList().ForEach(u => u.EndAttack());
	}

	/// <summary>
	/// 合体の後, 一時的に変えた駒の状態を元に戻す.
	/// </summary>
	public void BackMotionToChecked()
	{
		m_units.Where(u => u.inField).ToList().ForEach(u => u.BackToCheckedState());
	}

	/// <summary>
	/// コンティニューで駒を出撃前の状態に戻す.
	/// </summary>
	public void ResetUnit(Unit unit)
	{
		// Removing the id lets DownUnit and SummonNextUnit treat the unit as standing again.
		unit.ResetTarget();
		unit.ClearStatus();
		unit.hp = unit.maxHp;
		m_downUnitids.Remove(unit.id);
		var s = m_battleStats.GetUnitStats(unit.id);
		s.state = UnitStats.State.In;
	}

	/// <summary>
	/// pos の近くで, 壁にも他の駒にも重ならない出撃位置. 見つからなければ pos.
	/// </summary>
	public Vector2 FindAppearancePos(Vector2 pos, bool checkUnits = true)
	{
		var field = fieldManager != null ? fieldManager.currentField : null;
		// Searches rings of radius 0, 0.5, up to 3.5 around pos, with eight points at 45° steps
		// per ring, 57 points in all. The first point clear of walls, water and (when checkUnits
		// is set) on-field units wins.
		for (int r = 0; r < 8; r++)
		{
			for (int a = 0; a < (r == 0 ? 1 : 8); a++)
			{
				var p = pos + new Vector2(Mathf.Cos(a * Mathf.PI / 4), Mathf.Sin(a * Mathf.PI / 4)) * r * 0.5f;
				if (field != null)
				{
					// Points are clamped into the field first, so a point past the edge is tested
					// at the edge.
					p.x = Mathf.Clamp(p.x, -field.fieldX, field.fieldX);
					p.y = Mathf.Clamp(p.y, -field.fieldY, field.fieldY);
					if (field.WallTest(Unit.GameToWorldPoint(p), 0.5f) || field.WaterTest(Unit.GameToWorldPoint(p), 0.5f))
					{
						continue;
					}
				}
				if (checkUnits && m_units.Any(u => u.inField && u.IsCollision(p)))
				{
					continue;
				}
				return p;
			}
		}
		return pos;
	}

	/// <summary>
	/// 味方が倒れた時, 控えの駒を倒れた位置に一番近い自陣の水晶から出す.
	/// </summary>
	public void SummonNextUnit(Vector2 deadPosition)
	{
		// The next reserve is the own-side unit with the lowest startNum that is off the field,
		// alive, has a startNum and has not fallen.
		var next = m_units
			.Where(u => u.battleSide == m_battleData.ownSide && !u.inField && u.hp > 0 && u.startNum > 0 && !m_downUnitids.Contains(u.id))
			.OrderBy(u => u.startNum)
			.FirstOrDefault();
		if (next == null)
		{
			return;
		}
		// Appears near the own crystal closest to the death point, or at the death point itself
		// when there is none.
		var nearest = BattleObject.FindNearestBySideNum(deadPosition, m_battleData.ownSide, m_crystals);
		var from = nearest != null ? nearest.obj.pos : deadPosition;
		next.pos = next.nextPos = FindAppearancePos(from);
		next.hp = next.maxHp;
		next.Appear();
		var s = m_battleStats.GetUnitStats(next.id);
		s.appearCount++;
		s.state = UnitStats.State.In;
		m_statusEffectAddUnits.Add(next);
		UpdateCharaThumbAppearState();
	}

	/// <summary>
	/// 全ての駒の頭上の UI を消す (結果画面の前).
	/// </summary>
	public void DisappearAllUnitUi()
	{
		foreach (var u in m_units)
		{
			u.HideUi();
		}
	}

	/// <summary>
	/// サムネイルの当たりを全ての場の駒について返す.
	/// </summary>
	public void EachThumbnailColliders(UnitThumbAnimator.ColliderCallback callback)
	{
		foreach (var u in m_units.Where(u => u.inField))
		{
			u.EachThumbnailColliders(callback);
		}
	}

	#endregion

	#region スキル, 合体

	/// <summary>
	/// unit のスキルを撃つ. targets (相手から届いた対象) があればそれだけ, 無ければ範囲内の対象全て.
	/// </summary>
	public void ExecuteSkill(Unit unit, List<Unit> received = null)
	{
		var skill = unit.skill;
		if (skill == null)
		{
			return;
		}
		var context = new Dictionary<string, object>();
		// Targets received from another player are used as given; a local cast picks from on-field
		// units on the skill's target side.
		var targets = received != null ? received : skill.GetTargets(unit, FilterUnitForSkill(unit));
		unit.UseSkill();
		// A true result from any Execute step downs that unit; the caster can be downed in the
		// before step.
		if (skill.ExecuteBeforLoop(unit, context))
		{
			DownUnit(unit);
		}
		foreach (var t in targets)
		{
			if (skill.Execute(unit, t, context))
			{
				DownUnit(t);
			}
		}
		skill.ExecuteAfterLoop(unit, context);
		// Only a locally chosen skill is relayed, so a received one is not sent back.
		if (received == null)
		{
			unit.RelaySkill(targets);
		}
		BattleVoice.I.RandomPlay(unit, skill.type == BattleSkill.Type.Heal ? BattleVoice.ActionType.SkillHeal : BattleVoice.ActionType.Skill);
		// 演出が終わったら, スキルの間止めていた戦闘を止める前の状態に戻す.
		m_battleSkillEffect.Play(() =>
		{
			// beforeState is restored only if the state is still SkillEffect, so a state set in
			// the meantime is kept.
			if (state == State.SkillEffect)
			{
				state = beforeState;
			}
		});
	}

	/// <summary>
	/// unit のスキルの対象になりうる, 場に出ている駒.
	/// </summary>
	public List<Unit> FilterUnitForSkill(Unit unit)
	{
		var side = BattleSkill.GetTargetSide(unit.skill.type, unit);
		return m_units.Where(u => u.inField && side.Contains(u.battleSide)).ToList();
	}

	/// <summary>
	/// unit の足元に効果の輪 (Healing / Damage) を置く.
	/// </summary>
	public void AddEffectiveCircle(BattleSkill skill, string name, Unit unit, BattleSide side)
	{
		var prefab = Resources.Load("Prefabs/" + name + "Circle") as GameObject;
		var go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject(name + "Circle");
		// The prefab's own circle component is used when it has one. Only "Healing" gives a
		// healing circle; any other name gives a damage circle.
		EffectiveCircle circle = name == "Healing" ? (EffectiveCircle)go.GetComponent<HealingCircle>() : go.GetComponent<DamageCircle>();
		if (circle == null)
		{
			circle = name == "Healing" ? (EffectiveCircle)go.AddComponent<HealingCircle>() : go.AddComponent<DamageCircle>();
		}
		go.transform.parent = m_view3D;
		go.transform.position = unit.worldPos;
		circle.unit = unit;
		circle.side = (int)side;
		circle.pos = unit.pos;
		circle.duration = skill.duration;
		// The first skill parameter, floored, becomes the circle's value: 12.8 becomes 12.
		circle.value = Mathf.FloorToInt(skill.parameters[0]);
		circle.inField = true;
		effectiveCircles.Add(circle);
	}

	/// <summary>
	/// 合体 (ソロ). 抽選した駒を1体にまとめる.
	/// </summary>
	public void Combine(UnitCombiner.LotteryUnit lottery, Vector2 pos)
	{
		var parameter = new CombineParameter();
		parameter.lotteryUnit = lottery;
		parameter.pos = pos;
		// The cut-in plays only when the unit being combined into is on the own side.
		parameter.isCutin = lottery.targetUnit.battleSide == m_battleData.ownSide;
		CombineFactory.Create(parameter, gameObject).Execute();
	}

	/// <summary>
	/// 合体 (協力プレイ). 相手から届いた合体を演出付きで行う.
	/// </summary>
	public void CombineCoop(UnitCombiner.LotteryUnit lottery, Vector2 pos)
	{
		var parameter = new CombineParameter();
		parameter.lotteryUnit = lottery;
		parameter.pos = pos;
		parameter.isCutin = false;
		parameter.isMulti = true;
		CombineFactory.Create(parameter, gameObject).Execute();
	}

	public void AddCombineSkill(int combineSkillId, Unit unit)
	{
		m_CombineSkillFactory.Create(new CombineSkill.Paramater(combineSkillId, unit));
	}

	public void RemoveCombineSkill(int combineSkillId, Unit unit)
	{
		m_CombineSkillFactory.Remove(new CombineSkill.Paramater(combineSkillId, unit));
	}

	/// <summary>
	/// 出てきた駒に, 今かかっている合体スキルとアイテムの効果をかける.
	/// </summary>
	public void updateCombineSkill()
	{
		// Drains the queue of newly appeared units outside a turn, the same way the end of
		// ExecuteTurn does.
		foreach (var u in m_statusEffectAddUnits)
		{
			m_CombineSkillFactory.Add(u);
			m_ItemEffectFactory.Add(u);
		}
		m_statusEffectAddUnits.Clear();
	}

	/// <summary>
	/// 倒れた駒の合体スキルを終わらせる.
	/// </summary>
	public void UpdateDiedUnitCombineSkill(Unit unit)
	{
		// The products are copied first, so the loop never reads the collection it removes from.
		foreach (var p in m_CombineSkillFactory.Products.ToList())
		{
			var param = (CombineSkill.Paramater)p.CurrentParamater;
			if (param.TargetUnit == unit)
			{
				m_CombineSkillFactory.Remove(param);
			}
		}
	}

	public void DoDamageCombineSkill(Unit attacker, Unit target, bool isCheck)
	{
		foreach (var p in m_CombineSkillFactory.Products.ToList())
		{
			p.DoDamage(attacker, target, isCheck);
		}
	}

	/// <summary>
	/// スキル確認中なら, 選んだ駒のスキル範囲の表示を更新する.
	/// </summary>
	public void UpdateSkillRange()
	{
		if (m_uiConfirmSkill != null && m_uiConfirmSkill.IsActive())
		{
			m_uiConfirmSkill.UpdateView();
		}
	}

	/// <summary>
	/// 状態異常を始める. 期間中 callPeriod ターンごとに効く.
	/// </summary>
	public void StartBadStatus(UnitStatus.BadStatusParam param)
	{
		if (param.targetUnit == null || !param.targetUnit.inField)
		{
			return;
		}
		param.targetUnit.AddBadStatus(param);
	}

	public void AddItemEffect(ItemData itemData)
	{
		m_ItemEffectFactory.Create(new ItemEffect.Paramater(itemData));
	}

	public void RemoveItemEffect(ItemData itemData)
	{
		m_ItemEffectFactory.Remove(new ItemEffect.Paramater(itemData));
	}

	#endregion

	#region 終了

	/// <summary>
	/// 勝利. 勝ちの演出を流し, 結果を送って結果画面へ進む.
	/// </summary>
	public void WinBattle()
	{
		// Turns are paused first; if the battle has already ended, nothing else happens.
		PauseTurn();
		if (m_isBattleEnd)
		{
			return;
		}
		m_isWin = true;
		m_battleStats.GetBattleSideStats(m_battleData.ownSide).result = BattleSideStats.Result.Win;
		m_battleStats.GetBattleSideStats(BattleSide.Enemy).result = BattleSideStats.Result.Lose;
		state = State.InBattleWithoutAI;
		if (uiConfirmSkill.IsActive())
		{
			uiConfirmSkill.OnBackKey();
		}
		uiMain.HideCombineButton();
		uiMain.HideSkillButton();
		m_units.Where(u => u.inField && u.battleSide.Contains(BattleSide.Own_And_Partner)).ToList().ForEach(u => u.Victory());
		m_units.Where(u => u.inField && u.battleSide.Contains(BattleSide.Enemy_And_Opponent)).ToList().ForEach(u => u.Lose());
		Singleton<BattleCameraMain>.I.SaveCameraData();

		// The win effect's completion sets effectDone, and WaitWinEffect polls it each frame.
		bool effectDone = false;
		var param = new WholeEffectManager.Parameter();
		param.type = WholeEffectManager.Type.Win;
		param.onstart.action = () =>
		{
			App.StopBgm();
			App.PlayJingle("BATTLE_WIN");
			BattleVoice.I.RandomPlay(BattleVoice.VoiceType.Nina, BattleVoice.ActionType.Win);
		};
		param.oncomplete = () => { effectDone = true; };
		wholeEffectManager.PlayQueue(param);

		// A tutorial sends no result, and its wait ends with no follow-up action.
		if (m_TutorialController != null)
		{
			StartCoroutine(WaitWinEffect(() => effectDone, null));
			return;
		}
		// The result is sent while the win effect plays. The reply fills QuestResult and sets up
		// the PvP or story result screen.
		SendData((JSONObject result) =>
		{
			if (m_UiController != null)
			{
				m_UiController.NativeSceneManager.GameData.QuestData.SetField("QuestResult", result);
			}
			if (IsPvp)
			{
				uiResultPvp.Init(result);
			}
			else if (m_resultType == ResultType.Story)
			{
				uiResultStory.Init(result);
			}
		});
		StartCoroutine(WaitWinEffect(() => effectDone, EndWin));
	}

	private IEnumerator WaitWinEffect(Func<bool> done, Action then)
	{
		while (!done())
		{
			yield return null;
		}
		state = State.BattleWinEffectEnd;
		// EndWin runs only when there is no result type and the battle is not PvP; the other cases
		// are left to the result screens set up in SendData's callback.
		if (then != null && m_resultType == ResultType.None && !IsPvp)
		{
			then();
		}
	}

	/// <summary>
	/// 結果を送る. 届いた返事を callback に渡す. 失敗したら3回まで送り直す.
	/// </summary>
	public void SendData(Action<JSONObject> callback)
	{
		m_battleStats.state = BattleStats.State.SendResult;
		sendDataCompleted = false;
		sendDataReceived = false;
		var param = new Hashtable();
		param.Add("key", m_battleData.key);
		// Sends 1 for a win, 2 for a draw and 0 otherwise.
		param.Add("result", m_isWin ? 1 : (m_isDraw ? 2 : 0));
		param.Add("retire", m_isRetire ? 1 : 0);
		param.Add("turn", m_turn);
		param.Add("continueCount", m_continueCount);
		param.Add("stats", m_battleStats.Out().ToString());
		// The endpoint follows the mode: PvP first, then coop, then wave events, else story.
		string path = IsPvp ? "pvp/finish" : (IsCoop ? "coop/finish" : (IsEventBattle() ? "event/finish" : "story/finish"));
		HTTP.AjaxRequest(path, param, (JSONObject data) =>
		{
			sendDataReceived = true;
			sendDataCompleted = true;
			m_battleStats.state = BattleStats.State.End;
			if (callback != null)
			{
				callback(data);
			}
		}, (RequestError error) =>
		{
			// A failure retries with the same callback while the count is below 3. After three
			// retries, the next failure opens a dialog whose button closes the battle toward the
			// quest scene.
			if (sendDataRetryCount++ < 3)
			{
				SendData(callback);
				return;
			}
			sendDataCompleted = true;
			PopupDialog.I.OpenOk(Util.Translate("BATTLE_ERROR_PVP"), (PopupDialog.ButtonType type) =>
			{
				Close(string.Empty, false);
			});
		});
	}

	/// <summary>
	/// イベント (ウェーブ) 戦の終わり. 結果を送って評価画面へ進む.
	/// </summary>
	public void EventResult(bool isWin)
	{
		m_isWin = isWin;
		DisappearAllUnitUi();
		SendData((JSONObject result) =>
		{
			if (m_UiController != null)
			{
				m_UiController.NativeSceneManager.GameData.QuestData.SetField("QuestResult", result);
			}
			uiResultEvent.Init(result);
		});
		// The state changes right after sending, without waiting for the reply.
		state = State.BattleEventResultWait;
	}

	/// <summary>
	/// 負けた後のコンティニューの確認.
	/// </summary>
	public void OpenContinuePopup()
	{
		state = State.BattleLosePopup;
		uiContinue.Init(() =>
		{
			uiContinue.Show();
		});
	}

	/// <summary>
	/// 戦闘を閉じて次のシーン (空ならクエスト) へ. isCancel は出撃前にやめた時.
	/// </summary>
	public void Close(string nextSceneName = "", bool isCancel = false)
	{
		// The order is: leave multiplayer, stop coroutines such as WaitWinEffect, then destroy the
		// battle objects. Only with a UiController is the battle data cleared and the next scene
		// opened.
		state = State.Close;
		ClosePvp(isCancel);
		StopAllCoroutines();
		DestroyBattleObjects();
		if (m_UiController == null)
		{
			return;
		}
		m_UiController.NativeSceneManager.GameData.BattleData.Clear();
		// An empty name goes back to the quest scene.
		var scene = string.IsNullOrEmpty(nextSceneName) ? NativeSceneManager.Scene.TallafenQuest.ToString() : nextSceneName;
		m_UiController.NativeSceneManager.OpenScene(scene);
	}

	/// <summary>
	/// 戦闘の UI を出す/隠す. 終わったら callback.
	/// </summary>
	public void ShowUi(bool show = true, Action callback = null)
	{
		uiMain.gameObject.SetActive(show);
		foreach (var u in m_units.Where(u => u.inField))
		{
			// Showing resets the view type of on-field units; hiding hides their head UI.
			if (show) u.SetViewType(Unit.ViewType.Normal); else u.HideUi();
		}
		if (callback != null)
		{
			callback();
		}
	}

	#endregion

	#region ISceneEventReceiver

	public void OnReceiveData(JSONObject data)
	{
	}

	public void OnRestartScene()
	{
	}

	public void OnLeaveScene()
	{
		// Leaving the scene is treated as a cancel when closing multiplayer.
		ClosePvp(true);
	}

	public void OnTouchBackButton()
	{
		OnTouchAndroidBackKey();
	}

	/// <summary>
	/// 戦闘中はメニューを開く. スキル確認中はそれを閉じる.
	/// </summary>
	public bool OnTouchAndroidBackKey()
	{
		// An open skill check is closed first. The menu opens only in solo while fighting, and the
		// key is reported handled either way.
		if (state == State.ConfirmSkill || uiConfirmSkill.IsActive())
		{
			uiConfirmSkill.OnBackKey();
			return true;
		}
		if (state == State.InBattle && !IsMulti)
		{
			uiMenu.Show(m_battleData);
			state = State.Menu;
			StopUnitMotion();
		}
		return true;
	}

	public void OnTouchMenu(UiController.MenuType type)
	{
	}

	#endregion
}
