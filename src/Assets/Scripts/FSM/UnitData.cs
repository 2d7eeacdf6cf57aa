/*
 * Holds one unit's stats for the lab screens. These cover current, next-level and level-100 values
 * for recovery, attack and HP, the mana and golem costs of the next upgrade, and a speed grade.
 * SetUnitData fills it from a JSON object, and DataCopy copies another instance field by field;
 * everything else is read-only access. At max level the next-level values equal the current ones
 * and both upgrade costs are 0.
 */
namespace Tallafen.Farm {
    /// <summary>
    /// ユニットデータ管理クラス
    /// </summary>
    public class UnitData {
        /// <summary>ユニットタイプ</summary>
        private LabView.UnitType m_UnitType;
        /// <summary>ユニットの説明</summary>
        private string m_Desc;
        /// <summary>ユーザーユニットID</summary>
        private int m_UserUnitId;
        /// <summary>今のレベル</summary>
        private int m_Level;

        /// <summary>今のリゲイン</summary>
        private int m_NowRecovery;
        /// <summary>レベル上げたあとのリゲイン</summary>
        private int m_NextRecovery;
        /// <summary>100レベルのリゲイン</summary>
        private int m_MaxRecovery;

        /// <summary>今のアタック</summary>
        private int m_NowAtk;
        /// <summary>レベル上げたあとのアタック</summary>
        private int m_NextAtk;
        /// <summary>100レベルのアタック</summary>
        private int m_MaxAtk;

        /// <summary>今のHP</summary>
        private int m_NowHp;
        /// <summary>レベル上げたあとのHP</summary>
        private int m_NextHp;
        /// <summary>100レベルのHP</summary>
        private int m_MaxHp;

        /// <summary>レベル上げたときのマナコスト</summary>
        private int m_UpgradeMana;
        /// <summary>レベル上げたときのゴーレム討伐数コスト</summary>
        private int m_UpgradeGolem;
        
        /// <summary>最大レベルに到達したかどうか</summary>
        private bool m_IsMaxLevel;

        /// <summary>移動速度(少ないほど速い)</summary>
        private int m_Speed;

        /// <summary>ユニットタイプ</summary>
        public LabView.UnitType UnitType { get { return m_UnitType; } }
        /// <summary>アイコンのテクスチャ名</summary>
        public string IconTextureName { get { return "Icon_" + m_UnitType.ToString(); } }
        /// <summary>アイコンのテクスチャ名(ゴーレム)</summary>
        public string IconGolemTextureName { get { return "IconGolem_" + m_UnitType.ToString(); } }
        /// <summary>テキスト(文字)のテクスチャ名</summary>
        public string TitleTextureName { get { return "Title_" + m_UnitType.ToString(); } }
        /// <summary>ユニットの説明</summary>
        public string Desc { get { return m_Desc; } }
        /// <summary>ユーザーユニットID</summary>
        public int UserUnitId { get { return m_UserUnitId; } }
        /// <summary>今のレベル</summary>
        public int Level { get { return m_Level; } }

        /// <summary>今のリゲイン</summary>
        public int NowRecovery { get { return m_NowRecovery; } }
        /// <summary>レベル上げたあとのリゲイン</summary>
        public int NextRecovery { get { return m_NextRecovery; } }
        /// <summary>100レベルのリゲイン</summary>
        public int MaxRecovery { get { return m_MaxRecovery; } }

        /// <summary>今のアタック</summary>
        public int NowAtk { get { return m_NowAtk; } }
        /// <summary>レベル上げたあとのアタック</summary>
        public int NextAtk { get { return m_NextAtk; } }
        /// <summary>100レベルのアタック</summary>
        public int MaxAtk { get { return m_MaxAtk; } }

        /// <summary>今のHP</summary>
        public int NowHp { get { return m_NowHp; } }
        /// <summary>レベル上げたあとのHP</summary>
        public int NextHp { get { return m_NextHp; } }
        /// <summary>100レベルのHP</summary>
        public int MaxHp { get { return m_MaxHp; } }

        /// <summary>レベル上げたときのマナコスト</summary>
        public int UpgradeMana { get { return m_UpgradeMana; } }
        /// <summary>レベル上げたときのゴーレム討伐数コスト</summary>
        public int  UpgradeGolem { get { return m_UpgradeGolem; } }

        /// <summary>最大レベルに到達したかどうか</summary>
        public bool IsMaxLevel { get { return m_IsMaxLevel; } }

