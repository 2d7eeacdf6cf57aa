/*
 * Base class for editor components: Serialize and Deserialize forward to SerializeImpl and
 * DeserializeImpl, whose base versions return null and do nothing.
 */
using UnityEngine;
using ex2D;
using System.Collections.Generic;

namespace LevelEditor {
	public class LevelEditorComponent : MonoBehaviour {
		public object Serialize()
		{
			return SerializeImpl ();
		}
		
		public void Deserialize(object obj)
		{
			DeserializeImpl (obj);
		}
		
		protected virtual object SerializeImpl()
		{
			return null;
		}
		
		protected virtual void DeserializeImpl(object obj)
		{

		}

		/// <summary>
		/// Rounds each axis to four decimals, for example 1.234567 → 12345.67 → 12346 → 1.2346.
		/// </summary>
		public object Vector3ToJson(UnityEngine.Vector3 vec) {
			var elem = new Dictionary<string,object>();
			elem["x"] = Mathf.Round(vec.x * 10000) / 10000;
			elem["y"] = Mathf.Round(vec.y * 10000) / 10000;
			elem["z"] = Mathf.Round(vec.z * 10000) / 10000;
			return elem;
		}
	}
}
