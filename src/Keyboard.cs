/*
 * Singleton component that opens the platform touch keyboard, polls every frame until input is
 * done, cleans up the text and passes it to a callback, then destroys its own GameObject.
 * GetInstance returns the cached instance, or one found in the scene, or a fresh copy of the
 * "Keyboard" prefab from Resources. Because each completed input destroys the object, the next
 * GetInstance call finds or creates a new one. Open must be called on that instance and is the
 * only entry point that sets the callback.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;


public class Keyboard : MonoBehaviour
{
	[System.Serializable]
	public class OpenInfo
	{
		/// <summary>
		/// These fields are passed directly as the matching arguments of TouchScreenKeyboard.Open.
		/// </summary>
		public TouchScreenKeyboardType	keyboardType;	//!< iOS 特有のキー配列
		public bool						multiline;		//!< 複数行を有効にするかどうか
		public bool						secure;			//!< iOS 特有の安全なキーボード
		public bool						alert;			//!< Android 特有のアラートモード
		
		public string					text				= string.Empty;	//!< 編集対象になるテキスト
		public bool						autocorrection		= true;			//!< 自動補正が有効になっているかどうか
		public string					textPlaceholder		= string.Empty;	//!< キー入力エリアのテキストがないときに表示するテキスト
	}

    /// <summary>
    /// 呼び出し時に指定できる情報
    /// </summary>
    public OpenInfo info = new OpenInfo();

	// ========================================
	//! シングルトンインスタンス
	private static Keyboard m_Instance;
		
	/// <summary>
	/// Lookup order is the cached static field, then a scene search, then instantiating the prefab.
	/// </summary>
	public static Keyboard GetInstance()
	{
		// インスタンスがあったらそれを返す
		if( m_Instance != null )
		{
			return m_Instance;
		}

		// あるかわからないのでシーンから検索
		m_Instance = FindObjectOfType<Keyboard>();

		// 見つけたら返す
		if( m_Instance != null )
		{
			return m_Instance;
		}

		// なかったら生成する
        GameObject obj = Resources.Load("Keyboard") as GameObject;
        GameObject _instance = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
        _instance.name = "Keyboard";
        m_Instance = _instance.GetComponent<Keyboard>();

		return m_Instance;
	}

	public static void Destroy()
	{
		if( m_Instance == null )
		{
			return;
		}
		// Unity's overloaded == makes a destroyed object compare equal to null, so GetInstance
		// does not keep returning this instance once it is gone.
		Destroy( m_Instance.gameObject );
	}

    // ========================================

    // 入力完了時に呼び出されるコールバック
    private Action<string> m_callback;

    public void Open(OpenInfo openInfo,
        Action<string> Callback)
    {
        // The caller's OpenInfo object itself is stored, not a copy, and EscapeString later reads
        // its multiline flag.
        info = openInfo;
        m_InputText = info.text;
        m_callback = Callback;

        InputFlg = true;

        // A keyboard that is still active is reused as it is, so in that case the new info.text
        // and options are not applied to it.
        if (kb == null || kb.active == false)
        {
            kb = TouchScreenKeyboard.Open(
                info.text,
                info.keyboardType,
                info.autocorrection,
                info.multiline, 
                info.secure, 
                info.alert, 
                info.textPlaceholder);
        }

        // Only one wait loop runs at a time, so a callback from an earlier Open that has not
        // finished yet is never called.
        StopAllCoroutines();
        StartCoroutine(WaitForDoneTextField(kb));
    }


    TouchScreenKeyboard kb;
    string m_InputText = string.Empty;

    bool InputFlg = false;
	

    /// <summary>
    /// yield return 0 waits one frame, so done is polled once per frame.
    /// </summary>
    IEnumerator WaitForDoneTextField(TouchScreenKeyboard kb)
    {
        while (!kb.done)
        {
            yield return 0;
        }
        m_InputText = kb.text;

        CompleteInput(m_InputText);
    }


    private void CompleteInput(string text)
    {
        // Order matters: escaping runs first, surrogate pairs are removed next, the callback gets
        // the final string, and only then is the object destroyed.
        text = EscapeString(text);

        text = ReplaceSurrogateChar(text, string.Empty);
        m_callback(text);

        Destroy();
    }

    private string EscapeString(string source)
    {
        // Trimming happens before quotes are removed, so "  \"x\" " becomes "x".
        source = source.Trim();
        source = source.Replace("\"", string.Empty);

        if (info.multiline == false)
        {
            source = source.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        // Backslashes, braces and square brackets become their full-width forms, so a{b} becomes
        // a｛b｝ and the result keeps none of these ASCII characters.
        source = source.Replace("\\", "＼");
        source = source.Replace("{", "｛");
        source = source.Replace("}", "｝");
        source = source.Replace("[", "［");
        source = source.Replace("]", "］");

        return source;
    }

    /// <summary>
    /// サロゲートペアを探して置き換える
    /// </summary>
    /// <param name="source"></param>
    /// <param name="newValue"></param>
    /// <returns></returns>
    private string ReplaceSurrogateChar(string source, string newValue)
    {
        // At the first surrogate found, the two-char pair is replaced by newValue and the scan
        // restarts on the new string, so "a😀b" with an empty replacement becomes "ab". Recursion
        // depth equals the number of pairs.
        for (int i = 0; i < source.Length; i++)
        {
            if (System.Char.IsSurrogate(source, i))
            {
                source = source.Remove(i, 2);
                source = source.Insert(i, newValue);

                // 残りのサロゲートペアは再帰処理で確認する
                return ReplaceSurrogateChar(source, newValue);
            }
        }

        return source;
    }

    public static bool IsAddress(string text)
    {
		return Regex.IsMatch(text, @"[\w\d_-]+@[\w\d_-]+\.[\w\d._-]+");
    }
}