        /// <summary>移動速度</summary>
        public string Speed
        {
            get
            {
                // Speed values 1 to 6 map to the grades SS, S, A, B, C and D. Any other value,
                // including 0 when no speed was ever set, also yields D.
                string val = "D";
                
                switch(m_Speed)
                {
                    case 1: val = "SS"; break;
                    case 2: val = "S";  break;
                    case 3: val = "A";  break;
                    case 4: val = "B";  break;
                    case 5: val = "C";  break;
                    case 6: val = "D";  break;
                }
                return val;
            }
        }

        /// <summary>
        /// データコピー
        /// </summary>
        /// <param name="data">コピー元ユニットデータ</param>
        public void DataCopy(UnitData data) {
            // Every field is copied, including the source's private fields, which the same class
            // may read; a null source would throw at the first access.
            m_UnitType   = data.m_UnitType;
            m_Level      = data.m_Level;
            m_UserUnitId = data.m_UserUnitId;

            m_NowRecovery = data.m_NowRecovery;
            m_NowAtk      = data.m_NowAtk;
            m_NowHp       = data.m_NowHp;

            m_MaxRecovery = data.m_MaxRecovery;
            m_MaxAtk      = data.m_MaxAtk;
            m_MaxHp       = data.m_MaxHp;

            m_Desc        = data.m_Desc;
            m_Speed       = data.m_Speed;
            // IsMaxLevel is copied too, so a copy answers max-level checks the same way as its
            // source.
            m_IsMaxLevel  = data.m_IsMaxLevel;

            m_NextRecovery = data.m_NextRecovery;
            m_NextAtk      = data.m_NextAtk;
            m_NextHp       = data.m_NextHp;

            m_UpgradeMana  = data.m_UpgradeMana;
            m_UpgradeGolem = data.m_UpgradeGolem;
        }

        /// <summary>
        /// ユニットデータのセット
        /// </summary>
        /// <param name="data">ユニットデータのjsonObject</param>
        public void SetUnitData(JSONObject data) {
            // The type number is cast straight to LabView.UnitType, so it must use that enum's
            // numeric values. Each number is read through the field's numeric value n and
            // truncated to int, so 12.0 becomes 12.
            m_UnitType   = (LabView.UnitType)(int)data.GetField("type").n;
            m_Level      = (int)data.GetField("level").n;
            m_UserUnitId = (int)data.GetField("uuId").n;

            // The ut object holds the current level's stats. Its cHp fills the recovery field, and
            // mCHp, mAtk and mHp fill the level-100 fields.
            JSONObject nowUnit = data.GetField("ut");
            m_NowRecovery = (int)nowUnit.GetField("cHp").n;
            m_NowAtk      = (int)nowUnit.GetField("atk").n;
            m_NowHp       = (int)nowUnit.GetField("hp").n;

            m_MaxRecovery = (int)nowUnit.GetField("mCHp").n;
            m_MaxAtk      = (int)nowUnit.GetField("mAtk").n;
            m_MaxHp       = (int)nowUnit.GetField("mHp").n;

            m_Desc        = nowUnit.GetField("desc").str;
            // spd is optional. When it is absent, m_Speed keeps its previous value, which is 0 on
            // a new instance and makes Speed return D.
            if (nowUnit.HasField("spd"))
            {
                m_Speed = (int)nowUnit.GetField("spd").n;
            }

            // The nut object describes the next level.
            JSONObject nextUnit = data.GetField("nut");
            // A type value of 0 on nut marks the unit as maxed. The next-level stats then repeat
            // the current ones and both upgrade costs become 0, so a unit with 500 HP reports a
            // NextHp of 500 and an UpgradeMana of 0.
            if((int)nextUnit.type == 0) {
                m_IsMaxLevel = true;
                m_NextRecovery = m_NowRecovery;
                m_NextAtk      = m_NowAtk;
                m_NextHp       = m_NowHp;
                m_UpgradeMana  = 0;
                m_UpgradeGolem = 0;
            } else {
                m_IsMaxLevel = false;
                m_NextRecovery = (int)nextUnit.GetField("cHp").n;
                m_NextAtk      = (int)nextUnit.GetField("atk").n;
                m_NextHp       = (int)nextUnit.GetField("hp").n;
                // mC and goC become the mana cost and the golem-kill cost of the next upgrade.
                m_UpgradeMana  = (int)nextUnit.GetField("mC").n;
                m_UpgradeGolem = (int)nextUnit.GetField("goC").n;
            }
        }
    }
}
