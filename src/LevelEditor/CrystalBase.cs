/*
 * Holds a base's side, level, hit points and r and atk values, which the Range attributes limit in
 * the inspector, and serializes them into a dictionary under short keys.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LevelEditor
{
    /// <summary>
    /// ベース
    /// </summary>
    public class CrystalBase : LevelEditorComponent
    {
        [Range(1, 13)]
        public int level;
        [Range(1, 9999)]
        public int hp;
        [Range(1, 9999)]
        public int r;
        [Range(1, 9999)]
        public int rInt;
        [Range(1, 9999)]
        public int rRange;
        [Range(1, 9999)]
        public int atk;
        [Range(1, 9999)]
        public int atkInt;
        [Range(1, 9999)]
        public int atkRange;
        public BattleSide side = BattleSide.Own;

        protected override object SerializeImpl ()
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            // The side is stored as its integer enum value.
            ret["side"] = (int)side;
            ret["level"] = level;
            ret["hp"] = hp;
            // The base starts at full health, because hp and maxHp both take the configured hp.
            ret["maxHp"] = hp;
            ret["r"] = r;
            ret["rInt"] = rInt;
            ret["rRange"] = rRange;
            ret["atk"] = atk;
            ret["atkInt"] = atkInt;
            ret["atkRange"] = atkRange;
            return ret;
        }
    }
}
