/*
 * Tracks a unit's active stat modifiers as a map from StatusType to a list of Items, and defines
 * the enums and parameter types that battle code uses with it. Add decides by action type whether
 * a new Item replaces entries, joins them or is dropped. Remove drops matching entries, and
 * GetValue multiplies a list's values into one factor. DieUpdate is a one-shot flag consumed by
 * the next combine-skill Add into an existing list. BadStatusParam counts calls against a
 * duration, each call worth 0.2 of a duration unit.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Battle;
using System.Linq;
using System;

namespace Tallafen.Battle
{
    /// <summary>
    /// ユニットの能力を保持するクラス.
    /// </summary>
    [Serializable]
    public class UnitStatus
    {
        /// <summary>状態異常のタイプ.</summary>
        public enum BadStatusType
        {
            /// <summary>
            /// Its value is zero, so an unset type field reads as None.
            /// </summary>
            None,

            /// <summary>毒.</summary>
            Poison,

            /// <summary>凍結.</summary>
            Freeze,
        }

        /// <summary>ゴーレムが持つステータスの行動の種類.</summary>
        public enum ActionType
        {
            /// <summary>通常技.</summary>
            SKILL,

            /// <summary>合成技.</summary>
            COMBINE_SKILL,

            /// <summary>アイテムの効果.</summary>
            ITEM
        }

        /// <summary>Effect アップ・ダウンの種別.</summary>
        public enum EffectType
        {
            /// <summary> アップ </summary>
            UP,
            /// <summary> ダウン </summary>
            DOWN
        }

        /// <summary>ゴーレムが持つステータスの種類.</summary>
        public enum StatusType
        {
            /// <summary>攻撃力updown値.</summary>
            Attack,
            /// <summary>防御力upd.</summary>
            Defense,
            /// <summary>移動速度.</summary>
            Speed,
            /// <summary>ストップ.</summary>
            Stop,
            /// <summary>ゴーレムタイプ攻撃力.</summary>
            AttackToCrystal,
            /// <summary>回復力.</summary>
            Recovery,
            /// <summary>毒.</summary>
            Poison,
            /// <summary>
            /// Hp and WaitTimeDown continue the sequence after Poison, taking 7 and 8.
            /// </summary>
            Hp,
            WaitTimeDown,

            /// <summary>
            /// IconNone and DefenseToCrystal take explicit values outside the 0 to 8 run, but
            /// Enum.GetValues still returns them, so loops over every StatusType include them.
            /// </summary>
            IconNone = 999,

            DefenseToCrystal = 1000,
        }

        /// <summary>
        /// 状態異常を制御するためのパラメータ.
        /// </summary>
        public class BadStatusParam
        {
            /// <summary>状態.</summary>
            public UnitStatus.BadStatusType type;
            /// <summary>値.</summary>
            public float value;
            /// <summary>持続時間.</summary>
            public float duration;
            /// <summary>攻撃したユニット.</summary>
            public Unit attackUnit;
            /// <summary>攻撃されたユニット.</summary>
            public Unit targetUnit;
            public System.Action action;
            public System.Action afterAction;
            /// <summary>
            /// Number of calls made so far; Finished, CanCallSkill and Finish all work from it.
            /// </summary>
            public int callCount;
            /// <summary>呼び出し間隔.</summary>
            public int callPeriod = 1;
            public UnitStatus.Item item;

            /// <summary>
            /// バットステータスを終了しているかどうか.
            /// </summary>
            /// <returns>バットステータスの終了.</returns>
            public bool Finished()
            {
                // Each call counts as 0.2 of the duration. With duration 3, callCount 19 floors to
                // 3 and callCount 20 floors to 4, which exceeds 3, so the status is over from the
                // twentieth call.
                return Mathf.FloorToInt(callCount * 0.2f) > Mathf.FloorToInt(duration);
            }

            public void Finish()
            {
                // Sets callCount to (duration + 1) / 0.2, rounded, which Finished then treats as
                // over; duration 3 gives 20.
                callCount = Mathf.RoundToInt((duration+1) / 0.2f);
            }

            /// <summary>
            /// スキルを呼べるか.
            /// </summary>
            public bool CanCallSkill()
            {
                // True on every callPeriod-th count while unfinished: callPeriod 2 fires at
                // callCount 0, 2, 4 and so on. It must not be zero, since it is the modulus
                // divisor.
                return callCount % callPeriod == 0 && !Finished();
            }
        }

        /// <summary>
        /// ステータスアイテム.
        /// </summary>
        public class Item
        {
            /// <summary>行動の種類.</summary>
            private ActionType m_ActionType;
            /// <summary>ステータスの種類.</summary>
            private StatusType m_StatusType;
            /// <summary>効果の種類.</summary>
            private EffectType m_EffectType;
            /// <summary>値.</summary>
            private float m_Value;

            /// <summary>効果の種類.</summary>
            private CombineSkill.EffectType m_CombineEffectType;
            /// <summary>スキルID.</summary>
            private int m_SkillId;
            /// <summary>スキルタイプ.</summary>
            private CombineSkill.CombineSkillType m_SkillType;

            /// <summary>コンストラクタ.</summary>
            /// <param name="action">行動の種類.</param>
            /// <param name="status">ステータスの種類.</param>
            /// <param name="effect">効果の種類.</param>
            /// <param name="value">値.</param>
            public Item(
                ActionType action,
                StatusType status,
                EffectType effect,
                float value,
                int skillId,
                CombineSkill.CombineSkillType skillType = CombineSkill.CombineSkillType.Other,
                CombineSkill.EffectType combineEffectType = CombineSkill.EffectType.NONE)
            {
                this.m_ActionType = action;
                this.m_StatusType = status;
                m_EffectType = effect;
                m_Value = value;

                m_CombineEffectType = combineEffectType;
                m_SkillId = skillId;
                m_SkillType = skillType;
            }

            /// <summary>行動の種類.</summary>
            public ActionType Action
            {
                get { return this.m_ActionType; }
            }

            /// <summary>ステータスの種類.</summary>
            public StatusType Status
            {
                get { return this.m_StatusType; }
            }

            /// <summary>効果の種類.</summary>
            public EffectType Effect
            {
                get { return m_EffectType; }
            }

            /// <summary>値.</summary>
            public float Value
            {
                get { return m_Value; }
            }

            /// <summary>効果の種類.</summary>
            public CombineSkill.EffectType CombineEffectType { get { return m_CombineEffectType; } }
            /// <summary>スキルID.</summary>
            public int SkillId { get { return m_SkillId; } }
            /// <summary>スキルタイプ.</summary>
            public CombineSkill.CombineSkillType SkillType { get { return m_SkillType; } }
        }

        /// <summary>
        /// Keyed by each Item's own Status; each list holds the modifiers currently applied for
        /// that status, in insertion order.
        /// </summary>
        private Dictionary<StatusType, List<Item>> m_Map = new Dictionary<StatusType, List<Item>>();

        /// <summary>
        /// マップ.
        /// </summary>
        public Dictionary<StatusType, List<Item>> map
        {
            // Returns the live dictionary, so changes made through it bypass the replacement rules
            // in Add.
            get
            {
                return m_Map;
            }
        }

        /// <summary>HP0の更新フラグ.</summary>
        private bool m_DieUpdate = false;
        /// <summary>
        /// When set, the next combine-skill Add into an existing list replaces all entries of the
        /// same SkillType outright and clears the flag. An Add that creates a new list leaves it
        /// set.
        /// </summary>
        public bool DieUpdate
        {
            get
            {
                return m_DieUpdate;
            }
            set
            {
                m_DieUpdate = value;
            }
        }

        /// <summary>
        /// アイテムを挿入する.
        /// </summary>
        /// <param name="item">アイテム.</param>
        public void Add(Item item)
        {
            List<Item> targetList;

            // 未だ未登録のステータスの場合
            if (!this.m_Map.ContainsKey(item.Status))
            {
                targetList = new List<Item>();
                targetList.Add(item);

                this.m_Map[item.Status] = targetList;

                return;
            }

            targetList = this.m_Map[item.Status];

            // 通常技追加の場合は、通常技系の効果を削除しておく
            if (item.Action == ActionType.SKILL)
            {
                // Combine-skill and item entries in the same list are kept; only entries whose
                // Action is SKILL are dropped.
                targetList.RemoveAll(i => { return i.Action == ActionType.SKILL; });
                targetList.Add(item);
            }
            else if (item.Action == ActionType.COMBINE_SKILL)
            {
                // Collects existing entries of the same combine skill type. When the new item's
                // type is Other the query matches nothing, so an Other combine skill is appended
                // below unless DieUpdate is set.
                IEnumerable<Item> enumList =
                    from i in targetList
                    where i.SkillType == item.SkillType && item.SkillType != CombineSkill.CombineSkillType.Other
                    select i;
                if (m_DieUpdate)
                {
                    // Matches by SkillType alone, so an Other item here also removes normal-skill
                    // and item entries left at the default SkillType Other.
                    targetList.RemoveAll(i => { return i.SkillType == item.SkillType; });
                    targetList.Add(item);
                    m_DieUpdate = false;
                }
                else if (enumList.Count() > 0)
                {
                    // maxValue becomes item.Value if any matching entry is no stronger: for UP, an
                    // existing value at or below the new one; for DOWN, one at or above it.
                    // Existing 1.2 with new UP 1.5 replaces. Existing 1.5 with new UP 1.2 keeps
                    // the old entry and drops the new one. Existing 0.8 with new DOWN 0.7
                    // replaces.
                    float maxValue = 0;
                    foreach (var vv in enumList)
                    {
                        if (item.Effect == EffectType.UP)
                        {
                            if (vv.Value <= item.Value)
                            {
                                maxValue = item.Value;
                            }
                        }
                        else if (item.Effect == EffectType.DOWN)
                        {
                            if (vv.Value >= item.Value)
                            {
                                maxValue = item.Value;
                            }
                        }
                    }
                    // Because maxValue starts at 0, a new item whose Value is 0 always passes this
                    // test. Only the new item's Effect is consulted, not that of the entries it
                    // replaces.
                    if (maxValue == item.Value)
                    {
                        targetList.RemoveAll(i => { return i.SkillType == item.SkillType; });
                        targetList.Add(item);
                    }

                }
                else
                {
                    // The first combine skill of its type in this list, or one of type Other, is
                    // appended.
                    targetList.Add(item);
                }
            }
            // アイテムの場合はそのまま追加
            else if (item.Action == ActionType.ITEM)
            {
                targetList.Add(item);
            }

            this.m_Map[item.Status] = targetList;
        }

        /// <summary>
        /// 指定したステータスが存在するか.
        /// </summary>
        public bool ContainsStatus(StatusType status)
        {
            // A key holding an empty list, which Remove can leave behind, counts as absent.
            if (!this.m_Map.ContainsKey(status))
            {
                return false;
            }

            List<Item> targetList = this.m_Map[status];

            if (targetList.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 効果の種別に従った値を取得する.
        /// </summary>
        /// <param name="status">ステータスの種類.</param>
        /// <returns>値.</returns>
        public float GetValue(StatusType status)
        {
            // Starts at 1 so that a missing or empty list yields a neutral factor; entries 1.2 and
            // 0.5 give 0.6.
            float ret = 1.0f;
            if (this.m_Map.ContainsKey(status))
            {
                List<Item> targetList = this.m_Map[status];
                foreach (Item item in targetList)
                {
                    ret *= item.Value;
                }
            }
            return ret;
        }

        /// <summary>
        /// アイテムを削除する.
        /// </summary>
        /// <param name="item">アイテム.</param>
        public void Remove(Item item)
        {
            if (!this.m_Map.ContainsKey(item.Status))
            {
                return;
            }

            List<Item> targetList = this.m_Map[item.Status];

            if (targetList.Count == 0)
            {
                return;
            }

            // Removal only goes ahead when some entry shares the item's Status and Effect and the
            // exact Item instance is in the list. Item does not override Equals, so Contains
            // compares references.
            IEnumerable<Item> enumList =
                from i in targetList
                where i.Status == item.Status
                where i.Effect == item.Effect
                select i;

            if (enumList.Count() == 0)
            {
                return;
            }

            if (targetList.Contains(item) == false)
            {
                return;
            }

            // Removes every entry matching Status, Action and Effect, not only the given instance:
            // two ITEM UP entries for Attack both go when either one is removed.
            targetList.RemoveAll(i =>
            {
                return i.Status == item.Status && i.Action == item.Action && i.Effect == item.Effect;
            });

            this.m_Map[item.Status] = targetList;
        }
    }
};
