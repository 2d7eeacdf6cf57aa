// Engine stand-in for Object.Instantiate: deep copy of a GameObject hierarchy, component fields remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go) return CloneTree(go, position, rotation, parent);
			if (original is Component comp)
			{
				var map = new Dictionary<Object, Object>();
				CloneTree(comp.gameObject, position, rotation, parent, map);
				return map[comp];
			}
			// A plain Object is copied member by member here, so its lists and arrays stay shared
			// with the original; Unity's Instantiate copies the serialized data instead.
			var copy = (Object)s_memberwiseClone.Invoke(original, null);
			copy.m_instanceId = Object.NextId();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CloneTree(GameObject src, Vector3? position, Quaternion? rotation, Transform parent, Dictionary<Object, Object> map = null)
		{
			map = map ?? new Dictionary<Object, Object>();
			var pairs = new List<(Component from, Component to)>();
			GameObject root = Copy(src, map, pairs);
			foreach ((Component from, Component to) in pairs)
				CopyFields(from, to, from.GetType(), BaseOf(from), from is MonoBehaviour, map, 0);
			root.name = src.name + "(Clone)";
			Transform t = root.transform;
			if (parent != null) t.SetParent(parent, false);
			if (position.HasValue) t.position = position.Value;
			if (rotation.HasValue) t.rotation = rotation.Value;
			foreach (Transform x in t.SelfAndDescendants())
				foreach (Component c in x.gameObject.m_components.ToArray())
					if (c is MonoBehaviour mb && Object.IsAlive(mb) && x.gameObject.activeInHierarchy)
					{
						mb.EngineAwake();
						if (mb.enabled && Object.IsAlive(mb) && x.gameObject.activeInHierarchy) mb.EngineEnable();
					}
					else if (c is Animation anim && Object.IsAlive(anim) && x.gameObject.activeInHierarchy) anim.PlayOnStart();
			return root;
		}

		// a script's serialized fields are copied (as Unity's serializer does), an engine component's fields all
		static void CopyFields(object from, object to, Type type, Type stop, bool serializedOnly, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields.Fields(type, stop))
				if (!f.IsStatic && !f.IsLiteral && (!serializedOnly || SerializedFields.IsSerialized(f)))
					f.SetValue(to, Remap(f.GetValue(from), map, depth));
		}

		static Type BaseOf(Component c) => c is MonoBehaviour ? typeof(MonoBehaviour) : c is Behaviour ? typeof(Behaviour) : typeof(Component);

		static GameObject Copy(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src.name) { isPlaceholder = src.isPlaceholder, layer = src.layer, tag = src.tag, m_activeSelf = src.activeSelf };
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component comp in src.m_components)
			{
				if (comp is Transform || !Object.IsAlive(comp)) continue;
				var c = (Component)Activator.CreateInstance(comp.GetType(), true);
				c.m_gameObject = go;
				go.m_components.Add(c);
				if (comp is Behaviour b) ((Behaviour)c).m_enabled = b.m_enabled;
				if (c is MonoBehaviour mb) Engine.RegisterBehaviour(mb);
				map[comp] = c;
				pairs.Add((comp, c));
			}
			foreach (Transform child in src.transform.m_children.ToArray())
			{
				GameObject cc = Copy(child.gameObject, map, pairs);
				cc.transform.m_parent = go.transform;
				go.transform.m_children.Add(cc.transform);
			}
			return go;
		}

		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			// Nested serializable classes are copied only below depth 7 here, and deeper ones stay
			// shared; Unity's serializer goes to depth 10.
			if (v != null && depth < 7 && SerializedFields.IsSerializableClass(v.GetType()))
			{
				object copy = Activator.CreateInstance(v.GetType(), true);
				CopyFields(v, copy, v.GetType(), typeof(object), true, map, depth + 1);
				return copy;
			}
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : v;
			if (v is Array arr && !arr.GetType().GetElementType().IsPrimitive && arr.Rank == 1)
			{
				var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map, depth), i);
				return copy;
			}
			if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in list) copy.Add(Remap(e, map, depth));
				return copy;
			}
			if (v is Array prim) return prim.Clone();
			return v;
		}
	}
}
