// Engine stand-in for what a scene's serialized data gives a new component: fields filled as Unity's serializer would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		[ThreadStatic] static List<Type> s_chain;

		internal static IEnumerable<FieldInfo> Fields(Type type, Type stop)
		{
			for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		internal static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

		internal static void Fill(MonoBehaviour mb)
		{
			if (s_chain == null) s_chain = new List<Type>();
			s_chain.Add(mb.GetType());
			try
			{
				// What the scene or prefab would set: Resources/<type name>.json, its fields keyed by object name where they differ.
				Dictionary<string, object> data = Data(mb.GetType());
				FillObject(mb, mb.GetType(), typeof(MonoBehaviour), mb.gameObject, data);
				JsonUtility.Apply(mb, data, mb.gameObject.name, mb.gameObject);
				// A script that the scene holds switched off (Unity's own name for the flag).
				if (data != null && data.TryGetValue("m_Enabled", out object on)) mb.m_enabled = (bool)on;
				// The clips of the object's Animation whose events the script gets (clip name → function).
				if (data != null && data.TryGetValue("animationEvents", out object clips)) Animation.AddEventClips(mb.gameObject, (Dictionary<string, object>)clips);
				// The object's Animation's default clip, which plays by itself (Animation.playAutomatically).
				if (data != null && data.TryGetValue("playAutomatically", out object clip)) Animation.SetDefaultClip(mb.gameObject, (string)clip);
				// The object's rotation as the scene places it (Transform.localEulerAngles).
				if (data != null && data.TryGetValue("localEulerAngles", out object angles) && angles is Dictionary<string, object> e)
					mb.transform.localEulerAngles = new Vector3(Convert.ToSingle(e["x"]), Convert.ToSingle(e["y"]), Convert.ToSingle(e["z"]));
			}
			finally { s_chain.RemoveAt(s_chain.Count - 1); }
		}

		static void FillObject(object target, Type type, Type stop, GameObject owner, Dictionary<string, object> data = null)
		{
			foreach (FieldInfo f in Fields(type, stop))
			{
				if (!IsSerialized(f) || f.FieldType.IsValueType) continue;
				// (a field the scene leaves empty, null in the data file, gets no blank object; a scene object that the
				// data names, { "name": … }, is made once, by the data, under that name)
				if (data != null && data.TryGetValue(f.Name, out object given)
					&& (given == null || given is Dictionary<string, object> place && place.ContainsKey("name"))) continue;
				try
				{
					if (f.GetValue(target) != null) continue;
					object v = Create(f.FieldType, f.Name, owner);
					if (v != null) f.SetValue(target, v);
				}
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		static readonly Dictionary<Type, Dictionary<string, object>> s_data = new Dictionary<Type, Dictionary<string, object>>();

		internal static Dictionary<string, object> Data(Type type)
		{
			lock (s_data)
				if (!s_data.TryGetValue(type, out Dictionary<string, object> data))
				{
					TextAsset text = Resources.Data(type.FullName) ?? Resources.Data(type.Name);
					s_data[type] = data = text != null && !string.IsNullOrEmpty(text.text) ? JsonUtility.ParseObject(text.text) : null;
				}
			return s_data[type];
		}

		internal static bool IsSerializableClass(Type t) =>
			t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
			&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
			&& t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Uri).Assembly
			&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

		internal static object Create(Type ft, string name, GameObject owner)
		{
			if (ft == typeof(string)) return "";
			if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
			if (s_chain.Contains(ft)) return null;
			if (ft == typeof(GameObject)) return Child(name, owner);
			if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract)
			{
				// An asset the scene would reference: a blank one of that type, its own fields filled.
				var asset = (ScriptableObject)Activator.CreateInstance(ft, true);
				asset.name = name;
				s_chain.Add(ft);
				try { FillObject(asset, ft, typeof(ScriptableObject), owner); }
				finally { s_chain.RemoveAt(s_chain.Count - 1); }
				// Its contents, where a data file for that type ships (Resources/<type name>.json).
				JsonUtility.Apply(asset, Data(ft), null, null);
				return asset;
			}
			if (typeof(Component).IsAssignableFrom(ft))
			{
				Type concrete = Engine.ConcreteType(ft);
				if (concrete == null || s_chain.Contains(concrete)) return null;
				// (a prefab field of a script type carries that script, not one guessed from the field's name)
				GameObject child = Child(name, owner, false);
				if (concrete == typeof(Transform)) return child.transform;
				s_chain.Add(ft);
				try
				{
					Component component = child.GetComponents(concrete).FirstOrDefault() ?? child.AddComponent(concrete);
					// (its other scripts after it, so that they find the children its fields made)
					Resources.AddScripts(name, child);
					return component;
				}
				finally { s_chain.RemoveAt(s_chain.Count - 1); }
			}
			if (IsSerializableClass(ft))
			{
				object obj = Activator.CreateInstance(ft, true);
				s_chain.Add(ft);
				try { FillObject(obj, ft, typeof(object), owner); }
				finally { s_chain.RemoveAt(s_chain.Count - 1); }
				return obj;
			}
			return null;
		}

		static GameObject Child(string name, GameObject owner, bool named = true)
		{
			// A field that holds a prefab refers to an asset, which is in no scene; a prefab named after a
			// script ("coopManagerPrefab") carries that script (one of the field's own type, where it names a component).
			if (name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				GameObject prefab = GameObject.CreatePrefab(name);
				string script = name.Replace("m_", "").Replace("Prefab", "").Replace("prefab", "");
				Type type = Engine.FindType(script, true);
				if (named && type != null && !type.IsAbstract) prefab.AddComponent(type);
				if (named) Resources.AddScripts(name, prefab);
				return prefab;
			}
			// the scene object the data already placed under owner by that name (a prefab's wired button), else a blank one
			Transform placed = owner.transform.FindExisting(name);
			if (placed != null) return placed.gameObject;
			// (a path, "Frame/Points/Point1": its last part under the objects before it)
			int slash = name.LastIndexOf('/');
			if (slash > 0) { owner = Child(name.Substring(0, slash), owner); name = name.Substring(slash + 1); }
			var go = new GameObject(name) { isPlaceholder = true, layer = owner.layer };
			go.transform.SetParent(owner.transform, false);
			return go;
		}
	}
}
