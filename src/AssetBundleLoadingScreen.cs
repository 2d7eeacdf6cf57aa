using UnityEngine;
using System;
using System.Collections.Generic;
using Tallafen.Common;

/// <summary>
/// ダウンロード画面。Shows the download progress of a bundle list in m_ProgressText while
/// AssetBundleLoader loads it. The one instance lives through every scene and carries the
/// AssetBundleLoader.
/// </summary>
public class AssetBundleLoadingScreen : MonoBehaviour
{
	[SerializeField]
	private TextMesh m_ProgressText;

	private static AssetBundleLoadingScreen m_Instance;

	public static AssetBundleLoadingScreen GetInstance()
	{
		return m_Instance;
	}

	/// <summary>
	/// Creates the screen (and the loader) the first time; later calls keep the one there is.
	/// </summary>
	public static void Acquire()
	{
		if (m_Instance != null)
		{
			return;
		}
		GameObject go = new GameObject("AssetBundleLoadingScreen");
		DontDestroyOnLoad(go);
		if (Singleton<AssetBundleLoader>.I == null)
		{
			go.AddComponent<AssetBundleLoader>();
		}
		m_Instance = go.AddComponent<AssetBundleLoadingScreen>();
		m_Instance.m_ProgressText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Loads the list with the progress shown; the bundles that came over WWW are reported to
	/// NativeSceneManager.OnChangeAssetBundle.
	/// </summary>
	public void ShowByBundleInfos(List<BundleInfo> bundleInfos, Action<bool, string> onComplete)
	{
		List<BundleInfo> downloadList = bundleInfos.FindAll(info => !Caching.IsVersionCached(info.url, info.version));

		m_ProgressText.gameObject.SetActive(true);
		SetProgress(0f);
		StartCoroutine(Singleton<AssetBundleLoader>.I.LoadBundles(bundleInfos, SetProgress, (bool result, string error) => {
			UiController.GetInstance().NativeSceneManager.OnChangeAssetBundle(downloadList);
			onComplete(result, error);
		}));
	}

	public void NotShowByBundleInfos(List<BundleInfo> bundleInfos, Action<bool, string> onComplete)
	{
		StartCoroutine(Singleton<AssetBundleLoader>.I.LoadBundles(bundleInfos, null, onComplete));
	}

	/// <summary>
	/// Hides the progress; a failed load is reported in a popup before callback runs.
	/// </summary>
	public void OnComplete(bool result, string error, Action callback)
	{
		m_ProgressText.gameObject.SetActive(false);
		if (result)
		{
			callback();
			return;
		}
		PopupDialog.I.OpenOk("データのダウンロードに失敗しました。\n" + error, (PopupDialog.ButtonType bType) => {
			callback();
		});
	}

	private void SetProgress(float progress)
	{
		m_ProgressText.text = "ダウンロード中 " + Mathf.FloorToInt(progress * 100f) + "%";
	}
}
