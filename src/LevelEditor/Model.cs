/*
 * Exports a placed model as its name without the part before the first underscore, plus its world
 * position, Euler rotation and lossy scale, each rounded.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace LevelEditor {
	public class Model : LevelEditorComponent {
		protected override object SerializeImpl() {
			var r = new Dictionary<string, object>();
			var chunks = this.name.Split('_');
			var length = this.name.Length;
			// For example, "mdl_tree_01" splits into mdl, tree and 01 and yields "tree_01".
			r["n"] = string.Join("_", chunks.Skip(1).Take(length - 1).ToArray());
			r["pos"] = Vector3ToJson(transform.position);
			r["rot"] = Vector3ToJson(transform.eulerAngles);
			r["sc"] = Vector3ToJson(transform.lossyScale);
			return r;
		}
	}
}
