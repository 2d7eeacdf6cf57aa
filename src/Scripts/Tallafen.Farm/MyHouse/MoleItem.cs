/*
 * Holds one item's data, filled in from a JSON object by SetData. From that data it derives a
 * texture name, a lifetime in whole hours, and whether the effect type needs the soil option or a
 * sound. The values are meaningful only after SetData has run, and a later SetData call overwrites
 * every field.
 */
using System;
using UnityEngine;

namespace Tallafen.Farm {
    public class MoleItem {
        public enum ItemType {
            PAID = 1,
            FREE = 2,
        }

        public enum MoleEffectType {
            WINDMILL_01 = 1,
            WINDMILL_02 = 2,
            SOUND_01 = 3,
            SOUND_02 = 4
        }

        // アイテムID
        private int m_ItemId;
        public int ItemId{ get { return m_ItemId; } }


        // アイテム画像
        public string TextureName{ get { return m_ItemId.ToString("MOLE_WEAPON_000"); } }

        // アイテムタイプ
        private ItemType m_MoleItemType;
        public ItemType MoleItemType { get { return m_MoleItemType; } }

        // 有効期間
        private int m_LifeTime;
        public int LifeTime { get { return m_LifeTime; } }
        /// <summary>
        /// Converts seconds to whole hours, truncated: a lifetime of 5400 gives 1.
        /// </summary>
        public int LifeTimeHour { get { return (int)(m_LifeTime / 3600f);} }
        private DateTime m_ExpirationDate;
        public DateTime ExpirationDate { get { return m_ExpirationDate; } }

        // マナ消費量
        private int m_ManaCost;
        public int ManaCost { get { return m_ManaCost;} }

        // クッキー消費量
        private int m_CookieCost;
        public int CookieCost { get { return m_CookieCost;} }

        // 使用中フラグ
        private bool m_IsInUse;
        public bool IsInUse { 
            get { return m_IsInUse; }
            set { m_IsInUse = value; }
        }

        // 名前
        private string m_ItemName;
        public string ItemName { get { return m_ItemName; } }

        // ショートの説明
        private string m_Desc;
        public string Desc { get { return m_Desc; } }

        private string m_ShortDesc;
        public string ShortDesc { get { return m_ShortDesc; } }

        // アトラスのID
        private int m_AtlasId;
        public int AtlasId { get { return m_AtlasId; } }

        // エフェクトタイプ
        private MoleEffectType m_EffectType;
        public MoleEffectType EffectType { get { return m_EffectType; } }

        // エフェクトを出す場所
        private Vector2 m_EffectPos;
        public Vector2 EffectPos { get { return m_EffectPos; } }

        // 土アイテムのオプションが必要か？
        public bool IsNeedOptionSoil {
            get {
                // Of the effect types, only the _01 variants need the soil option.
                if ( m_EffectType == MoleEffectType.SOUND_01 || m_EffectType == MoleEffectType.WINDMILL_01 ) {
                    return true;
                }
                return false;
            }
        }
        // 効果音が必要か？
        public bool IsNeedSoundEffect {
            get {
                if ( m_EffectType == MoleEffectType.SOUND_01 || m_EffectType == MoleEffectType.SOUND_02 ) {
                    return true;
                }
                return false;
            }
        }

        public void SetData (JSONObject data) {
            m_ItemId = (int)data.GetField("id").n;
            m_MoleItemType = (ItemType)(int)data.GetField("type").n;
            m_ItemName = data.GetField("nm").str;
            m_Desc = data.GetField("desc").str;
            m_ShortDesc = data.GetField("desc2").str;
            m_AtlasId = (int)data.GetField("atlas").n;
            m_ManaCost = (int)data.GetField ("m").n;
            m_CookieCost = (int)data.GetField ("g").n;
            m_LifeTime = (int)data.GetField ("time").n;

            // エフェクトタイプ
            if ( data.HasField("effType") ) {
                m_EffectType = (MoleEffectType)(int)data.GetField("effType").n;
            }else{
                // Items without effType behave as WINDMILL_01, so they need the soil option and no
                // sound.
                m_EffectType = MoleEffectType.WINDMILL_01;
            }

            // エフェクトを出す場所
            if ( data.HasField("effPos") ) {
                JSONObject pos = data.GetField("effPos");
                // Coordinates are truncated to int before they become floats, so 12.7 is stored as
                // 12.
                int x = (int)pos.GetField("x").n;
                int y = (int)pos.GetField("y").n;
                m_EffectPos = new Vector2((float)x, (float)y);
            }else{
                m_EffectPos = Vector2.zero;
             }

            if ( data.HasField("umi") ) {
                // 使用中の場合のみ存在
                JSONObject inUse = data.GetField("umi");
                m_IsInUse = true;
                // DateTime.Parse uses the current culture and throws a FormatException if eAt
                // cannot be parsed.
                m_ExpirationDate = DateTime.Parse(inUse.GetField("eAt").str);
            }else{
                m_IsInUse = false;
                // Items not in use get the default DateTime, which equals DateTime.MinValue.
                m_ExpirationDate = new DateTime();
            }
        }
    }
}
