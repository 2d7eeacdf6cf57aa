using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;

/// <summary>
/// 通信結果(JSON)
/// </summary>
public delegate void WWWJsonResponse(JSONObject json);
/// <summary>
/// 通信結果(生データ)
/// </summary>
public delegate void WWWBytesResponse(WWW www, byte[] bytes);
/// <summary>
/// 通信失敗
/// </summary>
public delegate void WWWFailed(RequestError requestError);
/// <summary>
/// 通信進捗(0～1)
/// </summary>
public delegate void WWWProgressChanged(float progress);

/// <summary>
/// Network failure of one request: the address asked and WWW's error text. Server-side errors are
/// not failures; they come back in the reply's error, errorMessage or message field.
/// </summary>
public class RequestError
{
	public string url;
	public string error;

	public RequestError(string url, string error)
	{
		this.url = url;
		this.error = error;
	}
}

/// <summary>
/// Requests to the game server. Each request runs as a coroutine on one hidden object that survives
/// scene loads. The cookie and token of TallafenCookie go with every ajax request, and cookies the
/// server sets are stored. The last callback runs after either the reply or the failure handling.
/// A network failure goes to the failed callback; without one, a retry popup sends the request again.
/// </summary>
public class HTTP : MonoBehaviour
{
	private const string TOKEN_COOKIE_NAME = "tallafentoken";

	private static HTTP m_Instance;

	private static HTTP I
	{
		get
		{
			if (m_Instance == null)
			{
				// 保存済みのCookieを読み込んでから通信を始める
				TallafenCookie.LoadCookie();
				GameObject go = new GameObject("HTTP");
				DontDestroyOnLoad(go);
				m_Instance = go.AddComponent<HTTP>();
			}
			return m_Instance;
		}
	}

	#region ajax
	public static void AjaxRequest(string path, Hashtable parameters, WWWJsonResponse onResponse, WWWFailed onFailed = null, WWWProgressChanged onProgress = null, Action onComplete = null)
	{
		Request(Setting.GetAjaxURL() + path, parameters, JsonHandler(onResponse), onFailed, onProgress, onComplete, true);
	}

	public static void AjaxRequest(string path, Hashtable parameters, WWWBytesResponse onResponse, WWWFailed onFailed = null, WWWProgressChanged onProgress = null, Action onComplete = null)
	{
		Request(Setting.GetAjaxURL() + path, parameters, onResponse, onFailed, onProgress, onComplete, true);
	}

	public static void AjaxRequestSSL(string path, Hashtable parameters, WWWJsonResponse onResponse, WWWFailed onFailed = null, WWWProgressChanged onProgress = null, Action onComplete = null)
	{
		Request(Setting.GetSSLAjaxURL() + path, parameters, JsonHandler(onResponse), onFailed, onProgress, onComplete, true);
	}
	#endregion

	#region 画像
	/// <summary>
	/// url is relative to Setting.GetImgURL(). No cookie or token is sent with images.
	/// </summary>
	public static void ImgRequest(string url, WWWBytesResponse onResponse, WWWFailed onFailed = null, WWWProgressChanged onProgress = null, Action onComplete = null)
	{
		Request(Setting.GetImgURL() + url, null, onResponse, onFailed, onProgress, onComplete, false);
	}
	#endregion

	private static WWWBytesResponse JsonHandler(WWWJsonResponse onResponse)
	{
		return (WWW www, byte[] bytes) => {
			if (onResponse != null)
			{
				onResponse(new JSONObject(www.text));
			}
		};
	}

	private static void Request(string url, Hashtable parameters, WWWBytesResponse onResponse, WWWFailed onFailed, WWWProgressChanged onProgress, Action onComplete, bool withCookie)
	{
		I.StartCoroutine(I.RequestCoroutine(url, parameters, onResponse, onFailed, onProgress, onComplete, withCookie));
	}

	private IEnumerator RequestCoroutine(string url, Hashtable parameters, WWWBytesResponse onResponse, WWWFailed onFailed, WWWProgressChanged onProgress, Action onComplete, bool withCookie)
	{
		WWW www;
		if (withCookie)
		{
			WWWForm form = new WWWForm();
			if (parameters != null)
			{
				foreach (DictionaryEntry entry in parameters)
				{
					form.AddField(entry.Key.ToString(), ToFieldValue(entry.Value));
				}
			}

			// Cookie: 保存済みCookie + 送信内容から作ったトークン
			Dictionary<string, string> addCookie = new Dictionary<string, string>();
			addCookie.Add(TOKEN_COOKIE_NAME, TallafenCookie.CreateTokenString(form));
			Dictionary<string, string> headers = form.headers;
			headers["Cookie"] = TallafenCookie.GetCookieString(url, addCookie);

			www = new WWW(url, form.data, headers);
		}
		else
		{
			www = new WWW(url);
		}

		while (!www.isDone)
		{
			if (onProgress != null)
			{
				onProgress(www.progress);
			}
			yield return null;
		}
		if (onProgress != null)
		{
			onProgress(1f);
		}

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogWarning("HTTP failed: " + url + " " + www.error);
			if (onFailed != null)
			{
				onFailed(new RequestError(url, www.error));
			}
			if (onComplete != null)
			{
				onComplete();
			}
			if (onFailed == null)
			{
				// 通信リトライ画面
				PopupDialog.I.OpenOk("通信に失敗しました。\n再度通信します。", (PopupDialog.ButtonType bType) => {
					Request(url, parameters, onResponse, onFailed, onProgress, onComplete, withCookie);
				});
			}
			yield break;
		}

		if (withCookie)
		{
			StoreCookie(www, url);
		}

		if (onResponse != null)
		{
			onResponse(www, www.bytes);
		}
		if (onComplete != null)
		{
			onComplete();
		}
	}

	private static string ToFieldValue(object value)
	{
		if (value == null)
		{
			return string.Empty;
		}
		if (value is bool)
		{
			return (bool)value ? "true" : "false";
		}
		return value.ToString();
	}

	/// <summary>
	/// Set-Cookie of the reply goes into TallafenCookie, which is saved at once.
	/// </summary>
	private static void StoreCookie(WWW www, string url)
	{
		foreach (KeyValuePair<string, string> header in www.responseHeaders)
		{
			if (string.Equals(header.Key, "SET-COOKIE", StringComparison.OrdinalIgnoreCase))
			{
				TallafenCookie.SetCookieString(header.Value, url);
				TallafenCookie.SaveCookie();
			}
		}
	}
}
