// Engine stand-in (UnityEngine): AssetBundle. A bundle here is a JSON object of asset name -> text (served by the
// game-server stand-in): a name in it loads as a TextAsset with that text, any other name as a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, string> m_assets;

		AssetBundle(string name, Dictionary<string, string> assets) { this.name = name; m_assets = assets; }

		internal static AssetBundle FromText(string name, string json)
		{
			try { return new AssetBundle(name, JsonUtility.ReadTextObject(json)); }
			catch (Exception) { return null; }
		}

		public static AssetBundle LoadFromMemory(byte[] binary) => FromText("", Encoding.UTF8.GetString(binary ?? new byte[0]));
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary) => LoadFromMemory(binary);
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) => new AssetBundleCreateRequest(LoadFromMemory(binary));
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => CreateFromMemory(binary);

		public Object mainAsset => m_assets.Count == 0 ? null : LoadAsset(m_assets.Keys.First(), typeof(Object));
		public bool Contains(string name) => m_assets.ContainsKey(name);

		public Object Load(string name) => LoadAsset(name, typeof(Object));
		public Object Load(string name, Type type) => LoadAsset(name, type);
		public T Load<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
		public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
		public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
		public Object LoadAsset(string name, Type type)
		{
			if (m_assets.TryGetValue(name, out var text) && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(name, text);
			Object blank = Resources.Blank(name, type);
			// a prefab carries the scripts that Prefabs.json gives its bundle (by the path after "/bundle/")
			int at = this.name.IndexOf("/bundle/", StringComparison.Ordinal);
			if (at >= 0 && blank is GameObject prefab) Resources.AddScripts(this.name.Substring(at + 8).Split('?')[0], prefab);
			return blank;
		}

		public AssetBundleRequest LoadAsync(string name, Type type) => new AssetBundleRequest(LoadAsset(name, type));
		public AssetBundleRequest LoadAssetAsync(string name, Type type) => LoadAsync(name, type);
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAsync(name, typeof(T));

		public Object[] LoadAll() => LoadAll(typeof(Object));
		public Object[] LoadAll(Type type) => type.IsAssignableFrom(typeof(TextAsset)) ? m_assets.Keys.Select(k => LoadAsset(k, type)).ToArray() : new Object[0];
		public Object[] LoadAllAssets() => LoadAll(typeof(Object));
		public Object[] LoadAllAssets(Type type) => LoadAll(type);

		/// <summary>
		/// The unloadAllLoadedObjects argument is ignored in this stub: only the bundle is marked
		/// destroyed, whereas Unity with true also destroys the assets already loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) => m_destroyed = true;
	}

	public class AssetBundleRequest : AsyncOperation
	{
		/// <summary>
		/// In this stub the request is already done when it is built, so a coroutine yielding on it
		/// resumes without waiting for a load.
		/// </summary>
		internal AssetBundleRequest(Object asset) { this.asset = asset; SetDone(); }
		public Object asset { get; }
		public Object[] allAssets => asset == null ? new Object[0] : new[] { asset };
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; SetDone(); }
		public AssetBundle assetBundle { get; }
	}
}
