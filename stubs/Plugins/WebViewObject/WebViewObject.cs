// Stands in for WebViewObject (the unity-webview plugin's native web view): there is no browser
// here, so it keeps what it is given (callback, cookies, URL, margins, visibility) and logs the
// pages it is asked to show and the scripts it is asked to run.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	Action<string> m_Callback;
	readonly Dictionary<string, string> m_Cookies = new Dictionary<string, string>();
	string m_Url;
	bool m_Visible;
	int m_Left, m_Top, m_Right, m_Bottom;

	public void Init(Action<string> callback) { m_Callback = callback; }

	public void SetCookie(string host, string name, string value) { m_Cookies[host + "\n" + name] = value; }

	public void LoadURL(string url)
	{
		m_Url = url;
		Debug.Log("WebView LoadURL " + url);
	}

	public void SetVisibility(bool v) { m_Visible = v; }

	public void SetMargins(int left, int top, int right, int bottom)
	{
		m_Left = left; m_Top = top; m_Right = right; m_Bottom = bottom;
	}

	public void EvaluateJS(string js) { Debug.Log("WebView EvaluateJS " + js); }
}
