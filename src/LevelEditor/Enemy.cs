/*
 * Stores an enemy's id, combine settings, boss flag and defeat rewards, and writes them into a
 * dictionary or reads them back from one. SerializeInto adds to a dictionary that the caller
 * passes in instead of building its own. SerializeIntoNotEnemy writes the same six keys with zero
 * or empty values, so every entry has the same layout whether it holds an enemy or not.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LevelEditor
{
    /// <summary>
    /// 敵
    /// </summary>
    public class Enemy : LevelEditorComponent
    {
        // 51（ムーミントロール）などのid
        [SerializeField] private int enemyId;
        [SerializeField] private string combineId;
        [SerializeField] private int combineNum;
        [SerializeField] private bool boss;
        // 経験値
        [Range(1, 9999)]
        public int dcExp;
        // 金
        [Range(1, 9999)]
        public int dcMoney;

        public void SerializeInto (Dictionary<string, object> ret)
        {
            ret["eId"] = enemyId;
            ret["combineId"] = combineId;
            ret["combineNum"] = combineNum;
            // The boss flag is stored as 1 or 0.
            ret["boss"] = boss ? 1 : 0;
            ret["dcExp"] = dcExp;
            ret["dcMoney"]= dcMoney;
        }

        public static void SerializeIntoNotEnemy (Dictionary<string, object> ret)
        {
            ret["eId"] = 0;
            ret["combineId"] = string.Empty;
            ret["combineNum"] = 0;
            ret["boss"] = 0;
            ret["dcExp"] = 0;
            ret["dcMoney"]= 0;
        }

        public void DeserializeFromJson (object o)
        {
            // Every key must be present: a missing one makes the dictionary indexer throw
            // KeyNotFoundException.
            var dic = o as Dictionary<string, object>;
            enemyId = Convert.ToInt32(dic["eId"]);
            combineId = Convert.ToString(dic["combineId"]);
            combineNum = Convert.ToInt32(dic["combineNum"]);
            // Only the value 1 counts as a boss, so any other number reads as false.
            boss = Convert.ToInt32(dic["boss"]) == 1;
            dcExp = Convert.ToInt32(dic["dcExp"]);
            dcMoney = Convert.ToInt32(dic["dcMoney"]);
        }
    }
}
