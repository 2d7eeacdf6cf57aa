/*
 * Runs the networked PvP side of the battle controller: it registers packet handlers with
 * CoopManager, builds the battle from data, places and shows units, and plays the opening effect.
 * It also gives units to AI when players drop and tears the session down. InitPvp registers the
 * handlers, resets turn state and loads the field, textures and crystal stats. When every player
 * has prepared, _WaitStartPvpBattle broadcasts the start and calls StartPvp; peers reach StartPvp
 * through the BATTLE_START handler. Only the room owner runs turn and info sync. ClosePvp removes
 * most handlers and either prunes players (owner) or leaves or closes the room (others).
 */
#define UNITY_ANDROID
#define UNITY_ANDROID

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ex2D;
using Tallafen.Battle;
using Tallafen.Common;
using Tallafen.Coop;
using UnityEngine;

public partial class BattleController : Singleton<BattleController>, Tallafen.Common.ISceneEventReceiver
{
	/// <summary>
	/// Holds the long-tap selection circle, created from the prefab on first use.
	/// </summary>
	[Serializable]
	public class MultiSelect
	{
		[SerializeField]
		private GameObject longTapCirclePrefab;

		[HideInInspector]
		public GameObject longTapCircleGameObject;

		private Animator m_anim;

		public bool selectSuccess;

		[HideInInspector]
		public Transform longTapCircle
		{
			get
			{
				// Created on first access and parented under view3D, so later reads reuse the same
				// object.
				if (longTapCircleGameObject == null)
				{
					longTapCircleGameObject = UnityEngine.Object.Instantiate(longTapCirclePrefab, Vector3.zero, Quaternion.identity) as GameObject;
					longTapCircleGameObject.transform.parent = Singleton<BattleController>.I.view3D;
				}
				return longTapCircleGameObject.transform;
			}
		}

		[HideInInspector]
		public Animator anim
		{
			get
			{
				if (m_anim == null)
				{
					// Looked up once and cached; it reads longTapCircleGameObject directly, so
					// longTapCircle must have been read first to create the circle.
					m_anim = longTapCircleGameObject.GetComponent<Animator>();
				}
				return m_anim;
			}
		}
	}

	public partial class LongTapStatus
	{
		public bool isAble = true;

		public float timer;

		public const float interval = 0.4f;

		public Vector3 m_startMousePosition;

		public TapType m_type;

		public bool isSuccess
		{
			get
			{
				// Nothing here changes timer; isSuccess only turns true once other code drives it
				// below zero while isAble stays set.
				return isAble && timer < 0f;
			}
		}
	}

