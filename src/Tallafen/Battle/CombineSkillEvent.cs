/*
 * Implements the per-skill behaviour that CombineSkill forwards to. Each CombineSkillEvent_
 * subclass overrides base hooks that otherwise do nothing, and the base CheckDamage lets every hit
 * through. OnInit stores the owning unit. OnEnter reads numbers from its combineSkillData, scaled
 * by combineUnitNum, and builds UnitStatus.Item objects tagged with the skill id and type. OnTurn,
 * OnAdd and DoDamage then apply or refresh those items, and OnExit removes them. Subclasses keep
 * target lists created in OnEnter, so OnEnter must precede OnTurn, OnAdd and OnExit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Battle
{
    /// <summary>
    /// コンバインスキルの効果を格納するクラス.
    /// </summary>
    public class CombineSkillEvent : ICloneable
    {
        /// <summary>
        /// バトルコントローラ.
        /// </summary>
        private BattleController m_battleController;

        /// <summary>
        /// ターゲットユニット.
        /// </summary>
        protected Unit m_TargetUnit;

        /// <summary>
        /// コンバインスキルのパラメータ.
        /// </summary>
        protected float m_Param;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public CombineSkillEvent()
        {
        }

        /// <summary>
        /// Copies no fields from that, so the new object's m_TargetUnit and m_Param stay at their
        /// defaults.
        /// </summary>
        public CombineSkillEvent(CombineSkillEvent that)
        {
        }
 
        /// <summary>
        /// バトルコントローラプロパティ.
        /// </summary>
        public BattleController battleController
        {
            get
            {
                // The scene search runs only until a controller is cached. If no object named
                // BattleController exists, GameObject.Find returns null and the GetComponent call
                // throws NullReferenceException.
                if (m_battleController == null)
                {
                    m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
                }
                return m_battleController;
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        public virtual void OnInit(Unit u)
        {
            // Every subclass reads the owner through m_TargetUnit, so this must run before
            // OnEnter. CombineSkill.OnInit guarantees that order.
            m_TargetUnit = u;
        }

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>
        /// 毎ターン処理.
        /// </summary>
        public virtual void OnTurn()
        {
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public virtual void OnExit()
        {
        }

        /// <summary>
        /// ユニットが追加された時の処理.
        /// </summary>
        public virtual void OnAdd(Unit unit)
        {
        }

        /// <summary>
        /// チェック.
        /// </summary>
        public virtual bool CheckDamage(Unit target)
        {
            // The default lets every hit proceed to DoDamage. Only subclasses that override it
            // filter hits.
            return true;
        }

        /// <summary>
        /// ダメージ処理.
        /// </summary>
        public virtual void DoDamage(Unit target)
        {
        }

        /// <summary>
        /// 複製.
        /// </summary>
        public virtual object Clone()
        {
            // Always yields a base-class instance, even when called on a subclass.
            return new CombineSkillEvent(this);
        }
    }

    /// <summary>
    /// 攻撃力低下スキル.
    /// </summary>
    public class CombineSkillEvent_AtkDown : CombineSkillEvent
    {
        /// <summary>
        /// ステータス更新対象ユニット.
        /// </summary>
        private List<Unit> m_TargetUnits;

        /// <summary>
        /// ステータスアイテム.
        /// </summary>
        private UnitStatus.Item m_StatusItem;

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {

            // リセットを掛けるのでConbineParamのId
            int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
            // The skill id and type are stored in the status item so that RemoveStatus can later
            // find the same entry.
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;

            // ステータスを付与 
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);
            // The strength comes from the first numeric parameter evaluated at the owner's
            // combineUnitNum, so more combined units can give a different value.
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                               UnitStatus.StatusType.Attack,
                                               UnitStatus.EffectType.DOWN,
                                               m_Param, skillId, type,
                                               CombineSkill.EffectType.ATK_DOWN);

            var target = m_TargetUnit.combineSkillData.ConditionGolem;
            switch (target)
            {
                // ALL targets every unit whose battleSide contains a side that OtherSide returns
                // for the owner.
                case CombineSkillData.ConditionGolemType.ALL:
                    m_TargetUnits = (
                        battleController.units
                        .Where(u => BattleSideHelper.Contains(u.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide)))
                        .ToList()
                    );
                    break;
                default:
                    // Otherwise the condition value is compared numerically with each unit's type,
                    // so ConditionGolemType and Unit.Type must share numbering for a match.
                    var isType = (CombineSkillData.ConditionGolemType)m_TargetUnit.combineSkillData.ConditionGolem;
                    m_TargetUnits = (
                        battleController.units
                        .Where(u => BattleSideHelper.Contains(u.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide)))
                        .Where(u => (int)u.type == (int)isType)
                        .ToList()
                    );
                    break;
            }

            // The same item object goes to every target, and OnExit removes it by that reference.
            foreach (var t in m_TargetUnits)
            {
                t.SetStatus(m_StatusItem);
            }
        }

        /// <summary>
        /// ユニットが追加された時の処理.
        /// </summary>
        public override void OnAdd(Unit unit)
        {

            // ステータスアイテムが有効か.
            if (m_StatusItem != null)
            {
                // The m_StatusItem check skips units added before OnEnter created the item.
                var bo = false;
                // 対象がオール.
                switch ((CombineSkillData.ConditionGolemType)m_TargetUnit.combineSkillData.ConditionGolem)
                {
                    // With ALL, bo becomes true for any unit of an opposing side added later, so
                    // it receives the attack-down.
                    case CombineSkillData.ConditionGolemType.ALL:
                        bo = BattleSideHelper.Contains(unit.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide));
                        break;
                    default:
                        var isType = (int)m_TargetUnit.combineSkillData.ConditionGolem;
                        var isSameTeam = (BattleSideHelper.Contains(unit.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide)));
                        // isSameTeam is true when the new unit is on an opposing side, and
                        // isSameType when its type number equals the condition value.
                        var isSameType = ((int)unit.type == isType);
                        bo = (isSameTeam && isSameType);
                        break;
                }
                // コンバインしているチーム
                if (bo)
                {
                    // Late units join m_TargetUnits so that OnExit also removes the item from
                    // them.
                    m_TargetUnits.Add(unit);
                    unit.SetStatus(m_StatusItem);
                }
            }
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
            // Null entries are skipped, and a MissingReferenceException from a destroyed unit is
            // swallowed so the loop still reaches the remaining units.
            foreach (var unit in m_TargetUnits)
            {
                if (unit == null)
                {
                    continue;
                }
                try
                {
                    unit.RemoveStatus(m_StatusItem);
                }
                catch (MissingReferenceException)
                {
                }
            }
        }

    }

    /// <summary>
    /// 攻撃力上昇スキル.
    /// </summary>
    public class CombineSkillEvent_AtkUp : CombineSkillEvent
    {
        /// <summary>
        /// ステータス更新対象ユニット.
        /// </summary>
        private List<Unit> m_TargetUnits;

        /// <summary>
        /// ステータスアイテム.
        /// </summary>
        private UnitStatus.Item m_StatusItem;

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {

            // リセットを掛けるのでConbineParamのId
        	int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
        	CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;

            // ステータスを付与 
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                               UnitStatus.StatusType.Attack,
                                               UnitStatus.EffectType.UP,
                                               m_Param, skillId, type,
                                               CombineSkill.EffectType.ATK_UP);

			var target = m_TargetUnit.combineSkillData.ConditionGolem;
			switch (target)
			{
				// Unlike the attack-down skill, targets here need exactly the owner's battleSide,
				// and there is no OnAdd override, so units added after OnEnter never get the buff.
				case CombineSkillData.ConditionGolemType.ALL:
		            m_TargetUnits = (
		                battleController.units
		                .Where(u => u.battleSide == m_TargetUnit.battleSide)
		                .ToList()
		            );
					break;
				default:
					var isType = (CombineSkillData.ConditionGolemType)m_TargetUnit.combineSkillData.ConditionGolem;
					m_TargetUnits = (
						battleController.units
						.Where(u => u.battleSide == m_TargetUnit.battleSide)
						.Where(u => (int)u.type == (int)isType)
						.ToList()
					);
					break;
			}

            foreach (var t in m_TargetUnits)
            {
                t.SetStatus(m_StatusItem);
            }
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
            // Same cleanup as the attack-down skill: skip nulls and ignore destroyed units.
            foreach (var unit in m_TargetUnits)
            {
                if (unit == null)
                {
                    continue;
                }
                try
                {
                    unit.RemoveStatus(m_StatusItem);
                }
                catch (MissingReferenceException)
                {
                }
            }
        }
    }

    /// <summary>
    /// ベストエクスペリエンススキル.
    /// </summary>
    public class CombineSkillEvent_BestExperience : CombineSkillEvent
    {
        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
        }
    }

    /// <summary>
    /// いのちのうぶ声スキル.
    /// </summary>
    public class CombineSkillEvent_BlinkOfLife : CombineSkillEvent
    {
        /// <summary>
        /// 招致が発動する閾値.
        /// </summary>
        private const float INVOCATION_THRESHOLD = 0.2f;

        /// <summary>
        /// ステータス更新対象ユニット.
        /// </summary>
        private List<Unit> m_TargetUnits;

        /// <summary>
        /// ステータスアイテム.
        /// </summary>
        private UnitStatus.Item m_StatusItem;

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {
            // リセットを掛けるのでConbineParamのId
            int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;

            // ステータスを付与
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                               UnitStatus.StatusType.Attack,
                                               UnitStatus.EffectType.UP,
                                               m_Param, skillId, type,
                                               CombineSkill.EffectType.ATK_UP);
            
            // The list starts empty because targets are chosen turn by turn in OnTurn.
            m_TargetUnits = new List<Unit>();
        }

        /// <summary>
        /// 毎ターン処理.
        /// </summary>
        public override void OnTurn()
        {
            // Every unit on the owner's side is re-evaluated each turn, and the list records who
            // currently holds the buff so SetStatus runs at most once per unit.
            var allUnits = battleController.units.Where(u => u.battleSide == m_TargetUnit.battleSide).ToList();
            foreach (var u in allUnits)
            {
                // HPが閾値を上回っている or フィールドに出ていない
                if (!u.inField
                    || (float)u.hp / (float)u.maxHp > INVOCATION_THRESHOLD)
                {
                    // 除去対象に入っているか
                    if (m_TargetUnits.Contains(u))
                    {
                        // Leaving the field or healing above the threshold removes the buff and
                        // drops the unit from the list.
                        u.RemoveStatus(m_StatusItem);
                        m_TargetUnits.Remove(u);
                    }
                }
                else if (!m_TargetUnits.Contains(u))
                {
                    u.SetStatus(m_StatusItem);
                    m_TargetUnits.Add(u);
                }
            }
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
            foreach (var unit in m_TargetUnits)
            {
                if (unit == null)
                {
                    continue;
                }
                try
                {
                    unit.RemoveStatus(m_StatusItem);
                }
                catch (MissingReferenceException)
                {
                }
            }
            // Clearing lets a later OnTurn start from an empty list.
            m_TargetUnits.Clear();
        }

    }

    /// <summary>
    /// 聖王国への支配力低下スキル.
    /// </summary>
    public class CombineSkillEvent_DominateDown : CombineSkillEvent
    {
        /// <summary>
        /// ステータス更新対象ユニット.
        /// </summary>
        private List<Unit> m_TargetUnits;

        /// <summary>
        /// ステータスアイテム.
        /// </summary>
        private UnitStatus.Item m_StatusItem;

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {
            // m_Param is read first because the status item below is built from it.
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);

            // リセットを掛けるのでConbineParamのId
            int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;

            // ステータスを付与
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                               UnitStatus.StatusType.DefenseToCrystal,
                                               UnitStatus.EffectType.UP,
                                               m_Param, skillId, type,
                                               CombineSkill.EffectType.NONE);
            
            // All units of exactly the owner's side receive the DefenseToCrystal item once, at
            // start.
            m_TargetUnits = (
                battleController.units
                .Where(u => u.battleSide == m_TargetUnit.battleSide)
                .ToList()
            );            

            // After each SetStatus, the unit's combined DefenseToCrystal value is read, and the
            // highest one seen becomes defRate. It starts at 1, so values at or below 1 leave it
            // unchanged.
            float defRate = 1f;
            foreach(var u in m_TargetUnits)
            {
                u.SetStatus(m_StatusItem);
                float defenseToCrystal = u.GetUnitStatus().GetValue(UnitStatus.StatusType.DefenseToCrystal);
                if (defenseToCrystal > defRate)
                {
                    defRate = defenseToCrystal;
                }
            }

            // 聖王国側の支配力を下げる.
            float dam = (1f - (defRate - 1f)) * 100f;
            // dam maps the rate to a percentage: defRate 1.3 gives (1 - 0.3) × 100 = 70, defRate 1
            // gives 100 and defRate 2 gives 0. RoundToInt turns 69.99 into 70.
            XorInt d = (XorInt)Mathf.RoundToInt(dam);
            // The owner's side is written into the crystal damage-rate map, which OnExit resets to
            // 100.
            BattleCrystal.SetDamageRateMap(m_TargetUnit.battleSide, d);
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
            foreach (var unit in m_TargetUnits)
            {
                if (unit == null)
                {
                    continue;
                }
                try
                {
                    unit.RemoveStatus(m_StatusItem);
                }
                catch (MissingReferenceException)
                {
                }
                unit.RemoveStatus(m_StatusItem);
            }
            // Writes back 100, the same value dam gives when no unit's rate exceeds 1.
            BattleCrystal.SetDamageRateMap(m_TargetUnit.battleSide, (XorInt)100);
        }
    }

    /// <summary>
    /// 聖王国への攻撃力上昇スキル.
    /// </summary>
    public class CombineSkillEvent_DominateUp : CombineSkillEvent
    {
        /// <summary>
        /// ステータス更新対象ユニット.
        /// </summary>
        private List<Unit> m_TargetUnits;

        /// <summary>
        /// ステータスアイテム.
        /// </summary>
        private UnitStatus.Item m_StatusItem;

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {
            // リセットを掛けるのでConbineParamのId
        	int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
        	CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;            

            // ステータスを付与
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                               UnitStatus.StatusType.AttackToCrystal,
                                               UnitStatus.EffectType.UP,
                                               m_Param, skillId, type,
                                               CombineSkill.EffectType.ATK_UP);
            // Targets are fixed at start to units of exactly the owner's side. No later refresh
            // adds newcomers.
            m_TargetUnits = (
                battleController.units
                .Where(u => u.battleSide == m_TargetUnit.battleSide)
                .ToList()
            );

            // Each target gets the same AttackToCrystal item, which OnExit removes by reference.
            foreach (var t in m_TargetUnits)
            {
                t.SetStatus(m_StatusItem);
            }
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
            foreach (var unit in m_TargetUnits)
            {
                if (unit == null)
                {
                    continue;
                }
                try
                {
                    unit.RemoveStatus(m_StatusItem);
                }
                catch (MissingReferenceException)
                {
                }
            }
        }
    }

    /// <summary>
    /// 強襲指令スキル.
    /// </summary>
    public class CombineSkillEvent_ForcingAI : CombineSkillEvent
    {
        /// <summary>
        /// ターゲットユニットが使用するエフェクト.
        /// </summary>
        private GameObject m_effect;

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {
            // パラメータ 1 : 攻撃力上昇値.
            float atkUp = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);

            // パラメータ 2 : 体力減少値.
            float hpDown = m_TargetUnit.combineSkillData.CombineNumParamaters[ 1 ].GetValue(m_TargetUnit.combineUnitNum);

            // リセットを掛けるのでConbineParamのId
            int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
            // Two numeric parameters are used: index 0 for the attack item and index 1 for the HP
            // item, both evaluated at combineUnitNum.
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;

            // ステータスアイテム1(攻撃力).
            var item1 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                            UnitStatus.StatusType.Attack,
                                            UnitStatus.EffectType.UP,
                                            atkUp, skillId, type,
                                            CombineSkill.EffectType.NONE);

            // ステータスアイテム2(ＨＰ).
            var item2 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                            UnitStatus.StatusType.Hp,
                                            UnitStatus.EffectType.DOWN,
                                            hpDown, skillId, type,
                                            CombineSkill.EffectType.NONE);

            // AIの自動発射を止める.
            if (m_TargetUnit.battleSide == battleController.battleData.ownSide)
            {
                // Only for the side given by battleData.ownSide: the first AI with that side has
                // this unit's AI set to null. First throws InvalidOperationException if no AI has
                // that side.
                var ai = battleController.battleAIs
                    .Where(a => a.Side == m_TargetUnit.battleSide).First();
                ai.SetUnitAI(m_TargetUnit, null);
            }

            // MaxHpを調整してからHp、株攻撃力の順にステータス変更する.
            float mul = (float)Math.Pow(0.5, (double)m_TargetUnit.combineMaterialNum);
            // The HP change is maxHpBase × mul × (item2.Value - 1), floored. With maxHpBase 1000,
            // mul 0.25 and Value 0.8, that is -50. FloorToInt rounds -49.5 down to -50.
            int plHp = Mathf.FloorToInt((int)m_TargetUnit.maxHpBase * mul * (item2.Value - 1));
            m_TargetUnit.maxHp = (XorInt)((int)m_TargetUnit.maxHp + plHp);
            // hp and maxHp shift by the same amount, so the gap between them is kept before the
            // status items are applied.
            m_TargetUnit.hp = (XorInt)((int)m_TargetUnit.hp + plHp);
            m_TargetUnit.SetStatus(item2);
            m_TargetUnit.SetStatus(item1);
            // The effect path includes combineUnitNum, so 3 selects the 3_kyousenshi_fx resource.
            Util.GetResourceGameObject(ref m_effect, string.Format("CombineSkill/kyousennshi/{0}_kyousenshi_fx", m_TargetUnit.combineUnitNum), true);
            // Parenting the effect under the unit's effect transform makes it follow the unit,
            // offset one unit up on the local Y axis.
            m_effect.transform.parent = m_TargetUnit.effect;
            TransformWrapper.SetLocalPosition(m_effect.transform, 0, 1, 0);
            m_effect.SetActive(true);
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
            // Only hides the effect. The HP change, the status items and the AI change made in
            // OnEnter stay in place here.
            m_effect.SetActive(false);
        }

    }

    /// <summary>
    /// フリーズアタックスキル.
    /// </summary>
    public class CombineSkillEvent_FreezeAttack : CombineSkillEvent
    {
        /// <summary>
        /// ステータスアイテム.
        /// </summary>
        private UnitStatus.Item m_statusItem;

        /// <summary>
        /// 凍結情報が持続する時間.
        /// </summary>
        private float m_duration;

        /// <summary>
        /// 凍結時SE.
        /// </summary>
        private AudioClip m_freezeSound;

        /// <summary>
        /// Reads the freeze chance and duration and builds the Stop item handed to each freeze. Its
        /// value is 0 because the bad-status parameters carry the effect.
        /// </summary>
        public override void OnEnter()
        {
            // 確率値.
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);

            // 凍結持続時間.
            m_duration = m_TargetUnit.combineSkillData.CombineNumParamaters[ 1 ].GetValue(m_TargetUnit.combineUnitNum);

            // リセットを掛けるのでConbineParamのId
            int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;

            // ステータスアイテム.
            m_statusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                               UnitStatus.StatusType.Stop,
                                               UnitStatus.EffectType.DOWN,
                                               0, skillId, type,
                                               CombineSkill.EffectType.NONE);
            m_freezeSound = App.GetSoundAudioClip(209);
        }

        public override bool CheckDamage(Unit target)
        {
            // An already frozen target is skipped, so a freeze is never restarted while one is
            // running.
            if (target.IsFreeze)
            {
                return false;
            }

            // Range with int arguments excludes the maximum, so dice is 0 to 9999.
            int dice = UnityEngine.Random.Range(0, 10000);

            // The roll succeeds when dice is below m_Param × 10000, floored. With m_Param 0.25,
            // the limit is 2500, so 2500 of 10000 outcomes freeze (25%). Values of 1 or more
            // always succeed, and 0 or less never do.
            if (Mathf.FloorToInt(m_Param * 10000) <= dice)
            {
                return false;
            }
            return true;
        }

        public override void DoDamage(Unit target)
        {
            // The bad status is started through BattleController with the owner as attacker and
            // the duration read in OnEnter.
            var param = new UnitStatus.BadStatusParam();
            param.type = UnitStatus.BadStatusType.Freeze;
            param.value = 0.0f;
            param.attackUnit = m_TargetUnit;
            param.targetUnit = target;
            param.duration = m_duration;
            param.callPeriod = 1;
            param.item = m_statusItem;
            Singleton<BattleController>.I.StartBadStatus(param);

            // The sound plays on the attacking owner, not on the frozen target.
            m_TargetUnit.PlaySE(m_freezeSound);
        }

    }

    /// <summary>
    /// 死隠の腕スキル.
    /// </summary>
    public class CombineSkillEvent_Haisuinojin : CombineSkillEvent
    {
        /// <summary>
        /// ステータス更新対象1ユニット.
        /// </summary>
        private List<Unit> m_TargetUnitsInOwn;

        /// <summary>
        /// ステータス更新対象2ユニット.
        /// </summary>
        private List<Unit> m_TargetUnitsInEnemy;

        /// <summary>
        /// 自陣にかかるパラメータ.
        /// </summary>
        protected float m_OwnParam;

        /// <summary>
        /// 敵陣にかかるパラメータ.
        /// </summary>
        protected float m_OtherParam;

        /// <summary>
        /// ステータスアイテム1.
        /// </summary>
        private UnitStatus.Item m_StatusItem1;

        /// <summary>
        /// ステータスアイテム2.
        /// </summary>
        private UnitStatus.Item m_StatusItem2;

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {
            // リセットを掛けるのでConbineParamのId
            int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;

            // ステータスを付与
            m_OtherParam = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);
            // Index 0 feeds item1, an attack-up, and index 1 feeds item2, an attack-down. Both are
            // applied only to the owner's side.
            m_StatusItem1 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                                UnitStatus.StatusType.Attack,
                                                UnitStatus.EffectType.UP,
                                                m_OtherParam, skillId, type,
                                                CombineSkill.EffectType.ATK_UP);

            m_OwnParam = m_TargetUnit.combineSkillData.CombineNumParamaters[ 1 ].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem2 = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                                UnitStatus.StatusType.Attack,
                                                UnitStatus.EffectType.DOWN,
                                                m_OwnParam, skillId, type,
                                                CombineSkill.EffectType.ATK_DOWN);

            m_TargetUnitsInOwn = new List<Unit>();
            m_TargetUnitsInEnemy = new List<Unit>();
        }

        /// <summary>
        /// 毎ターン処理.
        /// </summary>
        public override void OnTurn()
        {
            // Each half removes last turn's item from its own list before choosing targets again,
            // so the two lists never affect each other.
            OnTurnForOwn();
            OnTurnForEnemy();
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
            // Unlike most skills here, there is no null check, only the catch for destroyed units.
            m_TargetUnitsInOwn.ForEach(u =>
            {
                try
                {
                    u.RemoveStatus(m_StatusItem2);
                }
                catch (MissingReferenceException)
                {
                }
            });
            m_TargetUnitsInEnemy.ForEach(u =>
            {
                try
                {
                    u.RemoveStatus(m_StatusItem1);
                }
                catch (MissingReferenceException)
                {
                }
            });

            m_TargetUnitsInOwn.Clear();
            m_TargetUnitsInEnemy.Clear();
        }

        /// <summary>
        /// 自陣に対する毎ターン処理.
        /// </summary>
        private void OnTurnForOwn()
        {
            // 重複デバフは効かないようにしているのでリセットさせる.
            m_TargetUnitsInOwn.ForEach(u =>
            {
                // The previous holders lose the debuff first, so units that left a crystal's range
                // no longer keep it.
                u.RemoveStatus(m_StatusItem2);
            });
            m_TargetUnitsInOwn.Clear();

            var crystals = battleController.crystals
                .Where(c => c.battleSide == m_TargetUnit.battleSide);
            // With no crystal on the owner's side, the list stays empty and nobody is debuffed
            // this turn.
            if (crystals.Count() == 0)
            {
                return;
            }
            foreach (var c in crystals)
            {
                var r = battleController.units
                                        .Where(u => u.inField)
                                        .Where(u => u.battleSide == m_TargetUnit.battleSide)
                                        .Where(u => (u.pos - c.pos).sqrMagnitude < c.sqrRecoveryRange)
                                        .ToList();
                if (r.Count() > 0)
                {
                    m_TargetUnitsInOwn.AddRange(r);
                }
            }
            if (m_TargetUnitsInOwn.Count() == 0)
            {
                return;
            }
            m_TargetUnitsInOwn.ForEach(u =>
            {
                u.SetStatus(m_StatusItem2);
            });
        }

        /// <summary>
        /// 敵陣に対する毎ターン処理.
        /// </summary>
        private void OnTurnForEnemy()
        {
            // 重複バフは効かないようにしているのでリセットさせる.
            m_TargetUnitsInEnemy.ForEach(u =>
            {
                u.RemoveStatus(m_StatusItem1);
            });
            m_TargetUnitsInEnemy.Clear();

            // Crystals of the opposing sides are searched, but the units collected are the owner's
            // own in-field units near them. Those units get the attack-up.
            var crystals = battleController.crystals
                .Where(c => BattleSideHelper.Contains(c.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide)));
            if (crystals.Count() == 0)
            {
                return;
            }
            foreach (var c in crystals)
            {
                var r = battleController.units
                                        .Where(u => u.inField)
                                        .Where(u => u.battleSide == m_TargetUnit.battleSide)
                                        .Where(u => (u.pos - c.pos).sqrMagnitude < c.sqrRecoveryRange)
                                        .ToList();
                if (r.Count() > 0)
                {
                    m_TargetUnitsInEnemy.AddRange(r);
                }
            }
            m_TargetUnitsInEnemy.ForEach(u =>
            {
                u.SetStatus(m_StatusItem1);
            });
        }

    }

    /// <summary>
    /// 高次戦術スキル.
    /// </summary>
    public class CombineSkillEvent_HigherTactics : CombineSkillEvent
    {
        /// <summary>
        /// ステータス更新対象ユニット.
        /// </summary>
        private List<Unit> m_TargetUnits;

        /// <summary>
        /// ステータスアイテム.
        /// </summary>
        private UnitStatus.Item m_StatusItem;

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public override void OnEnter()
        {
            // リセットを掛けるのでConbineParamのId
            int skillId = m_TargetUnit.combineSkillData.CombineSkillId;
            CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;

            // ステータスを付与
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);
            m_StatusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL,
                                               UnitStatus.StatusType.AttackToCrystal,
                                               UnitStatus.EffectType.UP,
                                               m_Param, skillId, type,
                                               CombineSkill.EffectType.ATK_UP);

            m_TargetUnits = new List<Unit>();
        }

        /// <summary>
        /// 毎ターン処理.
        /// </summary>
        public override void OnTurn()
        {
            // Last turn's buff is removed and the list emptied before recounting.
            m_TargetUnits.ForEach(u =>
            {
                u.RemoveStatus(m_StatusItem);
            });
            m_TargetUnits.Clear();

            var crystals = battleController.crystals
                .Where(c => BattleSideHelper.Contains( c.battleSide, BattleObject.OtherSide(m_TargetUnit.battleSide))); // 敵陣の水晶を取得: 複数あるのでリストアップされるように
            // Fewer than two opposing crystals means the condition cannot be met, so nothing is
            // applied.
            if (crystals.Count() <= 1)
            {
                return;
            }
            // r counts how many opposing crystals are targeted by at least one in-field unit of
            // the owner's side.
            int r = 0;
            foreach (var c in crystals)
            {
                var units = battleController.units
                                            .Where(u => u.inField)
                                            .Where(u => u.battleSide == m_TargetUnit.battleSide)
                                            .Where(u => u.currentBattleTargets.Contains(c))
                                            .ToList();
                if (units.Count() > 0)
                {
                    ++r;
                    m_TargetUnits.AddRange(units);
                }
            }
            // With three enemy crystals and units targeting A and B, r is 2, so all those units
            // get AttackToCrystal up. If units target only A, r is 1 and the list is cleared.
            if (r <= 1)
            {
                m_TargetUnits.Clear();
                return;
            }
            m_TargetUnits.ForEach(u =>
            {
                u.SetStatus(m_StatusItem);
            });
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public override void OnExit()
        {
            foreach (var unit in m_TargetUnits)
            {
                if (unit == null)
                {
                    continue;
                }
                try
                {
                    unit.RemoveStatus(m_StatusItem);
                }
                catch (MissingReferenceException)
                {
                }
            }
            m_TargetUnits.Clear();
        }
    }

    /// <summary>
    /// 祈りの戦士スキル.
    /// </summary>
    public class CombineSkillEvent_HolyBless : CombineSkillEvent
    {
        public override void OnEnter()
        {
            // ダメージ上昇値.
            m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[ 0 ].GetValue(m_TargetUnit.combineUnitNum);
            // forceWinType is set on the owner only, and OnExit resets it to None.
            m_TargetUnit.forceWinType = Unit.Type.Devil;
        }

        public override void OnExit()
        {
            m_TargetUnit.forceWinType = Unit.Type.None;
        }
    }
}
