/*
 * Serializable description of one enemy wave entry, filled by SetJsonData from a JSONInStream.
 * Most JSON keys map straight onto fields, but several are renamed, such as nextWaveEnemyNum into
 * m_appearRestNumCond and enemyNum into m_enemyCount. placeId and enemyMoveType are read as ints
 * and then cast to their enums. The loader does not touch m_appeard.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    /// <summary>
    /// 敵の出現データ.
    /// </summary>
    [System.Serializable]
    public class WaveEnemyAppearanceData
    {
        public int m_level;
        public int m_wave;
        public WaveAppearPointCondition m_appearPointCond;
        public int m_appearRestNumCond;
        public int m_enemySetId;
        public WaveEnemyAi m_enemyAi;//行動パターン
        public int m_enemyBaseParam;
        public int m_enemyLevel;
        public int m_enemySkillLevel;
        public int m_enemyGolemLevel;
        public int m_enemyCount;
        public int m_bossId;
        public float m_bossRatioHp;
        public float m_bossRatioAtk;
        public int m_bossCount;
        public int m_treasureBoxNum;

        public bool m_appeard;

        public WaveEnemyAppearanceData()
        {
        }

        /// <summary>
        /// Json情報から敵カード情報を読み込む.
        /// </summary>
        public void SetJsonData(JSONInStream inStream)
        {
            inStream.Content("level", out m_level);
            inStream.Content("wave", out m_wave);
            int placeId = 0;
            inStream.Content("placeId", out placeId);
            m_appearPointCond = (WaveAppearPointCondition)placeId;
            inStream.Content("nextWaveEnemyNum", out m_appearRestNumCond);
            inStream.Content("enemySetId", out m_enemySetId);
            // Read into an int local and then cast to WaveEnemyAi, the same way placeId is turned
            // into WaveAppearPointCondition.
            int iEnemyAi = 1;
            inStream.Content("enemyMoveType", out iEnemyAi);
            m_enemyAi = (WaveEnemyAi)iEnemyAi;
            inStream.Content("enemyBaseParam", out m_enemyBaseParam);
            inStream.Content("enemyLevel", out m_enemyLevel);
            inStream.Content("enemySkillLevel", out m_enemySkillLevel);
            inStream.Content("enemyGolemLevel", out m_enemyGolemLevel);
            inStream.Content("enemyNum", out m_enemyCount);
            // The boss id, ratios and count come from their own keys, separate from the regular
            // enemy count read just above.
            inStream.Content("bossEnemyId", out m_bossId);
            inStream.Content("bossRatioHp", out m_bossRatioHp);
            inStream.Content("bossRatioAtk", out m_bossRatioAtk);
            inStream.Content("bossNum", out m_bossCount);
            // "tre" is optional; when it is absent, m_treasureBoxNum keeps its previous value,
            // which is 0 for a fresh instance.
            if (inStream.Has("tre")) {
                inStream.Content("tre", out m_treasureBoxNum);
            }
        }
    }

}
