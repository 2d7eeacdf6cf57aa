// Engine stand-in (UnityEngine): Resources. A data file shipped at src/Resources/<path>.txt|.json loads as a TextAsset (asked for as one);
// anything else is a blank placeholder of the type asked (a prefab placeholder GameObject for GameObject/Object).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// Asset kinds of the Resources folders that the scripts load without naming a type (what the imported files are).
		static readonly (string folder, Type type)[] s_kinds = { ("Sound/", typeof(AudioClip)), ("Voice/", typeof(AudioClip)), ("Bgm/", typeof(AudioClip)) };
		static string s_root;

		public static Object Load(string path)
		{
			foreach (var k in s_kinds)
				if (path.StartsWith(k.folder, StringComparison.OrdinalIgnoreCase)) return Load(path, k.type);
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (systemTypeInstance == typeof(TextAsset)) return Data(path) ?? Blank(Path.GetFileName(path), systemTypeInstance);
			if (systemTypeInstance != typeof(Object) && systemTypeInstance != typeof(GameObject) && !typeof(Component).IsAssignableFrom(systemTypeInstance))
				return Blank(Path.GetFileName(path), systemTypeInstance);
			GameObject prefab = GameObject.CreatePrefab(Path.GetFileName(path));
			AddScripts(path, prefab);
			return typeof(Component).IsAssignableFrom(systemTypeInstance) ? prefab.GetComponent(systemTypeInstance) : prefab;
		}

		// The scripts a prefab carries, as "Type" or "Child/Path: Type" (Resources/Prefabs.json, keyed by path, by
		// the name of the field that holds the prefab, or by an asset bundle's path for every prefab in that bundle).
		internal static void AddScripts(string key, GameObject prefab)
		{
			if (Prefabs().TryGetValue(key, out object parts) && parts is List<object> list)
				foreach (string part in list)
				{
					int colon = part.LastIndexOf(':'); // a child name may hold a colon, a type name never
					Transform at = colon < 0 ? prefab.transform : prefab.transform.Find(part.Substring(0, colon));
					at.gameObject.AddComponent(part.Substring(colon + 1).Trim());
				}
		}

		static Dictionary<string, object> s_prefabs;

		static Dictionary<string, object> Prefabs()
		{
			if (s_prefabs == null)
			{
				TextAsset text = Data("Prefabs");
				s_prefabs = (text != null ? JsonUtility.ParseObject(text.text) : null) ?? new Dictionary<string, object>();
			}
			return s_prefabs;
		}

		// the data file shipped at src/Resources/<path>.txt|.json, or null
		internal static TextAsset Data(string path)
		{
			if (Root() != null)
				foreach (var ext in new[] { ".txt", ".json" })
				{
					var file = Path.Combine(Root(), path + ext);
					if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
				}
			return null;
		}

		public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(Load(path, type));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.SetDone();
			return op;
		}

		internal static Object Blank(string name, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject)) return GameObject.CreatePrefab(name);
			if (typeof(Component).IsAssignableFrom(type)) return GameObject.CreatePrefab(name).GetComponent(type);
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
			var o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		static string Root()
		{
			var env = Environment.GetEnvironmentVariable("GAME_RESOURCES");
			if (!string.IsNullOrEmpty(env)) return env;
			if (s_root == null)
			{
				s_root = "";
				for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null && s_root.Length == 0; dir = dir.Parent)
					if (Directory.Exists(Path.Combine(dir.FullName, "src", "Resources"))) s_root = Path.Combine(dir.FullName, "src", "Resources");
			}
			return s_root.Length == 0 ? null : s_root;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal ResourceRequest(Object asset) { this.asset = asset; SetDone(); }
		public Object asset { get; }
	}
}
