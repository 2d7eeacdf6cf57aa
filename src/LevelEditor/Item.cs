/*
 * Describes a pickable item's type, effect value, duration, name and description, and serializes
 * them; the type's integer value is written under both the id key and the type key.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LevelEditor
{
    /// <summary>
    /// 拾えるアイテム
    /// </summary>
    public class Item : LevelEditorComponent
    {
        //id
        public Tallafen.Common.ItemState type;
        //効果力 
        public float value;
        //切れ目
        public float time;
        //名前
        public string mn;
        //説明文
        public string desc;

        /// <summary>
        /// Strings are written unchanged, so a null name or description is stored as null.
        /// </summary>
        protected override object SerializeImpl ()
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            ret["id"] = (int)type;
            ret["type"] = (int)type;
            ret["value"] = value;
            ret["time"] = time;
            ret["mn"] = mn;
            ret["desc"] = desc;
            return ret;
        }

        public void DeserializeFromJson (object u)
        {
            var dic = u as Dictionary<string, object>;
        }
    }
}
