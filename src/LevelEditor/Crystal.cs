/*
 * Places a crystal in the editor, draws it as a gizmo colored by its side, hands out sequential
 * ids and converts to and from dictionary data. Ids come from a static counter shared by all
 * crystals. CounterReset sets it back to 1, and each Init call takes the next value, so calling
 * Init twice on one crystal gives it a new id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LevelEditor
{
    /// <summary>
    /// 机
    /// </summary>
    public class Crystal : LevelEditorComponent
    {
        public int id { get; private set; }
        [Range(1, 9999)]
        public int hp;
        public BattleSide side = BattleSide.Own;

        /// <summary>
        /// Shared by every crystal: the next id that Init will hand out.
        /// </summary>
        static int idCounter = 1;

        private void OnDrawGizmosSelected()
        {
            DrawGizmos(1);
        }

        private void OnDrawGizmos()
        {
            DrawGizmos(0.5f);
        }

        /// <summary>
        /// Draws a dark-green wire cube of size 2 in local space, then a 0.5-radius sphere whose
        /// color shows the side: blue for own, green for partner, red for enemy, and yellow for
        /// neutral or any other value.
        /// </summary>
        private void DrawGizmos(float alpha)
        {
            Gizmos.color = new Color(0, 0.3f, 0.2f, alpha);
            // Using the object's matrix makes the shapes follow the crystal's position, rotation
            // and scale.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(Vector3.zero, Vector3.one * 2);
            switch (side)
            {
                case BattleSide.Own:
                    Gizmos.color = new Color(0, 0, 1, alpha);
                    break;
                case BattleSide.Partner:
                    Gizmos.color = new Color(0, 1, 0, alpha);
                    break;
                case BattleSide.Enemy:
                    Gizmos.color = new Color(1, 0, 0, alpha);
                    break;
                case BattleSide.Neutral:
                default:
                    Gizmos.color = new Color(1, 1, 0, alpha);
                    break;
            }
            Gizmos.DrawSphere(Vector3.zero, 0.5f);
        }

        public void Init()
        {
            id = idCounter++;
        }

        public static void CounterReset()
        {
            idCounter = 1;
        }

        protected override object SerializeImpl ()
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            int tempHp = 0;
            ret["id"] = id;
            ret["side"] = (int)side;
            // Only own crystals start with their hp; every other side is written with hp 0, while
            // mHp keeps the configured value either way.
            ret["hp"] = side == BattleSide.Own ? hp : tempHp;//object参照でのSerializeしかない世界では致し方ない
            ret["mHp"] = hp;
            return ret;
        }

        /// <summary>
        /// Reads side, position and max hp; the id is not read, so it still comes from Init.
        /// </summary>
        public void DeserializeFromJson (object o)
        {
            var dic = o as Dictionary<string, object>;
            side = (BattleSide)Convert.ToInt32(dic["side"]);
            // The data's x and y map to world x and z, and the height is forced to 0.
            this.transform.position = new Vector3(Convert.ToSingle(dic["x"]), 0, Convert.ToSingle(dic["y"]));
            hp = Convert.ToInt32(dic["mHp"]);
        }
    }
}
