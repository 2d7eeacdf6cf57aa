using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Downloads asset bundles (WWW, kept in Unity's cache by version) and loads assets from them.
/// A bundle that is not loaded gives what Resources has under bundle path/asset name (a blank
/// placeholder for missing art). Listeners hear about an asset each time its bundle is loaded.
/// </summary>
public class AssetBundleLoader : Singleton<AssetBundleLoader>
{
	private class Listener
	{
		public string bundleName;
		public string assetName;
		public Type type;
		public Delegate callback;
	}

	private Dictionary<string, AssetBundle> m_Bundles = new Dictionary<string, AssetBundle>();
	private Dictionary<string, int> m_Versions = new Dictionary<string, int>();
	private List<Listener> m_Listeners = new List<Listener>();
	private Coroutine m_BackgroundDownload;

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}

	#region ロード
	public T Load<T>(string bundleName, string assetName) where T : UnityEngine.Object
	{
		return Load(bundleName, assetName, typeof(T)) as T;
	}

	private UnityEngine.Object Load(string bundleName, string assetName, Type type)
	{
		AssetBundle bundle;
		if (m_Bundles.TryGetValue(bundleName, out bundle))
		{
			return bundle.Load(assetName, type);
		}
		return Resources.Load(bundleName + "/" + assetName, type);
	}

	/// <summary>
	/// Loads the bundle first when it is not loaded (a failed download still answers, from
	/// Resources).
	/// </summary>
	public void LoadAsync<T>(AstKv kv, string assetName, Action<T> callback) where T : UnityEngine.Object
	{
		LoadAsyncByBundleInfo<T>(BundleInfoUtil.Create(kv.ToName()), assetName, callback);
	}

	public void LoadAsyncByBundleInfo<T>(BundleInfo bundleInfo, string assetName, Action<T> callback) where T : UnityEngine.Object
	{
		StartCoroutine(LoadBundle(bundleInfo, (string error) => {
			callback(Load<T>(bundleInfo.escapedName, assetName));
		}));
	}
	#endregion

	#region バンドル
	public bool IsLoaded(BundleInfo bundleInfo)
	{
		int version;
		return m_Bundles.ContainsKey(bundleInfo.escapedName)
			&& m_Versions.TryGetValue(bundleInfo.escapedName, out version) && version == bundleInfo.version;
	}

	/// <summary>
	/// True when some bundle of the list is neither loaded nor in the download cache.
	/// </summary>
	public bool NeedLoadingFromWWW(List<BundleInfo> bundleInfos)
	{
		foreach (BundleInfo info in bundleInfos)
		{
			if (!IsLoaded(info) && !Caching.IsVersionCached(info.url, info.version))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Loads the bundles one after another; progress runs from 0 to 1. onComplete gets false and
	/// the first error when a download failed (the rest are still loaded).
	/// </summary>
	public IEnumerator LoadBundles(List<BundleInfo> bundleInfos, Action<float> onProgress, Action<bool, string> onComplete)
	{
		string firstError = null;
		for (int i = 0; i < bundleInfos.Count; i++)
		{
			if (onProgress != null)
			{
				onProgress((float)i / bundleInfos.Count);
			}
			yield return StartCoroutine(LoadBundle(bundleInfos[i], (string error) => {
				if (firstError == null)
				{
					firstError = error;
				}
			}));
		}
		if (onProgress != null)
		{
			onProgress(1f);
		}
		onComplete(firstError == null, firstError);
	}

	private IEnumerator LoadBundle(BundleInfo bundleInfo, Action<string> onDone)
	{
		if (IsLoaded(bundleInfo))
		{
			onDone(null);
			yield break;
		}

		WWW www = WWW.LoadFromCacheOrDownload(bundleInfo.url, bundleInfo.version);
		yield return www;

		if (!string.IsNullOrEmpty(www.error) || www.assetBundle == null)
		{
			string error = string.IsNullOrEmpty(www.error) ? "not an asset bundle" : www.error;
			Debug.LogWarning("AssetBundle " + bundleInfo.escapedName + ": " + error);
			onDone(error);
			yield break;
		}

		AssetBundle old;
		if (m_Bundles.TryGetValue(bundleInfo.escapedName, out old) && old != www.assetBundle)
		{
			old.Unload(false);
		}
		m_Bundles[bundleInfo.escapedName] = www.assetBundle;
		m_Versions[bundleInfo.escapedName] = bundleInfo.version;

		NotifyListeners(bundleInfo.escapedName);
		onDone(null);
	}

	/// <summary>
	/// シーン切り替え時に読み込み済みのバンドルを解放する
	/// </summary>
	public void UnloadByScene()
	{
		foreach (AssetBundle bundle in m_Bundles.Values)
		{
			bundle.Unload(false);
		}
		m_Bundles.Clear();
		m_Versions.Clear();
	}

	/// <summary>
	/// Drops the loaded bundles and the download cache.
	/// </summary>
	public void ClearCache()
	{
		StopBackgroundDownload();
		UnloadByScene();
		Caching.CleanCache();
	}
	#endregion

	#region バックグラウンドダウンロード
	/// <summary>
	/// After delay seconds, puts every bundle bundle/list named into the download cache, one at a
	/// time, without loading it.
	/// </summary>
	public static void StartBackgroundDownload(float delay)
	{
		StopBackgroundDownload();
		if (I == null)
		{
			return;
		}
		I.m_BackgroundDownload = I.StartCoroutine(I.BackgroundDownload(delay));
	}

	public static void StopBackgroundDownload()
	{
		if (I == null || I.m_BackgroundDownload == null)
		{
			return;
		}
		I.StopCoroutine(I.m_BackgroundDownload);
		I.m_BackgroundDownload = null;
	}

	private IEnumerator BackgroundDownload(float delay)
	{
		yield return new WaitForSeconds(delay);

		foreach (BundleInfo info in new List<BundleInfo>(BundleInfoUtil.ServerBundles))
		{
			if (IsLoaded(info) || Caching.IsVersionCached(info.url, info.version))
			{
				continue;
			}
			WWW www = WWW.LoadFromCacheOrDownload(info.url, info.version);
			yield return www;
		}
		m_BackgroundDownload = null;
	}
	#endregion

	#region リスナー
	public void AddListener<T>(string bundleName, string assetName, Action<T> callback) where T : UnityEngine.Object
	{
		m_Listeners.Add(new Listener { bundleName = bundleName, assetName = assetName, type = typeof(T), callback = callback });
		if (m_Bundles.ContainsKey(bundleName))
		{
			callback(Load<T>(bundleName, assetName));
		}
	}

	public void RemoveListener<T>(string bundleName, string assetName, Action<T> callback) where T : UnityEngine.Object
	{
		m_Listeners.RemoveAll(l => l.bundleName == bundleName && l.assetName == assetName && l.callback.Equals(callback));
	}

	private void NotifyListeners(string bundleName)
	{
		foreach (Listener listener in m_Listeners.FindAll(l => l.bundleName == bundleName))
		{
			listener.callback.DynamicInvoke(Load(listener.bundleName, listener.assetName, listener.type));
		}
	}
	#endregion
}