	/// <summary>
	/// Registers the same handlers as SetPvpEvent, then resets turn counters and state to Ready
	/// before loading, so a previous battle's values never carry over.
	/// </summary>
	public void InitPvp(string param = null)
	{
		m_UiController.NativeSceneManager.ShowLoading();
		Singleton<CoopManager>.I.SetCoopScene(CoopManager.COOP_SCENE.BATTLE);
		Singleton<CoopManager>.I.RegisterBattlePacketRecieveAction();
		Singleton<CoopManager>.I.OnConnectErrorAction += ConnectErrorRecieved;
		// Searches units before crystals and returns the first CoopObjId match, so a unit wins
		// over a crystal with the same id; returns null when nothing matches.
		Singleton<CoopManager>.I.GetCoopObject += delegate(int id)
		{
			foreach (Unit unit in units)
			{
				if (unit.CoopObjId == id)
				{
					return unit.CoopComponent;
				}
			}
			foreach (BattleCrystal crystal in crystals)
			{
				if (crystal.CoopObjId == id)
				{
					return crystal.CoopComponent;
				}
			}
			return null;
		};
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.BATTLE_PREPARE, PrepareBattleRecieved_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.BATTLE_START, StartPvpBattleRecieved_Socket);
		// DISCONNECT is registered with an extra true flag; ReAddEvent registers it the same way,
		// and ClosePvp does not remove it.
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.DISCONNECT, DisconnectRecieved_Socket, true);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.ROOM_JOIN, RoomJoinRecieved_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.BATTLE_TURN_SYNC, TurnSyncReceived_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.ENEMY_APPEARANCE, EnemyAppearanceReceived_Packet);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.UNITS_MOVE_TO, UnitsMoveToRecieved_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.BATTLE_INFO_SYNC, ReceiveBattleInfoSync);
		m_executedTurnTime = 0f;
		m_nextTurnTime = 0f;
		m_turn = 0;
		state = State.Ready;
		m_battleStats.state = BattleStats.State.Ready;
		ClearBattleObjects();
		// If the battle data or field cannot be built, setup stops here, the error is logged, the
		// loading screen is hidden and the PvP handlers are released.
		try
		{
			InitJson(param);
			fieldManager.Create(m_battleData.fieldData);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			m_UiController.NativeSceneManager.HideLoading();
			ClosePvp();
			return;
		}
		App.PlayBgm(battleData.bgmId);
		m_battleStats.Init();
		// Textures are queued under "bu:" or "t:" plus the image id, and Pack runs once after all
		// queuing; SetTexture below must use the same keys to find them.
		Singleton<BattlePackTextureManager>.I.Prepare("bu:" + battleData.hostLeaderCIId, AstHelper.LoadFromCharaAsTexture2D(Ast.Characters, battleData.hostLeaderCIId, AstHelper.CharactersType.BustUP));
		Singleton<BattlePackTextureManager>.I.Prepare("bu:" + battleData.clientLeaderCIId, AstHelper.LoadFromCharaAsTexture2D(Ast.Characters, battleData.clientLeaderCIId, AstHelper.CharactersType.BustUP));
		foreach (Unit unit in m_units)
		{
			unit.HideCharaImage();
			// Units with image id 0 get no textures and never enter the thumbnail-loading state.
			if (unit.charaImageId != 0)
			{
				unit.SetThumbnailLoading(true);
				Singleton<BattlePackTextureManager>.I.Prepare("t:" + unit.charaImageId, AstHelper.LoadFromCharaAsTexture2D(Ast.Characters, unit.charaImageId, AstHelper.CharactersType.Thumbnail));
				Singleton<BattlePackTextureManager>.I.Prepare("bu:" + unit.charaImageId, AstHelper.LoadFromCharaAsTexture2D(Ast.Characters, unit.charaImageId, AstHelper.CharactersType.BustUP));
			}
			if (unit.skill != null && unit.skill.id != 0 && unit.skill.effectId != 0)
			{
				AstHelper.LoadFromSkill(Ast.Skill, unit.skill.effectId, "n" + unit.skill.effectId);
			}
			unit.SetViewType(Unit.ViewType.Normal);
		}
		Singleton<BattlePackTextureManager>.I.Pack();
		// Counts side-2 units flagged as boss; for example three side-2 units, two of them bosses,
		// give remainBossCount 2.
		IEnumerable<int> source = m_units.Where(delegate(Unit u)
		{
			bool flag = true;
			return u.side == 2 && u.boss == flag;
		}).Select(delegate(Unit u)
		{
			return u.id;
		});
		m_battleStats.remainBossCount = source.Count();
		// Crystals stay hidden until StartPvp activates them; their stats start with the crystal's
		// side and hp cast to int.
		foreach (BattleCrystal crystal2 in m_crystals)
		{
			crystal2.gameObject.SetActive(false);
			CrystalStats crystalStats = m_battleStats.GetCrystalStats(crystal2.id);
			crystalStats.battleSide = crystal2.battleSide;
			crystalStats.hp = (int)crystal2.hp;
		}
		foreach (Unit unit2 in m_units)
		{
			if (unit2.charaImageId != 0)
			{
				unit2.SetThumbnailLoading(false);
				Singleton<BattlePackTextureManager>.I.SetTexture("t:" + unit2.charaImageId, unit2.charaImage.gameObject);
			}
		}
		// Each distinct battleSide among the units is added once, and sides already in the list
		// are not added again.
		foreach (IGrouping<BattleSide, Unit> item in from u in m_units
			group u by u.battleSide)
		{
			if (!m_CurrentBattleSide.Contains(item.Key))
			{
				m_CurrentBattleSide.Add(item.Key);
			}
		}
		m_UiController.NativeSceneManager.HideLoading();
		uiReady.Init();
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Performs only the registrations from the start of InitPvp, without resetting state or
	/// loading data.
	/// </summary>
	private void SetPvpEvent()
	{
		Singleton<CoopManager>.I.SetCoopScene(CoopManager.COOP_SCENE.BATTLE);
		Singleton<CoopManager>.I.RegisterBattlePacketRecieveAction();
		Singleton<CoopManager>.I.OnConnectErrorAction += ConnectErrorRecieved;
		Singleton<CoopManager>.I.GetCoopObject += delegate(int id)
		{
			foreach (Unit unit in units)
			{
				if (unit.CoopObjId == id)
				{
					return unit.CoopComponent;
				}
			}
			foreach (BattleCrystal crystal in crystals)
			{
				if (crystal.CoopObjId == id)
				{
					return crystal.CoopComponent;
				}
			}
			return null;
		};
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.BATTLE_PREPARE, PrepareBattleRecieved_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.BATTLE_START, StartPvpBattleRecieved_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.DISCONNECT, DisconnectRecieved_Socket, true);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.ROOM_JOIN, RoomJoinRecieved_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.BATTLE_TURN_SYNC, TurnSyncReceived_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.ENEMY_APPEARANCE, EnemyAppearanceReceived_Packet);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.UNITS_MOVE_TO, UnitsMoveToRecieved_Socket);
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.BATTLE_INFO_SYNC, ReceiveBattleInfoSync);
	}

	public void StartPvp(State startState)
	{
		// State stays InWholeEffect until the intro effect's oncomplete calls StartEffect with
		// startState.
		state = State.InWholeEffect;
		m_WhiteOut = uiReady.WhiteOutPlane;
		if (m_WhiteOut != null)
		{
			m_WhiteOut.transform.parent = base.transform;
		}
		InitUnitPosForPvp();
		AppearAllUnitForPvp();
		SetEnemyAppearanceDatas();
		CreateBattleAIs(IsOwner);
		foreach (Unit unit in m_units)
		{
			unit.SetViewType(Unit.ViewType.Normal);
			unit.HideCharaImage();
			unit.InitMove();
		}
		foreach (BattleCrystal crystal in m_crystals)
		{
			crystal.gameObject.SetActive(true);
			crystal.StartBattle();
		}
		m_UiController.NativeSceneManager.HideLoading();
		// First() throws if a side has no units; the lowest startNum unit on each side supplies
		// the intro image.
		int cImageId = units.Where(delegate(Unit u)
		{
			return u.battleSide == BattleSide.Own;
		}).OrderBy(delegate(Unit u)
		{
			return u.startNum;
		}).First().charaImageId;
		int cImageId2 = units.Where(delegate(Unit u)
		{
			return u.battleSide == BattleSide.Enemy;
		}).OrderBy(delegate(Unit u)
		{
			return u.startNum;
		}).First().charaImageId;
		WholeEffectManager.Parameter parameter = new WholeEffectManager.Parameter
		{
			type = WholeEffectManager.Type.StartPvP,
			cIId = cImageId,
			cIId2 = cImageId2,
			ownPvpStatus = (uiReady as PvPUiReady).ownPvPStatus,
			enemyPvpStatus = (uiReady as PvPUiReady).enemyPvPStatus,
			oncomplete = delegate
			{
				RemoveWhiteOut();
				StartEffect(startState);
			}
		};
		wholeEffectManager.PlayQueue(parameter);
		// Only the room owner drives turn and battle-info sync; other clients receive them through
		// the registered handlers.
		if (Singleton<CoopManager>.I.IsRoomOwner())
		{
			StartTurnSync();
			StartBattleInfoSync();
		}
	}

	public void ClosePvp(bool isForce = false)
	{
		// Does nothing outside PvP; isForce only sets m_IsForceOwner, which selects the Close
		// branch below for non-owners.
		if (!IsPvp)
		{
			return;
		}
		if (isForce)
		{
			m_IsForceOwner = true;
		}
		Singleton<CoopManager>.I.UnregisterBattlePacketRecieveAction();
		Singleton<CoopManager>.I.OnConnectErrorAction -= ConnectErrorRecieved;
		Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.BATTLE_PREPARE);
		Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.BATTLE_START);
		Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.BATTLE_TURN_SYNC);
		Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.ENEMY_APPEARANCE);
		Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.UNITS_MOVE_TO);
		Singleton<CoopManager>.I.RemoveEvent(PACKET_TYPE.BATTLE_INFO_SYNC);
		if (Singleton<CoopManager>.I.IsRoomOwner())
		{
			StopTurnSync();
			StopBattleInfoSync();
			// After stopping the sync loops, the owner sends one last battle-info packet.
			SendBattleInfoSyncPacket();
		}
		if (Singleton<CoopManager>.I.IsRoomOwner())
		{
			// Iterates a copied list so DeletePlayer can change SlotInfos during the loop;
			// occupied non-host slots whose user id never appeared in m_ReceiveJoinPacket are
			// deleted.
			foreach (RoomModel.SlotInfo slotInfo in Singleton<CoopManager>.I.SlotInfos.ToList())
			{
				if (slotInfo.userInfo != null && slotInfo != Singleton<CoopManager>.I.GetHostSlotInfo() && !m_ReceiveJoinPacket.ContainsKey(slotInfo.userInfo.id))
				{
					Singleton<CoopManager>.I.DeletePlayer(slotInfo);
				}
			}
		}
		else if (m_IsForceOwner)
		{
			// A client that was forced to take over closes the connection; other clients leave the
			// battle only when a lobby exists.
			Singleton<CoopManager>.I.Close();
		}
		else if (Singleton<CoopManager>.I.UserLobby != null)
		{
			Singleton<CoopManager>.I.LeaveBattle(true);
		}
	}

	public void InitUnitPosForPvp()
	{
		List<BattleCrystal> list = (from c in crystals
			orderby c.pos.x
			select c).ToList();
		// Every Own crystal, in order of x, repositions all Own and Partner units with startNum 1
		// to 5, so the rightmost Own crystal's position is the one that remains.
		for (int i = 0; i < list.Count; i++)
		{
			BattleCrystal battleCrystal = list[i];
			if (battleCrystal.battleSide != BattleSide.Own)
			{
				continue;
			}
			Unit.RelativePositionSide positionSide = Unit.RelativePositionSide.CenterSide;
			foreach (Unit item in m_units.Where((Unit u) => BattleSide.Own_And_Partner.Contains(u.battleSide)).Where((Unit u) => u.startNum > 0).Where((Unit u) => u.startNum <= 5))
			{
				item.SetRelativePosition(battleCrystal.pos, item.startNum, positionSide);
			}
		}
		List<BattleCrystal> list2 = (from c in crystals
			where c.battleSide == BattleSide.Enemy
			orderby c.pos.x
			select c).ToList();
		List<Unit> list3 = (from u in m_units
			where u.battleSide == BattleSide.Enemy
			where !u.boss
			where u.startNum > 0
			orderby u.startNum
			select u).ToList();
		// array holds only zeros, so each placed enemy uses list2[0], the leftmost enemy crystal;
		// this throws when there is no enemy crystal.
		int[] array = new int[5];
		int[] array2 = new int[5] { 1, 2, 3, 4, 5 };
		for (int j = 0; j < list3.Count; j++)
		{
			Unit unit = list3[j];
			Unit.RelativePositionSide positionSide2 = Unit.RelativePositionSide.CenterSide;
			// Only the first five non-boss enemies are placed, in slots 1 to 5 by order; for
			// example startNums 2, 4 and 7 get slots 1, 2 and 3.
			if (j < array.Length)
			{
				unit.SetRelativePosition(list2[array[j]].pos, array2[j], positionSide2);
			}
		}
	}

	public void AppearAllUnitForPvp()
	{
		foreach (Unit unit in m_units)
		{
			// A unit appears only when its startNum is between 1 and RegularCount; with
			// RegularCount 5, startNum 6 stays hidden and out of the field.
			if (unit.startNum == 0 || RegularCount < unit.startNum)
			{
				unit.inField = false;
				unit.gameObject.SetActive(false);
				continue;
			}
			unit.inField = true;
			unit.gameObject.SetActive(true);
			UnitStats unitStats = battleStats.GetUnitStats(unit.id);
			unitStats.appearCount++;
			unitStats.state = UnitStats.State.In;
		}
	}

	/// <summary>
	/// Polls once per frame until the prepared-id count reaches PlayerNum, then broadcasts the
	/// start packet and starts locally.
	/// </summary>
	public IEnumerator _WaitStartPvpBattle()
	{
		while (Singleton<CoopManager>.I.PlayerNum > m_PreparedUserIds.Count)
		{
			yield return 0;
		}
		Coop_Model_Battle_Start model = new Coop_Model_Battle_Start();
		model.id = 1000;
		Singleton<CoopManager>.I.SendRoomPacketBroadcast(model);
		m_UiController.NativeSceneManager.HideLoading();
		StartPvp(State.InBattle);
	}

	private void StartPvpBattleRecieved_Socket(RoomModel.SlotInfo info, Coop_Model_Base model)
	{
		StartPvp(State.InBattle);
	}

	/// <summary>
	/// A negative userId makes every unit a puppet and hands enemy-side units to the enemy AI; a
	/// non-owner that gets here becomes forced owner and stops its sync loops.
	/// </summary>
	private void SetPvpPlayerAuto(int userId = -1)
	{
		if (userId < 0 && !IsOwner)
		{
			m_IsForceOwner = true;
			StopTurnSync();
			StopBattleInfoSync();
		}
		// First() throws if no AI has the Enemy side.
		BattleAI battleAI = battleAIs.Where((BattleAI a) => a.Side == BattleSide.Enemy).First();
		foreach (Unit unit in units)
		{
			if (userId < 0)
			{
				unit.SetCoopMode(CoopObjectAbstract.CoopModeType.PUPPET);
				if (unit.battleSide == BattleSide.Enemy)
				{
					battleAI.ChangeUnitForceAI(unit);
				}
			}
			else if (unit.side == 2 && unit.userId == userId)
			{
				battleAI.ChangeUnitForceAI(unit);
				unit.SetCoopMode(CoopObjectAbstract.CoopModeType.PUPPET);
			}
		}
		// Leaves a pause that this flow entered by restoring beforeState, unless beforeState was
		// itself Pause.
		if (beforeState != State.Pause && state == State.Pause)
		{
			state = beforeState;
		}
	}

	public bool IsOnlyOneMember()
	{
		return Singleton<CoopManager>.I.PlayerNum <= 1;
	}

	public void ReAddEvent()
	{
		Singleton<CoopManager>.I.AddEvent(PACKET_TYPE.DISCONNECT, DisconnectRecieved_Socket, true);
	}

	public void RefreshCombineMembers(Unit u)
	{
		if (m_uiCombinePopup != null && m_uiCombinePopup.IsOpen())
		{
			m_uiCombinePopup.RefreshListAfterDeadMember(u);
		}
	}

	public int GetSumPower(int userId)
	{
		int num = 0;
		// Matches on unitFolder.userId and adds hp and attack values; units with 100/30 and 80/20
		// give 230, and no match gives 0.
		List<Unit> list = units.Where((Unit u) => u.unitFolder.userId == userId).ToList();
		foreach (Unit item in list)
		{
			num += item.hp.value;
			num += item.attack.value;
		}
		return num;
	}

	public void SummonPvpNextUnit(Vector2 deadPosition)
	{
		// The next summon is the enemy-side unit that is out of the field, has hp above zero and
		// has the lowest startNum.
		List<Unit> list = (from u in m_units
			where u.battleSide == BattleSide.Enemy
			where !u.inField
			where u.hp > 0
			orderby u.startNum
			select u).ToList();
		if (list.Count == 0)
		{
			return;
		}
		Unit nextUnit = list[0];
		// Returns silently when no enemy crystal is found near the death position.
		BattleObject.Nearest<BattleCrystal> nearest = BattleObject.FindNearestBySideNum(deadPosition, BattleSide.Enemy, m_crystals);
		if (nearest == null)
		{
			return;
		}
		if (nearest.obj == null)
		{
			return;
		}
		// inField is set before summoning so this unit drops out of the candidate list at once.
		nextUnit.inField = true;
		SummonsPvpAi(list[0], nearest.obj.pos);
		// The Future completes and plays the sortie voice when the appear effect starts.
		Future future = new Future();
		future.action = delegate
		{
			future.completed = true;
			BattleVoice.I.RandomPlay(nextUnit, BattleVoice.ActionType.Sortie);
		};
		// Keeps only the x of the screen's right edge in UI world space, giving a horizontal
		// offset.
		Vector3 offset = Vector3.Scale(cameraUI.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 0f)), new Vector3(1f, 0f, 0f));
		WholeEffectManager.Parameter parameter = new WholeEffectManager.Parameter
		{
			type = WholeEffectManager.Type.EnemyUnitAppear,
			unit = nextUnit,
			offset = offset,
			text = string.Empty,
			checkCanStart = () => !m_isBattleEnd,
			onstart = future
		};
		wholeEffectManager.PlayQueue(parameter);
	}

	public void SummonsPvpAi(Unit unit, Vector2 crystalPos)
	{
		List<Vector3> list = new List<Vector3>();
		list.Add(Vector3.up * 1f);
		list.Add(Vector3.down * 1f);
		list.Add(Vector3.left * 1f);
		list.Add(Vector3.right * 1f);
		list.Add(Vector3.one * 1f);
		// A random entry of the offset list is added to the crystal position, and
		// FindAppearancePos then picks the final spot.
		Vector3 vector = list[UnityEngine.Random.Range(0, list.Count() - 1)];
		Vector2 position = FindAppearancePos(new Vector2(crystalPos.x + vector.x, crystalPos.y + vector.y));
		// The unit comes back at full hp with its skill recovered.
		unit.hp = unit.maxHp;
		unit.pos = position;
		unit.Appear();
		unit.RecoverSkill();
		// Clears the tap selection if it still points at this unit.
		if (m_tappedUnit == unit)
		{
			m_tappedUnit = null;
		}
		UpdateCharaThumbAppearState();
		BattleAI battleAI = battleAIs.Where((BattleAI a) => a.Side == BattleSide.Enemy).First();
		// Hands the summoned unit to the enemy AI and makes it a puppet.
		battleAI.ChangeUnitForceAI(unit);
		unit.SetCoopMode(CoopObjectAbstract.CoopModeType.PUPPET);
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// Pausing the app during an active PvP battle leaves the game, and ClosePvp runs in the
		// callback.
		this.pauseStatus = pauseStatus;
		if (IsPvp && state == State.InBattle && pauseStatus)
		{
			Singleton<CoopManager>.I.LeavGameByPause(true, delegate
			{
				ClosePvp();
			});
		}
	}
}
