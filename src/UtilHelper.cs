/*
 * Scene helper for delayed calls, localized strings and image loading. Images come either from
 * ImageCache or from a WWW download run as a coroutine, and every result reaches the caller
 * through a callback on a later frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UtilHelper : MonoBehaviour
{
    public GameStringList gameStringList;

    static Dictionary<string, Texture2D> caches = new Dictionary<string, Texture2D>();

    public void SetTimeout(Action fn, float sec)
    {
        // StartCoroutine by name passes a single argument, so the action and the delay are packed
        // into one Hashtable.
        var param = new Hashtable();
        param.Add("fn", fn);
        param.Add("sec", sec);
        StartCoroutine("SetTimeoutCoroutine", param);
    }

    IEnumerator SetTimeoutCoroutine(Hashtable data)
    {
        yield return new WaitForSeconds((float)data["sec"]);
        ((Action)data["fn"])();
    }

    public string Translate(string key)
    {
        string str;
        // Stored text holds a literal backslash-n, which is turned into a real line break here. A
        // missing key gives an empty string.
        if (gameStringList.map.TryGetValue(key, out str))
        {
            str = str.Replace("\\n", System.Environment.NewLine);
        }
        else
        {
            str = string.Empty;
        }
        return str;
    }
    public string Translate(string key, object[] args)
    {
        return string.Format(Translate(key), args);
    }

    Texture2D GetTexture2DCache(string url)
    {
        var bytes = ImageCache.GetCachedDataFromURL(url);
        if(bytes == null)
        {
            return null;
        }

        var texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
        texture.LoadImage(bytes);
        return texture;
    }
    void SetTexture2DCache(string url, Texture2D texture, byte[] bytes)
    {
        //Create binary File
        var fileName = ImageCache.URLToFileName(url);
        ImageCache.write2CacheImage(fileName, bytes, null);
    }
    public void LoadImage(string url, Action<Texture2D> callback, bool isCache = false)
    {
        if(isCache)
        {
            var texture = GetTexture2DCache(url);
            if(texture != null)
            {
                // Even a zero-second timeout defers the callback, so cache hits arrive
                // asynchronously, just as downloads do.
                SetTimeout(() => {
                    callback(texture);
                }, 0);
                return;
            }
        }

        StartCoroutine(Connect(url, (www) => {
            if (string.IsNullOrEmpty(www.error) == false)
            {
                callback(null);
                return ;
            }
            var texture = www.texture;
            if (texture == null)
            {
                callback(null);
                return ;
            }
            if(isCache)
            {
                SetTexture2DCache(url, texture, www.bytes);
            }
            callback(texture);
            return;
        }));
    }

    public void LoadImages(string[] urls, Action<Texture2D[]> callback, bool isCache = false)
    {
        var textures = new Texture2D[urls.Length];
        var i = 0;
        foreach(var url in urls)
        {
            // l keeps the current index so each callback fills its own slot, and i counts pending
            // loads. All callbacks come after the loop ends, so with three urls i goes 3→2→1→0 and
            // the last callback delivers the array. Failed loads leave null slots, and an empty
            // url array never calls back.
            int l = i;
            LoadImage(url, (texture) =>
            {
                textures[l] = texture;
                if(--i == 0)
                {
                    callback(textures);
                    return ;
                }
            }, isCache);
            i++;
        }
    }

    IEnumerator Connect(string url, Action<WWW> callback)
    {
        var www = new WWW(url);
        yield return www;
        callback(www);
    }
}
