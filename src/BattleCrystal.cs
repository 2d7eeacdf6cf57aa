/*
 * Runs a capturable crystal. Init sets its HP and loads its side's base data. Damage lowers HP,
 * scaled by a per-side rate shared by every crystal, and at zero hands the crystal to the attacker
 * through ChangeSideFast, which refills HP and reloads base data for the new side. ExecuteTurn
 * heals friendly units and hits opposing units on turn intervals. UpdateRing shows the HP share on
 * the ring after each change.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Battle;

/// <summary>
/// 設置水晶. 攻撃されて HP が 0 になると攻撃した側の陣営になり, 範囲内の味方を回復し, 相手を攻撃する.
/// </summary>
public class BattleCrystal : BattleObject
{
	/// <summary>陣営ごとの水晶への被ダメージ率 (%). 合体スキルが変える.</summary>
	private static Dictionary<BattleSide, XorInt> s_damageRateMap = new Dictionary<BattleSide, XorInt>();

	/// <summary>
	/// Init sets both to the same max; later code here reads only m_maxHp.
	/// </summary>
	public XorInt m_maxHpBase = 100;
	public XorInt m_maxHp = 100;
	/// <summary>
	/// Capped at m_maxHp in Init and by ChangeSideFast, and floored at 0 by Damage.
	/// </summary>
	private XorInt m_hp = 100;

	[SerializeField]
	private DominateRing m_dominateRing;
	/// <summary>陣営ごとのスティック攻撃力の上昇率. アイテムが足す.</summary>
	private Dictionary<BattleSide, float> m_stickAttackRateMap = new Dictionary<BattleSide, float>();
	/// <summary>今の陣営の水晶の基本値 (回復 r, rInt, rRange と攻撃 atk, atkInt, atkRange. 間隔はターン, 0 はしない).</summary>
	private BattleData.CrystalBaseData m_baseData;

	public int CoopObjId;
	/// <summary>
	/// Created lazily by CoopComponent; it stays null until that getter is read.
	/// </summary>
	private Tallafen.Battle.Coop.CoopObject_Crystal m_CoopComponent;

	public XorInt hp
	{
		get { return m_hp; }
		set { m_hp = value; }
	}

	public DominateRing dominateRing
	{
		get
		{
			// Looks up a child ring once and caches it; it may stay null, which UpdateRing checks.
			if (m_dominateRing == null)
			{
				m_dominateRing = GetComponentInChildren<DominateRing>();
			}
			return m_dominateRing;
		}
	}

	public Tallafen.Battle.Coop.CoopObject_Crystal CoopComponent
	{
		get
		{
			if (m_CoopComponent == null)
			{
				// The new object is a sibling of the crystal under the same parent, not a child,
				// so it survives changes to the crystal's own hierarchy.
				var go = new GameObject("Coop_" + gameObject.name);
				go.transform.parent = transform.parent;
				m_CoopComponent = go.AddComponent<Tallafen.Battle.Coop.CoopObject_Crystal>();
			}
			return m_CoopComponent;
		}
	}

	/// <summary>
	/// 配置データから初期化する.
	/// </summary>
	public void Init(int id, BattleData.CrystalData data, BattleData.CrystalBaseData baseData, Vector2 pos)
	{
		m_id = id;
		m_objectType = ObjectType.Crystal;
		side = data.side;
		m_collisionSize = 1f;
		this.pos = nextPos = pos;
		// Base data wins, then placement data, then 100: base maxHp 0 and placement maxHp 150
		// gives 150, and both 0 gives 100.
		int max = baseData != null && baseData.maxHp > 0 ? baseData.maxHp : (data.maxHp > 0 ? data.maxHp : 100);
		m_maxHpBase = max;
		m_maxHp = max;
		// A missing or zero hp starts full, and a larger one is capped: hp 200 with max 150 gives
		// 150.
		m_hp = data.hp > 0 ? Mathf.Min(data.hp, max) : max;
		// Must run before TargetUnits is used, because it sets sqrRecoveryRange.
		SetBaseData(baseData);
		transform.position = new Vector3(pos.x, 0f, pos.y);
		inField = true;
	}

	public void StartBattle()
	{
		inField = true;
		UpdateRing();
	}

	public override bool IsActive()
	{
		return inField;
	}

	/// <summary>
	/// 範囲内にいる side の駒.
	/// </summary>
	public List<Unit> TargetUnits(BattleSide side)
	{
		// side may combine several sides, so membership goes through Contains; the range test is
		// strict, so a unit exactly at rRange is left out.
		return battleController.units
			.Where(u => u.inField && side.Contains(u.battleSide))
			.Where(u => (u.pos - pos).sqrMagnitude < sqrRecoveryRange)
			.ToList();
	}

	/// <summary>
	/// 攻撃を受ける. HP が 0 になったら攻撃側の陣営になり true.
	/// </summary>
	public override bool Damage(float damage, int currentHp = -1, BattleSide attackSide = default(BattleSide))
	{
		// Hits while off the field or from the crystal's own side change nothing.
		if (!inField || attackSide == battleSide)
		{
			return false;
		}
		XorInt rate;
		if (s_damageRateMap.TryGetValue(attackSide, out rate))
		{
			// The rate is a percent: rate 50 turns 30 damage into 15; with no entry for the side
			// the damage is unchanged.
			damage = damage * (int)rate / 100f;
		}
		// A caller-given currentHp of 0 or more replaces the HP outright; otherwise damage is
		// rounded up (12.5 takes 13) and HP never drops below 0.
		m_hp = currentHp >= 0 ? currentHp : Mathf.Max(0, (int)m_hp - Mathf.CeilToInt(damage));
		var stats = battleController.battleStats.GetCrystalStats(id);
		stats.hp = m_hp;
		// A Neutral attacker can bring HP to 0 without capturing; the crystal then stays at 0 and
		// only the ring updates.
		if ((int)m_hp <= 0 && attackSide != BattleSide.Neutral)
		{
			// Attackers on the own or partner side capture for Own; every other attacker captures
			// for Enemy.
			ChangeSideFast(BattleObject.SameSide(attackSide) == BattleSide.Own_And_Partner ? BattleSide.Own : BattleSide.Enemy);
			if (battleSide == BattleSide.Own)
			{
				battleController.m_lastDominatedCrystal = this;
			}
			// No UpdateRing here, since ChangeSideFast already redrew the ring.
			return true;
		}
		UpdateRing();
		return false;
	}

	/// <summary>
	/// 演出なしで陣営を変える. HP は最大まで戻る.
	/// </summary>
	public void ChangeSideFast(BattleSide newSide)
	{
		side = (int)newSide;
		m_hp = m_maxHp;
		var stats = battleController.battleStats.GetCrystalStats(id);
		stats.battleSide = newSide;
		stats.hp = m_hp;
		// If no base data matches the new side, SetBaseData uses an all-default record, so the
		// crystal then neither heals nor attacks.
		SetBaseData(battleController.battleData.crystalBaseDatas.FirstOrDefault(b => b.side == side));
		UpdateRing();
	}

	private void SetBaseData(BattleData.CrystalBaseData baseData)
	{
		m_baseData = baseData ?? new BattleData.CrystalBaseData();
		// Kept squared so range checks compare against sqrMagnitude without a square root.
		sqrRecoveryRange = m_baseData.rRange * m_baseData.rRange;
	}

	/// <summary>
	/// rInt ターンごとに rRange 内の同じ陣営の駒を r 回復し, atkInt ターンごとに atkRange 内の相手の駒を
	/// atk (陣営のスティック攻撃力の上昇率だけ上げる) で攻撃する.
	/// </summary>
	public override void ExecuteTurn(ref HashSet<int> inActionUnitIds)
	{
		// Neutral crystals never act, even while on the field.
		if (!inField || battleSide == BattleSide.Neutral)
		{
			return;
		}
		int turn = battleController.turn;
		// Heals on turns divisible by rInt: rInt 3 heals on turns 0, 3, 6 and so on.
		if (m_baseData.r > 0 && m_baseData.rInt > 0 && turn % (int)m_baseData.rInt == 0)
		{
			// Only units below max HP are healed.
			foreach (var u in TargetUnits(BattleObject.SameSide(battleSide)).Where(u => (int)u.hp < (int)u.maxHp))
			{
				u.Recovery((int)m_baseData.r);
				Util.Log("{0} recovery {1} hp {2}", name, u.name, (int)u.hp);
			}
		}
		if (m_baseData.atk > 0 && m_baseData.atkInt > 0 && turn % (int)m_baseData.atkInt == 0)
		{
			float rate;
			m_stickAttackRateMap.TryGetValue(battleSide, out rate);
			// A missing rate counts as 0; atk 10 with rate 0.25 gives floor(12.5) = 12.
			int attackStick = Mathf.FloorToInt(m_baseData.atk * (1f + rate));
			var other = BattleObject.OtherSide(battleSide);
			// The targets are copied into a list before any damage is dealt, so units downed in
			// this loop don't change the set being walked.
			foreach (var u in battleController.units.Where(u => u.inField && other.Contains(u.battleSide) && (u.pos - pos).sqrMagnitude < m_baseData.atkRange * m_baseData.atkRange).ToList())
			{
				// A true result from Damage marks the unit as down, so its id is recorded and its
				// death is relayed.
				if (u.Damage(u.CalcDamage(attackStick), -1, battleSide))
				{
					battleController.downUnitids.Add(u.id);
					u.RelayDead();
				}
				Util.Log("{0} attack {1} hp {2}", name, u.name, (int)u.hp);
			}
		}
	}

	public void AddStickAttackRateMap(BattleSide side, float value)
	{
		float v;
		m_stickAttackRateMap.TryGetValue(side, out v);
		// Values add up per side: adding 0.1 twice leaves 0.2.
		m_stickAttackRateMap[side] = v + value;
	}

	public static void SetDamageRateMap(BattleSide side, XorInt rate)
	{
		// Static, so the rate applies to every crystal, and a later call for the same side
		// replaces the earlier one.
		s_damageRateMap[side] = rate;
	}

	public void DebugDominate(BattleSide newSide)
	{
		ChangeSideFast(newSide);
	}

	private void UpdateRing()
	{
		if (dominateRing == null)
		{
			return;
		}
		// HP share in 0..1, with 0 when max HP is 0: 25 of 100 gives 0.25.
		float v = (int)m_maxHp > 0 ? (float)(int)m_hp / (int)m_maxHp : 0f;
		// The two ring values are swapped by side: with v 0.25, Own passes (0.25, 0.75) and any
		// other side passes (0.75, 0.25).
		dominateRing.SetRingValue(battleSide, battleSide == BattleSide.Own ? v : 1f - v, battleSide == BattleSide.Own ? 1f - v : v);
	}
}
