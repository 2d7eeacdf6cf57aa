/*
 * Wraps one unit's combine skill as an IProduct. A Paramater pairing an id with the owning Unit is
 * assigned through CurrentParamater. OnInit then builds a class name from that unit's
 * CombineSkillType, creates the matching CombineSkillEvent subclass by reflection and initialises
 * it. OnEnter, OnTurn, OnExit, OnAdd and DoDamage are forwarded to that event, and each does
 * nothing when no class matched. CurrentParamater must be set before OnInit, and OnInit must run
 * before the other calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Battle
{
    /// <summary>
    /// コンバインスキル.
    /// </summary>
    public class CombineSkill : IProduct
    {
        /// <summary>
        /// コンバインスキルタイプ.
        /// WIKIを参考に記したタイプです.
        /// </summary>
        public enum CombineSkillType
        {
            AtkUp = 1,
            AtkDown = 2,
            HpUp = 3,
            SpdUp = 4,
            SpdDown = 5,

            DominateUp = 6,
            DominateDown = 7,
            HigherTactics = 8,
            BestExperience = 9,
            HpRecovery = 10,

            BlinkOfLife = 11,
            ForcingAI = 12,
            ImpregnableDefense = 13,
            Haisuinojin = 14,
            MultipleAttack = 15,
            HolyBless = 16,
            PoisonAttack = 17,
            FreezeAttack = 18,
            /// <summary>
            /// Takes the value 19, one past FreezeAttack, because an enum member without an
            /// initializer follows the previous one. Other stays at 999.
            /// </summary>
            CombineSkillMax, // 18ではないので.

            Other = 999
        }

        /// <summary>
        /// Effectに表示する色.
        /// </summary>
        public enum EffectType
        {
            /// <summary>
            /// NONE has no entry in EffectColorName, so reading it there with the indexer throws
            /// KeyNotFoundException.
            /// </summary>
            NONE = -1,
            ATK_DOWN = 0,
            ATK_UP,
            HP_DOWN,
            HP_UP,
            SPEED_DOWN,
            SPEED_UP
        }

        // HpUp緑.
        public static Dictionary<EffectType, string> EffectColorName = new Dictionary<EffectType, string>()
        {
            {EffectType.ATK_DOWN,  "red"},
            {EffectType.ATK_UP,    "red"},
            {EffectType.HP_DOWN,   "green"},
            {EffectType.HP_UP,     "green"},
            {EffectType.SPEED_DOWN,"blue"},
            {EffectType.SPEED_UP,  "blue" }
        }; 

        /// <summary>
        /// 効果毎のパラメータ.
        /// </summary>
        public class Paramater : IParamater
        {
            public Paramater(int id, Unit unit)
            {
                Id = id;
                TargetUnit = unit;
            }

            public int Id { get; private set; }

            public Unit TargetUnit { get; private set; }
        }

        /// <summary>
        /// コンバイン条件.
        /// </summary>
        private Paramater m_Paramater;

        /// <summary>
        /// コンバインイベント.
        /// </summary>
        private CombineSkillEvent m_Event;

        /// <summary>
        /// プロパティ.
        /// </summary>
        public IParamater CurrentParamater
        {
            get { return m_Paramater; }
            // The cast throws InvalidCastException for any other IParamater implementation.
            set { m_Paramater = ( Paramater )value; }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        public void OnInit()
        {
            // The class name comes from the enum's name, so CombineSkillType.AtkDown gives
            // Tallafen.Battle.CombineSkillEvent_AtkDown.
            var className = "Tallafen.Battle.CombineSkillEvent_" + m_Paramater.TargetUnit.combineSkillData.CombineSkillType;
            // When no class matches, GetType returns null and m_Event stays null, so every
            // forwarding method below does nothing.
            var type = Type.GetType(className);
            if(type != null) 
            {
                // CreateInstance needs a public parameterless constructor. The cast throws if the
                // matched class does not derive from CombineSkillEvent.
                m_Event = (CombineSkillEvent)Activator.CreateInstance(type);
                m_Event.OnInit(m_Paramater.TargetUnit);
            }
            else
            {
            }
        }

        /// <summary>
        /// 開始時処理.
        /// </summary>
        public void OnEnter()
        { 
            if (m_Event != null)
            {
                m_Event.OnEnter();
            }
        }

        /// <summary>
        /// 毎ターン処理.
        /// </summary>
        public void OnTurn()
        {
            if (m_Event != null)
            {
                m_Event.OnTurn();
            }
        }

        /// <summary>
        /// 終了時処理.
        /// </summary>
        public void OnExit()
        {
            if (m_Event != null)
            {
                m_Event.OnExit();
            }
        }

        /// <summary>
        /// ユニットを追加する.
        /// </summary>
        public void OnAdd(Unit u)
        {
            if (m_Event != null)
            {
                m_Event.OnAdd(u);
            }
        }

        /// <summary>
        /// 与ダメージ時に特殊効果を発動させる.
        /// </summary>
        public void DoDamage(Unit attacker, Unit target, bool isCheck)
        {
            // Only hits dealt by the skill's own unit trigger the effect.
            if ( m_Paramater.TargetUnit != attacker )
            {
                return;
            }
            if (m_Event != null)
            {
                // With isCheck true, the event's CheckDamage gates the effect, for example the
                // freeze roll. With isCheck false, DoDamage runs unconditionally.
                if ( isCheck && !m_Event.CheckDamage(target) )
                {
                    return;
                }

                m_Event.DoDamage(target);
            }
        }

        /// <summary>
        /// 条件が一致しているかを調べる.
        /// </summary>
        public bool EqualToParamater(IParamater paramater)
        {
            var p = ( Paramater )paramater;
            // The same id on a different unit does not match.
            return ( p.Id == m_Paramater.Id ) && ( p.TargetUnit == m_Paramater.TargetUnit );
        }

        /// <summary>
        /// コンバインスキルイベント情報.
        /// </summary>
        public CombineSkillEvent GetEvent()
        {
            return m_Event;
        }

    }
}
