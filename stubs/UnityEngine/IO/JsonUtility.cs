// Engine stand-in for UnityEngine.JsonUtility: fills an object's serialized fields (public or [SerializeField])
// from JSON, as Unity's serializer does. The field filler uses it to give a data asset its shipped contents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			int i = 0;
			Assign(objectToOverwrite, Parse(json, ref i) as Dictionary<string, object>, null);
		}

		// One JSON object, its string values as text and any other value as its JSON source (an asset bundle).
		internal static Dictionary<string, string> ReadTextObject(string s)
		{
			var result = new Dictionary<string, string>();
			int i = 0;
			Skip(s, ref i);
			if (s[i++] != '{') throw new FormatException("not a JSON object");
			for (Skip(s, ref i); s[i] != '}'; Skip(s, ref i))
			{
				string key = (string)Parse(s, ref i);
				Skip(s, ref i);
				i++; // ':'
				Skip(s, ref i);
				int start = i;
				object value = Parse(s, ref i);
				result[key] = value as string ?? s.Substring(start, i - start);
				Skip(s, ref i);
				if (s[i] == ',') i++;
			}
			return result;
		}

		// Applies the fields of a parsed JSON object; the fields under the key `name`, where it holds an object, after them.
		// Objects that a list holds by count are made under owner, as a scene's would be.
		internal static void Apply(object target, Dictionary<string, object> values, string name, GameObject owner)
		{
			Assign(target, values, owner);
			if (values == null || name == null) return;
			// (where two objects share a name, "Parent/Name" gives the one under that parent, and a longer path of the
			// objects above it, "Grandparent/Parent/Name", the one under those; the longest path listed wins)
			object own = null;
			var paths = new List<string>();
			for (Transform at = owner?.transform.parent; at != null; at = at.parent) paths.Insert(0, at.name + "/" + (paths.Count > 0 ? paths[0] : name));
			if (!paths.Any(p => values.TryGetValue(p, out own)) && !values.TryGetValue(name, out own)) return;
			// Two scripts of one type on one object: a list, one entry per script in the order they were added.
			if (own is List<object> each && target is Component c) own = each.ElementAtOrDefault(Array.IndexOf(owner.GetComponents(c.GetType()), c));
			Assign(target, own as Dictionary<string, object>, owner);
		}

		internal static Dictionary<string, object> ParseObject(string json)
		{
			int i = 0;
			return Parse(json, ref i) as Dictionary<string, object>;
		}

		static void Assign(object target, Dictionary<string, object> values, GameObject owner)
		{
			if (target == null || values == null) return;
			foreach (FieldInfo f in SerializedFields.Fields(target.GetType(), typeof(Object)))
				if (SerializedFields.IsSerialized(f) && values.TryGetValue(f.Name, out object v))
					f.SetValue(target, Convert(v, f.FieldType, f.Name, owner));
		}

		static GameObject Holder(GameObject owner, string name)
		{
			for (Transform at = owner.transform; at != null; at = at.parent)
				if (at.name == name) return at.gameObject;
			return null;
		}

		// the object, or its component of type t
		static object Pick(GameObject go, Type t) =>
			go == null || t == typeof(GameObject) ? go : typeof(Component).IsAssignableFrom(t) ? go.GetComponent(t) : null;

		static object Convert(object v, Type t, string name, GameObject owner)
		{
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v as string ?? System.Convert.ToString(v, CultureInfo.InvariantCulture);
			if (t.IsEnum && v is string member) return Enum.Parse(t, member);
			if (t.IsEnum) return Enum.ToObject(t, System.Convert.ToInt64(v, CultureInfo.InvariantCulture));
			if (t.IsPrimitive) return System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
			// "..": the object above owner, as a prefab's part refers to the prefab's root.
			if (owner != null && owner.transform.parent != null && "..".Equals(v) && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
				return Pick(owner.transform.parent.gameObject, t);
			// An asset reference by its path; a scene object (under owner) by its name, or by its path from its root;
			// the owner itself, or one that holds it (a prefab's root), by its own name.
			if (typeof(Object).IsAssignableFrom(t) && v is string path)
			{
				bool inScene = owner != null && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t));
				GameObject holder = inScene ? Holder(owner, path) : null;
				if (holder != null) return Pick(holder, t);
				return inScene && path.IndexOf('/') < 0 ? SerializedFields.Create(t, path, owner)
					: Pick(owner != null ? GameObject.Find(path) : null, t) ?? Resources.Load(path, t);
			}
			// A scene object whose place the code reads: { "name": …, "localPosition": [x, y, z] }, "active": false where
			// the scene holds it hidden (a popup that the code shows).
			if (owner != null && v is Dictionary<string, object> place && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
			{
				var placed = (Object)SerializedFields.Create(t, place.TryGetValue("name", out object n) ? (string)n : name, owner);
				if (place.TryGetValue("localPosition", out object p) && p is List<object> xyz)
				{
					Transform tr = placed is GameObject go ? go.transform : ((Component)placed).transform;
					tr.localPosition = new Vector3(System.Convert.ToSingle(xyz[0]), System.Convert.ToSingle(xyz[1]), System.Convert.ToSingle(xyz[2]));
				}
				if (place.TryGetValue("active", out object active)) (placed is GameObject g ? g : ((Component)placed).gameObject).SetActive((bool)active);
				return placed;
			}
			// An art list: as many blank placeholders as the number says.
			if (v is double count && (t.IsArray || t.IsGenericType))
				v = Enumerable.Range(0, (int)count).Select(n => (object)(name + n)).ToList();
			if (v is List<object> items)
			{
				Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (object item in items) list.Add(Convert(item, element, name + list.Count, owner));
				if (!t.IsArray) return list;
				Array array = Array.CreateInstance(element, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			// A [Serializable] class of such a list: a new one, its fields filled as the serializer would.
			if (v is string && owner != null && SerializedFields.IsSerializableClass(t)) return SerializedFields.Create(t, (string)v, owner);
			object obj = Activator.CreateInstance(t, true);
			Assign(obj, v as Dictionary<string, object>, owner);
			return obj;
		}

		static object Parse(string s, ref int i)
		{
			Skip(s, ref i);
			char c = s[i];
			if (c == '{')
			{
				var d = new Dictionary<string, object>();
				i++;
				for (Skip(s, ref i); s[i] != '}'; Skip(s, ref i))
				{
					string key = (string)Parse(s, ref i);
					Skip(s, ref i);
					i++; // ':'
					d[key] = Parse(s, ref i);
					Skip(s, ref i);
					if (s[i] == ',') i++;
				}
				i++;
				return d;
			}
			if (c == '[')
			{
				var l = new List<object>();
				i++;
				for (Skip(s, ref i); s[i] != ']'; Skip(s, ref i))
				{
					l.Add(Parse(s, ref i));
					Skip(s, ref i);
					if (s[i] == ',') i++;
				}
				i++;
				return l;
			}
			if (c == '"')
			{
				var sb = new StringBuilder();
				for (i++; s[i] != '"'; i++)
				{
					if (s[i] != '\\') { sb.Append(s[i]); continue; }
					char e = s[++i];
					if (e == 'u') { sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 4; }
					else sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'b' ? '\b' : e == 'f' ? '\f' : e);
				}
				i++;
				return sb.ToString();
			}
			int start = i;
			while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
			string word = s.Substring(start, i - start);
			if (word == "true" || word == "false") return word == "true";
			if (word == "null") return null;
			return double.Parse(word, CultureInfo.InvariantCulture);
		}

		static void Skip(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}
	}
}
