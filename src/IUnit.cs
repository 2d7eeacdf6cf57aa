/*
 * Exposes the unit members that effects, models and matchup code use: its identity, type, state,
 * transforms, current targets, range and hit checks, damage hooks and sound playback.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 攻撃エフェクト, ユニットモデル, 相性計算から見たユニット. Unit が実装する.
/// </summary>
public interface IUnit
{
	int id { get; }
	int side { get; }
	Unit.Type type { get; }
	Unit.Type forceWinType { get; }
	UnitModelBoneType boneType { get; }
	Unit.State state { get; }
	Transform model { get; }
	Transform effect { get; }
	GameObject daiDamage { get; }
	Tallafen.Battle.WeakEffect weakDamage { get; }
	BattleObject targetObject { get; }
	List<BattleObject> currentBattleTargets { get; }

	Vector2 GetPos();
	float GetSqrRange();
	bool IsAttackable(BattleObject targetObject, float sqrDistance = 0);
	bool GuardDamage();
	void HitDamage(BattleObject targetObject);
	void ResetDamage(Unit targetUnit);
	void PlaySE(AudioClip audioClip);
	void StopSE();
}
