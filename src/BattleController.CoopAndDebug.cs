/*
 * Runs the multiplayer side of a battle: placing and showing units at coop start, a start
 * handshake, periodic broadcasts from the room owner, handlers for incoming room packets,
 * switching players to automatic control on disconnect, and a set of debug commands. At the start,
 * PrepareBattleRecieved_Socket adds each ready user id to m_PreparedUserIds. _WaitStartBattle
 * waits until that count reaches CoopManager.I.PlayerNum, then broadcasts a start packet and
 * starts locally; the other players start in StartBattleRecieved_Socket. Only the room owner runs
 * _TurnSync and _BattleInfoSync, and non-owners accept turn, enemy-appearance and battle-info
 * packets only from the host. Disconnect and socket-error handlers pause or flag the battle and
 * show a dialog whose callback hands units to automatic control.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Tallafen.Battle;
using Tallafen.Common;
using Tallafen.Coop;

public partial class BattleController : Singleton<BattleController>, Tallafen.Common.ISceneEventReceiver
{
    ////////////////////////////////////////////////////////////////////////////
    // マルチコープ
    ////////////////////////////////////////////////////////////////////////////
    public void InitUnitPosForCoop()
    {
        // Crystals are ranked by x, and a crystal's index in the whole list picks its side: index
        // 0 is LeftSide, the last index is RightSide and any index between is CenterSide, so with
        // three crystals the middle one is Center. Only Own crystals are used, so if the leftmost
        // crystal is not Own, no own crystal gets LeftSide.
        var crystalList = (from c in crystals.OrderBy(c => c.pos.x) select c).ToList();
        crystalList.OrderBy(c => c.pos.y);

        for (int i = 0; i < crystalList.Count; ++i)
        {
            var c = crystalList[i];

            if (c.battleSide != BattleSide.Own)
            {
                continue;
            }

            Unit.RelativePositionSide side = Unit.RelativePositionSide.CenterSide;
            if(i == 0)
            {
                side = Unit.RelativePositionSide.LeftSide;
            }
            else if(i == (crystalList.Count - 1))
            {
                side = Unit.RelativePositionSide.RightSide;
            }

            // Every own or partner unit with startNum above zero is passed to
            // SetRelativePositionForCoop for each own crystal in turn, with that crystal's
            // position and side.
            var units = from u in m_units where BattleSideHelper.Contains(BattleSide.Own_And_Partner, u.battleSide) && u.startNum > 0 select u;
            foreach(var unit in units)
            {
                unit.SetRelativePositionForCoop(c.pos, unit, side);
            }
        }


        // Enemy crystals sorted by x and non-boss starting enemies sorted by startNum are paired
        // through the two index tables below.
        var enemyCrystalList = (from c in crystals where c.battleSide == BattleSide.Enemy select c).OrderBy(c => c.pos.x).ToList();
        var enemies = (from u in m_units where u.battleSide == BattleSide.Enemy where u.boss == false where u.startNum > 0 orderby u.startNum ascending select u).ToList();

        // The i-th enemy uses crystal crystalIndex[i] and slot positionIndex[i], always on
        // RightSide; e.g. the third enemy (i = 2) goes to the second enemy crystal from the left
        // (index 1) at position 3. The enemy list and the enemy crystal list must be long enough
        // for these indices.
        int[] crystalIndex = new int[] { 0, 0, 1, 1, 2};
        int[] positionIndex = new int[] { 1, 2, 3, 4, 5};

        for (int i = 0; i < enemies.Count; ++i)
        {
            var u = enemies[i];
            u.SetRelativePosition(enemyCrystalList[crystalIndex[i]].pos, positionIndex[i], Unit.RelativePositionSide.RightSide);
        }
    }

    public void AppearAllUnitForCoop()
    {
        // A unit is shown only if its startNum is from 1 up to RegularCount; e.g. with
        // RegularCount 3, startNum 1 to 3 appear while startNum 0 or 4 are deactivated. Each shown
        // unit's stats get appearCount raised by one and state set to In.
        foreach(Unit u in m_units)
        {
            if(u.startNum == 0 || RegularCount < u.startNum)
            {
                u.inField = false;
                u.gameObject.SetActive(false);
            }
            else
            {
                u.inField = true;
                u.gameObject.SetActive(true);
                var s = battleStats.GetUnitStats(u.id);
                s.appearCount++;
                s.state = Tallafen.Battle.UnitStats.State.In;
            }
        }
    }

    // 他プレイヤーの準備が完了するまで待つコルーチン
    public IEnumerator _WaitStartBattle()
    {
        // 全員の準備ができるまで待つ
        while(CoopManager.I.PlayerNum > m_PreparedUserIds.Count)
        {
            // The check repeats every frame. PrepareBattleRecieved_Socket skips repeated ids, so a
            // player who reports ready twice counts once.
            yield return 0;
        }

        // バトル開始を指示するパケットを送信
        Coop_Model_Battle_Start model = new Coop_Model_Battle_Start();
        model.id = 1000;
        Singleton<CoopManager>.I.SendRoomPacketBroadcast<Coop_Model_Battle_Start>(model);
        // The sender starts its own battle here; the other players start when
        // StartBattleRecieved_Socket handles the broadcast.
        StartCoop(BattleController.State.InBattle);
    }

    // ターンの同期を開始
    private void StartTurnSync()
    {
        // Only the room owner sends turns; other clients take m_turn from TurnSyncReceived_Socket.
        if(!CoopManager.I.IsRoomOwner())
        {
            return;
        }

        // Started by name so that StopTurnSync can stop it with StopCoroutine(string).
        StartCoroutine("_TurnSync");
    }

    // ターンの同期を停止
    private void StopTurnSync()
    {
        StopCoroutine("_TurnSync");
    }

    // ターンを定期的に同期するコルーチン
    // 通常時は UDP、一定間隔で TCP で送信
    private IEnumerator _TurnSync()
    {
        // この回数に一回、TCP でターンを送信
        int promiseFrequency = 2;
        int cnt = 0;
        while(true)
        {
            // cnt cycles 0, 1, 2: the sends at cnt 0 and 1 go with promise false, the send at 2
            // goes with promise true and resets cnt to 0, so one send in three is promised.
            bool promise = (cnt == promiseFrequency);
            cnt = promise ? 0 : cnt + 1;
            SendTurnSyncPacket(promise);

            // Repeats until StopTurnSync, waiting turnSyncIntervalSec between sends.
            yield return new WaitForSeconds(turnSyncIntervalSec);
        }
    }

    // ターン同期パケットを送信する
    private void SendTurnSyncPacket(bool promise)
    {
        Coop_Model_Battle_Turn_Sync model = new Coop_Model_Battle_Turn_Sync();
        model.id = 1000;
        model.turn = m_turn;
        // The third argument is the promise flag chosen by _TurnSync.
        CoopManager.I.SendBroadcast(model, model.GetType(), promise);
    }

    public void SendEnemyAppearancePacket(EnemyAppearanceData e, Vector2 pos, List<Unit> enemies)
    {
        // ids and types are parallel arrays in the order of enemies; receivers pass them with e
        // and pos to battleStats.CoopAppear.
        var ids = new int[enemies.Count];
        var types = new int[enemies.Count];

        for(int i = 0; i < enemies.Count; i++)
        {
            ids[i] = enemies[i].id;
            types[i] = (int)enemies[i].type;
        }
        Coop_Model_Enemy_Appearance model = new Coop_Model_Enemy_Appearance();
        model.id = 1000;
        model.pos = pos;
        model.e = e;
        model.ids = ids;
        model.types = types;
        CoopManager.I.SendBroadcast(model, model.GetType(), true);
    }

    public void SendUnitsMoveToSocket(List<int> units, List<Vector2> targetPos)
    {
        // Single-player battles send nothing.
        if(IsMulti == false)
        {
            return;
        }
        Coop_Model_Units_MoveTo model = new Coop_Model_Units_MoveTo();
        model.id = 1000;
        // targetPos needs at least as many entries as units; entry i is the destination of unit id
        // units[i].
        for(int i = 0; i < units.Count; ++i)
        {
            model.uIds.Add(units[i]);
            model.to.Add(targetPos[i]);
        }
        // Sent with the promise flag cleared; receivers handle it in UnitsMoveToRecieved_Socket.
        CoopManager.I.SendBroadcast(model, model.GetType(), false);
    }

    // バトルの情報の同期を開始
    private void StartBattleInfoSync()
    {
        if (!CoopManager.I.IsRoomOwner())
        {
            return;
        }

        // Owner-only and started by name, like _TurnSync, so StopBattleInfoSync can stop it.
        StartCoroutine("_BattleInfoSync");
    }

    // バトルの情報の同期を終了
    private void StopBattleInfoSync()
    {
        StopCoroutine("_BattleInfoSync");
    }

    // バトルの情報を定期的に同期するコルーチン
    private IEnumerator _BattleInfoSync()
    {
        while (true)
        {
            SendBattleInfoSyncPacket();
            yield return new WaitForSeconds(BATTLE_INFO_SYNC_INTERVAL_TIME);
        }
    }

    // バトルの情報を同期するパケットを送信する
    private void SendBattleInfoSyncPacket()
    {
        Coop_Model_Battle_Info_Sync model = new Coop_Model_Battle_Info_Sync();
        model.id = 1000;
        model.resultState = _GetBattleResultState();
        // A unit counts as dead when it is out of the field and its hp is zero or less; receivers
        // down any of these ids that are still alive on their side.
        foreach(var b in m_units.Where(u => u.inField == false).Where(u => u.hp <= 0))
        {
            model.deadUnitIds.Add(b.id);
        }
        CoopManager.I.SendBroadcast(model, model.GetType(), true);
    }

    // バトルが終了しているかどうかを返す
    private Tallafen.Battle.JudgeResult _GetBattleResultState()
    {
        // Flags are checked in the order win, draw, lose, so win takes precedence if more than one
        // is set; None means no result yet.
        var result = Tallafen.Battle.JudgeResult.None;
        if(m_isWin)
        {
            result = Tallafen.Battle.JudgeResult.Win;
        }
        else if(m_isDraw)
        {
            result = Tallafen.Battle.JudgeResult.Draw;
        }
        else if(m_isLose)
        {
            result = Tallafen.Battle.JudgeResult.Lose;
        }

        return result;
    }

    /////////////
    // 受信系
    /////////////
    // 準備完了時の処理
    private void PrepareBattleRecieved_Socket(Tallafen.Common.RoomModel.SlotInfo info, Coop_Model_Base model)
    {
        // Each ready user is added once; _WaitStartBattle compares this count with the player
        // count.
        int userId = info.userInfo.id;
        if (m_PreparedUserIds.Contains(userId) == false)
        {
            m_PreparedUserIds.Add(userId);
        }
    }

    // バトル開始命令受取後の処理
    // ここでバトルが始まる
    private void StartBattleRecieved_Socket(Tallafen.Common.RoomModel.SlotInfo info, Coop_Model_Base model)
    {
        // Receivers enter InBattle the same way the broadcasting owner did in _WaitStartBattle.
        StartCoop(BattleController.State.InBattle);
    }

    // 切断されたことを受け取ったときの処理
    // そのプレイヤーを削除し、ダイアログ表示後に自動操作へ切り替える
    private void DisconnectRecieved_Socket(Tallafen.Common.RoomModel.SlotInfo info, Coop_Model_Base model)
    {
        // In PvP, a disconnect after the battle has ended only removes the player with no dialog,
        // and during the battle nothing more is done once IsDisConnect is set.
        if (IsPvp)
        {
            if (m_isBattleEnd)
            {
                Singleton<CoopManager>.I.DeletePlayer(info);
                return;
            }
            else
            {
                if (IsDisConnect)
                {
                    return;
                }
            }
        }
    
        // ポーズしている場合は書き変わってしまうのでここで記録
        var backup = beforeState;

        // The battle stays paused until the dialog closes; SetCoopPlayerAuto restores state from
        // beforeState only when beforeState is not Pause.
        beforeState = state;
        state = State.Pause;
        CoopManager.I.DeletePlayer(info);

        // A null info shows the generic other-player message; in coop the callback puts back the
        // saved beforeState before switching every unit to automatic control, so a battle that was
        // already paused resumes to the state held before that pause.
        if (info == null)
        {
            PopupDialog.I.OpenOk(Util.Translate("QUEST_MULTI_DISCONNECT_OTHER"), (PopupDialog.ButtonType bType) =>
            {
                if (IsCoop)
                {
                    beforeState = backup;
                    SetCoopPlayerAuto();
                }
                else if (IsPvp)
                {
                    beforeState = backup;
                    // 自動操作へ
                    SetPvpPlayerAuto();
                    IsDisConnect = true;
                }
            });
            return;
        }
        // Here beforeState is not restored, so after SetCoopPlayerAuto the battle resumes only if
        // it was running when the disconnect arrived.
        if (info.IsHost)
        {
            PopupDialog.I.OpenOk(Util.Translate("QUEST_MULTI_DISCONNECT_HOST"), (PopupDialog.ButtonType bType) =>
            {
                if (IsCoop)
                {
                    // 自動操作へ
                    SetCoopPlayerAuto();
                }
                else if (IsPvp)
                {
                    // 自動操作へ
                    SetPvpPlayerAuto();
                    IsDisConnect = true;
                }
            });
        }
        else
        {
            // The guest's user id is passed on, so only that guest's units change mode.
            PopupDialog.I.OpenOk(info.userInfo.nm + Util.Translate("QUEST_MULTI_DISCONNECT_GUEST"), (PopupDialog.ButtonType bType) =>
            {
                if (IsCoop)
                {
                    SetCoopPlayerAuto(info.userInfo.id);

                }
                else if (IsPvp)
                {
                    SetPvpPlayerAuto(info.userInfo.id);
                    IsDisConnect = true;
                }
            });
        }
    }

    // ロビーにプレイヤーが来たときの処理
    // ロビーのプレイヤーリストを更新する
    private void RoomJoinRecieved_Socket(Tallafen.Common.RoomModel.SlotInfo info, Coop_Model_Base model)
    {
        if (info == null)
        {
            return;
        }

        if (info.userInfo == null)
        {
            return;
        }

        // Marks this user's join as received, inserting or overwriting the entry, then registers
        // the slot with CoopManager.
        if (m_ReceiveJoinPacket.ContainsKey(info.userInfo.id) == false)
        {
            m_ReceiveJoinPacket.Add(info.userInfo.id, true);
        }
        else
        {
            m_ReceiveJoinPacket[info.userInfo.id] = true;
        }

        CoopManager.I.RegistPlayer(info);
    }

    // ターンの情報を受け取ったときの処理
    private void TurnSyncReceived_Socket(Tallafen.Common.RoomModel.SlotInfo info, Coop_Model_Base model)
    {
        if(info == null)
        {
            return;
        }

        // ルームオーナーか、送信者がホストじゃなければ何もしない
        if(info.IsHost == false || IsOwner)
        {
            return;
        }

        // Only a turn-sync model updates m_turn; other model types are ignored.
        if(model is Coop_Model_Battle_Turn_Sync)
        {
            m_turn = ((Coop_Model_Battle_Turn_Sync)model).turn;
        }
    }

    // 敵の出現の情報を受け取ったときの処理
    private void EnemyAppearanceReceived_Packet(Tallafen.Common.RoomModel.SlotInfo info, Coop_Model_Base model)
    {
        if(info == null)
        {
            return;
        }

        // ルームオーナーか、送信者がホストじゃなければ何もしない
        if(info.IsHost == false || IsOwner)
        {
            return;
        }
        if(model is Coop_Model_Enemy_Appearance)
        {
            Coop_Model_Enemy_Appearance _model = (Coop_Model_Enemy_Appearance)model;
            // Recreates the host's enemy spawn on this client, using the ids and types chosen by
            // the host.
            Singleton<BattleController>.I.battleStats.CoopAppear(_model.e, _model.pos, _model.ids, _model.types);
        }
    }

    private void UnitsMoveToRecieved_Socket(Tallafen.Common.RoomModel.SlotInfo info, Coop_Model_Base model)
    {
        // Unlike the turn and info handlers, this one has no host check, so a move packet from any
        // player is applied.
        if(model is Coop_Model_Units_MoveTo)
        {
            Coop_Model_Units_MoveTo _model = (Coop_Model_Units_MoveTo)model;
            if(_model.uIds == null || _model.to == null)
            {
                return;
            }
            // Pairs are taken up to the shorter list; e.g. three ids with two targets moves only
            // the first two ids.
            int moveCount = Mathf.Min(_model.uIds.Count, _model.to.Count);
            foreach(var u in m_units)
            {
                if(u.inField == false)
                {
                    continue;
                }

                for(int i = 0; i < moveCount; ++i)
                {
                    // Units whose IsOriginal is true are left as they are; only the others follow
                    // the packet.
                    if(u.id == _model.uIds[i] && u.IsOriginal == false)
                    {
                        u.SetTargetPosSimple(_model.to[i], true);
                    }
                }
            }
        }
    }

    // バトルの情報の確認処理
    private void ReceiveBattleInfoSync(Tallafen.Common.RoomModel.SlotInfo info, Coop_Model_Base model)
    {
        if (info == null)
        {
            return;
        }

        // ルームオーナーか、送信者がホストじゃなければ何もしない
        if (info.IsHost == false || IsOwner)
        {
            return;
        }

        if (model is Coop_Model_Battle_Info_Sync)
        {
            var m = (Coop_Model_Battle_Info_Sync)model;

            // Once the battle has ended here, further info packets change nothing.
            if (m_isBattleEnd)
            {
                return;
            }
            // A None result leaves the battle running, since _SetBattleResult has no case for it.
            _SetBattleResult(m.resultState);

            // Only in-field units with hp above zero are checked; each one named in deadUnitIds
            // gets hp 0, is downed and is recorded in downUnitids.
            foreach(var _u in (from u in m_units where u.inField where (u.hp > 0) select u))
            {
                foreach(var _i in m.deadUnitIds)
                {
                    if(_u.id == _i)
                    {
                        _u.hp = 0;
                        _u.Down();
                        downUnitids.Add(_u.id);
                    }
                }
            }

        }
    }

    private void _SetBattleResult(Tallafen.Battle.JudgeResult hostResultState)
    {
        // The host's result is applied inverted: host Win starts LoseBattle, host Lose calls
        // WinBattle, and Draw sets m_isDraw before starting LoseBattle.
        switch (hostResultState)
        {
            case Tallafen.Battle.JudgeResult.Win:
                StartCoroutine(LoseBattle(false));
                break;
            case Tallafen.Battle.JudgeResult.Draw:
                m_isDraw = true;
                StartCoroutine(LoseBattle(false));
                break;
            case Tallafen.Battle.JudgeResult.Lose:
                WinBattle();
                break;

        }
    }

    // ソケットでエラーを受け取ったときの処理
    // 切断メッセージが何度も出ないように一度だけ処理する
    private void ConnectErrorRecieved()
    {
        if (IsDisConnect)
        {
            return;
        }
        IsDisConnect = true;

        // In coop the player continues under automatic control; in PvP the battle closes.
        PopupDialog.I.OpenOk(Util.Translate("QUEST_POPUP_DESC_MY_SOCKET_DISCONNECT"), (PopupDialog.ButtonType bType) =>
        {
            if (IsCoop)
            {
                SetCoopPlayerAuto();
            }
            else if (IsPvp)
            {
                Close(string.Empty, false);
            }
        });
    }

    ////////////////////////////////////
    // プレイヤーの操作を自動操作に変更
    ////////////////////////////////////
    private void SetCoopPlayerAuto(int userId = -1)
    {
        // With no user id on a non-owner client, this client takes over: m_IsForceOwner is set,
        // the BattleAI_Enemy found in m_battleAIs is switched to automatic, and turn syncing
        // stops.
        if (userId < 0 && IsOwner == false)
        {
            m_IsForceOwner = true;
            var ai = m_battleAIs.Find(p => p is BattleAI_Enemy) as BattleAI_Enemy;
            if(ai != null)
            {
                ai.SetAuto(true);
            }
            StopTurnSync();
        }

        // Without a user id every unit becomes PUPPET; with one, only an owner changes units whose
        // side is 4 and whose userId matches, to ORIGINAL while two or more players remain and to
        // PUPPET otherwise.
        foreach (var u in units)
        {
            if(userId < 0)
            {
                u.SetCoopMode(CoopObjectAbstract.CoopModeType.PUPPET);
            }
            else
            {
                if(u.side == 4 && u.userId == userId && (IsOwner == true))
                {
	                if (Singleton<CoopManager>.I.PlayerNum >= 2)
	                {
	                    u.SetCoopMode(CoopObjectAbstract.CoopModeType.ORIGINAL);
	                }
	                else
	                {
	                    u.SetCoopMode(CoopObjectAbstract.CoopModeType.PUPPET);
	                }
                }
            }
        }

        // Undoes the pause set in DisconnectRecieved_Socket; if beforeState is itself Pause, the
        // battle stays paused.
        if (beforeState != State.Pause && state == State.Pause)
        {
            state = beforeState;
        }
    }



    ////////////
    //debug関数//
    ////////////
    public void DebugAssultEnemies()
    {
        // Sends one Zako appearance entry with point parameter 4 through AssultEnemy at the
        // origin.
        Vector2 appearPos = new Vector2(0, 0);

        var enemies = new List<EnemyAppearanceData>();
        EnemyAppearanceData _enemy = new EnemyAppearanceData();
        _enemy.m_appearCond = AppearCondition.RemainingCrystals;
        _enemy.m_appearType = AppearType.Zako;
        _enemy.m_appearPointParam = 4;
        enemies.Add(_enemy);

        battleStats.AssultEnemy(enemies, appearPos);
    }

    public void DebugChangeEnemyAiToDominateCrystals()
    {
        EnemyAppearanceData _enemy = new EnemyAppearanceData();
        _enemy.m_appearPointCond = AppearPointCondition.DominateCrystals;
        _enemy.m_appearPointParam = 100;

        // The callback always returns true, so Handle runs its condition with no extra gate.
        battleStats.Handle(_enemy, () => { return true; });
    }

    public void DebugRecoverSkill()
    {
		// Calls RecoverSkill on every unit, in the field or not.
		Singleton<BattleController>.I.units.ForEach(u =>
		{
			u.RecoverSkill();
		});
    }

    public void DebugEpisode()
    {
        battleStats.DebugPlayEpisode();
    }

    public void DebugTimeup()
    {
        // Sets the turn counter from the time limit; e.g. timeLimit 60 gives (60 - 5) / 0.2 = 275.
        m_turn = Mathf.FloorToInt((m_battleData.timeLimit - 5) / 0.2f);
    }

    public void DebugDominateCrystal( BattleSide side )
    {
        // Runs across frames; see DebugDominateCrystalAsync.
        StartCoroutine(DebugDominateCrystalAsync(side));
    }

    public void DebugWin()
    {
        WinBattle();
    }

    public void DebugForceAppearEnemies()
    {
        battleStats.ForceEnemyAppearance();
    }

    public void DebugDamageAll(BattleSide side)
    {
        // The first in-field Own unit relays the damage; First throws when there is no such unit.
        var activeUnit = m_units.Where(u => u.inField).Where(u => u.battleSide == BattleSide.Own).First();
        var che = m_units.Where(u=>u.inField).Where(u => u.battleSide == side).ToList();

        foreach (var u in che)
        {
            int dmg;
            // Outside PvP the damage is hp - 1, in PvP 2 * hp - 1; e.g. hp 100 gives 99 or 199.
            if (Singleton<BattleController>.I.IsPvp == false)
            {
                dmg = u.hp - 1;
            }
            else
            {
                dmg = 2 * u.hp - 1;
            }

            // Damage is relayed to the other players first, then applied locally; when Damage
            // returns true the unit is downed and its death relayed.
            activeUnit.RelayDamage(u, dmg, false);
            if (u.Damage(dmg, -1, BattleSide.Neutral))
            {
                DownUnit(u);
                u.RelayDead();
            }
        }
    }

    public void DebugKillAll(BattleSide side)
    {
        var activeUnit = m_units.Where(u=>u.inField).Where(u=>u.battleSide == BattleSide.Own).First();
        var che = m_units.Where(u => u.inField).Where(u => u.battleSide == side).ToList();

        foreach (var u in che)
        {
            // Uses the same relay-then-apply order as DebugDamageAll, with 99999 damage.
            int dmg = 99999;
            activeUnit.RelayDamage(u, dmg, false);
            if (u.Damage(dmg, -1, BattleSide.Neutral))
            {
                DownUnit(u);
                u.RelayDead();
            }
        }
    }

    public void DebugKill(BattleSide side)
    {
        // The target is the first in-field unit of side and the attacker the first in-field unit
        // of any other side; both must exist.
        var che = m_units.Where(_u=>_u.inField).Where(_u => _u.battleSide == side).First();
        var activeUnit = m_units.Where(_u=>_u.inField).Where(_u => _u.battleSide != side).First();

        activeUnit.RelayDamage(che, 99999, false);
        if (che.Damage(99999, -1, BattleSide.Neutral))
        {
            DownUnit(che);
            che.RelayDead();
        }
    }

    public void DebugAppearBoss()
    {
        Vector2 appearPos = new Vector2(0, 0);
        EnemyAppearanceData _enemy = new EnemyAppearanceData();
        _enemy.m_appearCond = AppearCondition.RemainingCrystals;
        _enemy.m_appearType = AppearType.Boss;
        _enemy.m_appearPointParam = 1;

        // The boss appears at the origin with an empty list of extra appearance entries.
        battleStats.AppearBoss(_enemy, appearPos, new List<EnemyAppearanceData>());
    }

    public void DebugCombine( BattleSide side )
    {
        var che = units.FindAll( _u => 
            _u.inField 
            && _u.battleSide == side
        );

        // Needs at least five in-field units of side; the first five go to the combiner's lottery.
        var list抽選キャラクターリスト = Singleton<Tallafen.Battle.UnitCombiner>.I.Lottery(new List<Unit>(){che[0],che[1],che[2],che[3],che[4]});
        var parameter = new Tallafen.Battle.CombineParameter();
        {
            parameter.lotteryUnit = list抽選キャラクターリスト;
            parameter.pos = list抽選キャラクターリスト.targetUnit.pos;
            // The cut-in plays only when the combining side is Own.
            parameter.isCutin = side == BattleSide.Own;
        }

        var info = Tallafen.Battle.CombineFactory.Create(parameter, this.gameObject );
        info.Execute();
    }

    public void DebugWholeEffect()
    {
        Future future = new Future();
        // The start callback only marks the future completed.
        future.action = () => {
            future.completed = true;
        };

        // The x offset is the world x of the UI camera's bottom-left screen corner; y stays 0.
        Vector3 offsetY = new Vector2(cameraUI.ScreenToWorldPoint(new Vector3( 0,0,0)).x,0);

        // Queues an own-unit appear effect for m_units[0] that may start only while the battle has
        // not ended.
        var parameter = new WholeEffectManager.Parameter()
        {
            type = WholeEffectManager.Type.OwmUnitAppear,
            unit = m_units[0],
            offset = offsetY,
            checkCanStart = () => !m_isBattleEnd,
            onstart = future,
            oncomplete = () =>
            {
            }
        };

        wholeEffectManager.PlayQueue(parameter);
    }

    IEnumerator DebugDominateCrystalAsync( BattleSide side )
    {
        foreach (var _c in crystals)
        {
            // Takes one crystal per frame.
            _c.DebugDominate(side);
            yield return 0;
        }
    }

    public void DebugAddCombineGauge()
    {
        // Fills the combine gauge without animation.
        uiMain.BattleUICombineGauge.GaugeMaxWithoutAnim();
    }

    public void DebugShowCharaParameters()
    {
        // A static flag, so it holds across BattleController instances.
        BattleController.useScouter = true;
    }
    public void DebugHideCharaParameters()
    {
        BattleController.useScouter = false;
    }
}
