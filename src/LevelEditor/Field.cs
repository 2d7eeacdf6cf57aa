/*
 * Turns the battle field into one dictionary. It holds the field's half-size and the serialized
 * map models, plus every crystal and stick with its id and world position. It also holds box and
 * capsule colliders as blocked areas and nodes as waypoints. Models, colliders and nodes are
 * gathered from this object's children, but crystals and sticks are gathered from everything under
 * transform.root, so they can sit outside the field object. In the scene view, a yellow wire box
 * shows the field area.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Battle;

namespace LevelEditor
{
    /// <summary>
    /// フィールド本体
    /// (00_Battleファイル)
    /// </summary>
    public class Field : LevelEditorComponent
    {
        /// <summary>
        /// Half the field's extent along x, because the gizmo draws a box twice this wide.
        /// </summary>
        [SerializeField]
        private float fieldX = 24;
        /// <summary>
        /// Half the field's extent along world z, because the gizmo uses it as the depth.
        /// </summary>
        [SerializeField]
        private float fieldY = 12;

        /// <summary>
        /// jsonにしてもらう
        /// </summary>
        /// <returns></returns>
        protected override object SerializeImpl ()
		{
            Dictionary<string, object> ret = new Dictionary<string, object> ();
			ret ["x"] = fieldX;
			ret ["y"] = fieldY;
			// Mapチップ
			var models = new List<object> ();
			foreach (var m in GetComponentsInChildren<Model> ()) {
				models.Add (m.Serialize ());
			}
			ret ["m"] = models;
            //機達
			ret ["crystals"] = SerializeCrystals();
            //Stick
            ret["rods"] = SerializeStick();
			//通行不可領域
			ret ["coll"] = SerializeCollider ();
			//経由地
			ret ["node"] = SerializeNode ();
            return ret;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            // Centered on the world origin and flat in y.
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(fieldX * 2, 0, fieldY * 2));
        }

        private void OnDrawGizmosSelected()
        {
            
        }

        private object SerializeCrystals()
        {
            //機
            var crystals = new List<object>();
            // Searches from the root rather than from this object; for each crystal, only its id
            // and world position are written here.
            foreach (var c in transform.root.GetComponentsInChildren<Crystal>())
            {
                var dic = new Dictionary<string, object>();
                dic["id"] = c.id;
                dic["pos"] = Vector3ToJson(c.transform.position);
                crystals.Add(dic);
            }
            return crystals;
        }

        private object SerializeStick()
        {
            var sticks = new List<object>();
            foreach (var s in transform.root.GetComponentsInChildren<Stick>())
            {
                var dic = new Dictionary<string, object>();
                dic["id"] = s.id;
                dic["pos"] = Vector3ToJson(s.transform.position);
                sticks.Add(dic);
            }
            return sticks;
        }

        private object SerializeCollider()
        {
            var colliders = new List<object>();
            //箱
            foreach (var c in GetComponentsInChildren<BoxCollider>())
            {
                var dic = new Dictionary<string, object>();
                dic["t"] = "box";
                // The layer is written by name, so reading the data depends on the layer names
                // defined in the project.
                dic["l"] = LayerMask.LayerToName(c.gameObject.layer);
                dic["pos"] = Vector3ToJson(c.transform.position);
                dic["rot"] = Vector3ToJson(c.transform.eulerAngles);
                // lossyScale is the world scale, so it includes any scaling from parent objects.
                dic["sc"] = Vector3ToJson(c.transform.lossyScale);

                // center and size are in the collider's local space, so whoever reads them must
                // apply pos, rot and sc.
                dic["cr"] = Vector3ToJson(c.center);
                dic["sz"] = Vector3ToJson(c.size);
                colliders.Add(dic);
            }
            //カプセル
            foreach (var c in GetComponentsInChildren<CapsuleCollider>())
            {
                var dic = new Dictionary<string, object>();
                dic["t"] = "cap";
                dic["l"] = LayerMask.LayerToName(c.gameObject.layer);
                dic["pos"] = Vector3ToJson(c.transform.position);
                dic["rot"] = Vector3ToJson(c.transform.eulerAngles);
                dic["sc"] = Vector3ToJson(c.transform.lossyScale);

                dic["cr"] = Vector3ToJson(c.center);
                dic["rad"] = c.radius;
                dic["ht"] = c.height;
                // direction is the capsule's axis index: 0 for x, 1 for y, 2 for z.
                dic["dir"] = c.direction;
                colliders.Add(dic);
            }
            return colliders;
        }

        /// <summary>
        /// nodeの情報
        /// </summary>
        /// <returns></returns>
        private object SerializeNode ()
        {
			var nodes = new List<object> ();
			// Nodes keep only their world transform, in the order that GetComponentsInChildren
			// returns them.
			foreach (Node node in GetComponentsInChildren<Node>()) {
				Dictionary<string, object> dic = new Dictionary<string, object>();
				dic["pos"] = Vector3ToJson(node.transform.position);
                dic["rot"] = Vector3ToJson(node.transform.eulerAngles);
				dic["sc"] = Vector3ToJson(node.transform.lossyScale);
				nodes.Add (dic);
			}
			return nodes;
		}
    }
}
