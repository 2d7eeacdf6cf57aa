/*
 * Swaps the sprite font's bitmap font for one delivered by AssetBundleLoader under the font's
 * current name, and removes that listener when destroyed.
 */
using System;

using UnityEngine;

public class ExSpriteFontBundleMod : MonoBehaviour
{
	string m_name;
	Action<exBitmapFont> m_callback;
	void Start()
	{
		var _font = GetComponent<exSpriteFont>();
		if (_font == null)
		{
			return;
		}
		m_name = _font.fontInfo.name;
		m_callback = (exBitmapFont _fontInfo) =>
		{
			_font.fontInfo = _fontInfo;
		};
		AssetBundleLoader.I.AddListener<exBitmapFont>(m_name, m_name, m_callback);
	}
	
	void OnDestroy()
	{
		// Both stay null when Start found no exSpriteFont, so there is nothing to remove.
		if (m_name == null || m_callback == null)
		{
			return;
		}
		try
		{
			AssetBundleLoader.I.RemoveListener<exBitmapFont>(m_name, m_name, m_callback);
		}
		catch (Exception)
		{
		}
	}
}
