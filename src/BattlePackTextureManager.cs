/*
 * Packs battle textures into shared atlases, choosing the atlas by the name's prefix before the
 * first colon. Names starting "t" go into one 512x512 atlas. Names starting "f" or "bu" fill
 * 2048x2048 atlases of sixteen textures each, with a new one added as needed. Callers prepare
 * every texture, call Pack once, and then read textures, rects, materials or sprites back by the
 * same name. Prefixes other than these three are ignored when preparing and setting.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

public class BattlePackTextureManager : Singleton<BattlePackTextureManager> 
{
    readonly Vector2 Pivot = new Vector2(0.5f, 0.5f);
    /// <summary>
    /// Every atlas this class creates uses this format.
    /// </summary>
    TextureFormat m_TextureFormat = TextureFormat.DXT5;

	PackTextureManager m_thumbPackTextureManager;

    PackTextureManager m_skillPackTextureManager;

	List<PackTextureManager> m_bodyPackTextureManagers;
	/// <summary>
	/// Counts "f" and "bu" textures together, so both kinds share the same run of body atlases.
	/// </summary>
	int bodyTextureCount;

	protected override void Init()
	{
		m_thumbPackTextureManager = new PackTextureManager(512, 512, m_TextureFormat, false);
		m_bodyPackTextureManagers = new List<PackTextureManager>();
	}

	public void Prepare(string name, Texture2D tex)
	{
		// A name without a colon is used whole as its prefix, so "bu:12" gives "bu" and "t" gives
		// "t".
		var nameprefix = name.Split(':')[0];
		switch (nameprefix)
		{
		    case "t": // thumb
		        m_thumbPackTextureManager.PrepareTexture(name, tex);
		        break;
		    case "f": // fight
		    case "bu": // body unit
		        // Each multiple of 16 opens a new atlas: the 17th body texture sees a count of 16,
		        // adds atlas 1, and lands in it because 16/16 is 1.
		        if (bodyTextureCount % 16 == 0)
		        {
		            m_bodyPackTextureManagers.Add(new PackTextureManager(2048, 2048, m_TextureFormat, false));
		        }
		        m_bodyPackTextureManagers[bodyTextureCount/16].PrepareTexture(name, tex);
		        bodyTextureCount++;
		        break;
		}
	}

	public void Pack()
	{
		// Every atlas is packed, the thumb atlas first.
		m_thumbPackTextureManager.Pack();

		foreach (var bodyManager in m_bodyPackTextureManagers)
        {
            bodyManager.Pack();
        }
	}

	public Texture2D GetTexture(string name)
	{
	    var nameprefix = name.Split(':')[0];
	    switch (nameprefix)
	    {
	        case "t": // thumb
	            break;
	        case "f": // fight
	        case "bu": // body unit
	            // Atlases are searched in creation order, and the first one holding the name wins.
	            foreach (var bodyManager in m_bodyPackTextureManagers)
	            {
	                if (bodyManager.HasTexture(name))
	                {
	                    return bodyManager.GetTexture(name);
	                }
	            }
	            break;
	    }
	    // Thumb names, body names found in no atlas, and any other prefix all end up querying the
	    // thumb atlas.
	    return m_thumbPackTextureManager.GetTexture(name);
	}

	public Rect GetTextureRect(string name)
	{
        var nameprefix = name.Split(':')[0];
        switch (nameprefix)
        {
            case "t": // thumb
                break;
            case "f": // fight
            case "bu": // body unit
                foreach (var bodyManager in m_bodyPackTextureManagers)
                {
                    if (bodyManager.HasTexture(name))
                    {
                        return bodyManager.GetTextureRect(name);
                    }
                }
                break;
        }
        return m_thumbPackTextureManager.GetTextureRect(name);
	}

	public void SetTexture(string name, GameObject go, bool isSharedMaterial = true)
	{
        var nameprefix = name.Split(':')[0];
        switch (nameprefix)
        {
            case "t": // thumb
                m_thumbPackTextureManager.SetTexture(name, go, isSharedMaterial);
                break;
            case "f": // fight
            case "bu": // body unit
                // If no body atlas holds the name, the object is left unchanged.
                foreach (var bodyManager in m_bodyPackTextureManagers)
                {
                    if (bodyManager.HasTexture(name))
                    {
                        bodyManager.SetTexture(name, go, isSharedMaterial);
                        break;
                    }
                }
                break;
        }
	}

	public void SetSprite(string name, GameObject go)
	{
        var nameprefix = name.Split(':')[0];
        switch (nameprefix)
        {
            case "t": // thumb
                // The size passed to SetSprite depends on the prefix: 110 for thumbs, 500 for "f"
                // and 512 for "bu".
                m_thumbPackTextureManager.SetSprite(name, go, 110f, 110f, Pivot);
                break;
            case "f": // fight
                foreach (var bodyManager in m_bodyPackTextureManagers)
                {
                    if (bodyManager.HasTexture(name))
                    {
                        bodyManager.SetSprite(name, go, 500f, 500f, Pivot);
                        break;
                    }
                }
                break;
            case "bu": // body unit
                foreach (var bodyManager in m_bodyPackTextureManagers)
                {
                    if (bodyManager.HasTexture(name))
                    {
                        bodyManager.SetSprite(name, go, 512f, 512f, Pivot);
                        break;
                    }
                }
                break;
        }
    }
}
