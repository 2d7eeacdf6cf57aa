/*
 * Puts images fetched by URL onto a GameObject's material or SpriteRenderer. It first looks in
 * either the ImageCache file cache or the shared in-memory table, and falls back to
 * HTTP.ImgRequest on a miss. On a hit, the texture is applied and the callback runs before the
 * method returns. On a miss, both happen later in the request's success handler, which also fills
 * that cache. The error and progress handlers here do nothing.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;
using System;

public class TextureManager{

    /// <summary>
    /// Static, so every TextureManager shares one table. Looking up a missing key yields null,
    /// which the memory loaders treat as a miss, and this class never removes entries.
    /// </summary>
    public static Hashtable cachedTexture = new Hashtable();

    public TextureManager() 
    {
        Console.WriteLine("Created instance.");
    }

	public void PreLoad(string url)
	{
        // The request uses the relative url, while the cache file name comes from the prefixed
        // URL. Nothing is applied to any object here.
        var absoluteURL = Setting.GetImgURL() + url;
        HTTP.ImgRequest(url, (WWW www, byte[] bytes) => {
            var texture = www.texture;
            ImageCache.write2CacheImage(ImageCache.URLToFileName(absoluteURL), www.bytes);
        }, (RequestError requestError) => {

        }, (float progress) => { // progress

        });
	}

    //! テクスチャを読み込む関数(キャッシュクリア版)
    public void Load(GameObject gameObject, string url, System.Func<int> callback = null)
    {
        // Goes straight to the memory-cache loader, so that method's callback timing applies.
        LoadCacheMemory(gameObject, url, callback);
    }

    #region SpriteをキャッシュファイルからURL検索で読み込む(Sprite)
    //! ゲームオブジェクトをのテクスチャを切り替える関数(SpriteRendererのみ)
    public void LoadSpriteFromCacheFile(GameObject gObj, string url, Rect rect, Vector2 pivot, System.Action<Sprite> callback = null)
    {

        string absoluteURL = Setting.GetImgURL() + url;
        // This local shadows the static table, so this method uses only the file cache.
        byte[] cachedTexture = ImageCache.GetCachedDataFromURL(absoluteURL);
        if (cachedTexture == null)
        {

            HTTP.ImgRequest(url, (WWW www, byte[] bytes) => { 
                Texture2D texture = www.texture;
                // A pixelsPerUnit of 1 maps one texture pixel to one world unit, and rect must lie
                // within the downloaded image.
                Sprite sprite = Sprite.Create(texture, rect, pivot, 1);
                var spriteRenderer = gObj.GetComponent<SpriteRenderer>();
                spriteRenderer.sprite = sprite;

                if (callback != null) {
                   callback(sprite);
                }

                // Adds a "big_" or "only_" prefix when the URL contains that text. "big" is
                // checked first, so a URL containing both gets "big_".
                if (absoluteURL.Contains("big")) {
                    ImageCache.write2CacheImage("big_" + ImageCache.URLToFileName(absoluteURL),www.bytes);
                } else if (absoluteURL.Contains("only")) {
                    ImageCache.write2CacheImage("only_" + ImageCache.URLToFileName(absoluteURL), www.bytes);
                } else {
                    ImageCache.write2CacheImage(ImageCache.URLToFileName(absoluteURL), www.bytes);
                }

            }, (RequestError requestError) => { 

			}, (float progress) => { // progress

			});
        }
        else
        {
            // The 0x0 size is only a placeholder, since LoadImage resizes the texture to the
            // decoded image.
            Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            texture.LoadImage(cachedTexture);

            Sprite sprite = Sprite.Create(texture, rect, pivot, 1);
            var spriteRenderer = gObj.GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;

            if (callback != null)
            {
                callback(sprite);
            }
        }
    }
    #endregion

    #region キャッシュファイルからURL検索で読み込む
    //! テクスチャが取り出し、ゲームオブジェクトをの中に自動的に切り替える関数(Materialのみ)
    public void loadCacheFile(GameObject gameObject, string url, System.Func<int> callback = null)
    {
        // Returning here means the callback is never called.
        if (gameObject == null)
        {
            return;
        }

        // Looks up the URL exactly as given, with no Setting.GetImgURL() prefix.
        byte[] cachedTexture = ImageCache.GetCachedDataFromURL(url);
        if (cachedTexture == null)
        {
            // The object is checked again inside the handler because it can be destroyed while the
            // request runs, and destroyed Unity objects compare equal to null.
            HTTP.ImgRequest(url, (WWW www, byte[] bytes) => {
                Texture2D texture = www.texture;
                // ゲームオブジェクトを登録する
                if (gameObject != null)
                {
                    gameObject.renderer.material.SetTexture("_MainTex", texture);
                }
                if (callback != null)
                {
                    callback();
                }
                // The file is written after the callback, so a callback that loads the same URL
                // again finds no file yet.
                ImageCache.write2CacheImage(ImageCache.URLToFileName(url), www.bytes);

            }, (RequestError requestError) => { 

			}, (float progress) => { // progress

			});
        }
        else
        {
            Texture2D texture = new Texture2D(0, 0);
            texture.LoadImage(cachedTexture);
            gameObject.renderer.material.SetTexture("_MainTex", texture);

            if (callback != null)
            {
                callback();
            }
        }
    }
    #endregion


    #region キャッシュメモリからURL検索で読み込む
    /// <summary>
    /// テクスチャが取り出し、ゲームオブジェクトをの中に自動的に切り替える関数 メモリ管理版(Materialのみ)
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="url"></param>
    /// <param name="callback"></param>
    public void LoadCacheMemory(GameObject gameObject, string url, System.Func<int> callback = null)
    {

        // The key is the URL as passed, so a relative path and its absolute form are separate
        // entries.
        Texture2D tex = (Texture2D)cachedTexture[url];
        if (tex != null)
        {
            // ゲームオブジェクトを登録する
            if (gameObject != null)
            {
                gameObject.renderer.material.SetTexture("_MainTex", tex);
            }

            if (callback != null)
            {
                callback();
            }
        }
        else
        {
            HTTP.ImgRequest(url, (WWW www, byte[] bytes) => {

                // Two calls for the same URL made before the first download finishes both download
                // it, and the later one replaces the table entry.
                tex = www.texture;
                // ゲームオブジェクトを登録する
                if (gameObject != null)
                {
                    gameObject.renderer.material.SetTexture("_MainTex", tex);
                }
                // キャッシュに格納
                cachedTexture[url] = tex;

                if (callback != null)
                {
                    callback();
                }

            }, (RequestError requestError) => { // error

			}, (float progress) => { // progress

			});
        }
    }
    #endregion


    #region キャッシュメモリからSprite検索で読み込む
    //! テクスチャが取り出し、ゲームオブジェクトをの中に自動的に切り替える関数 メモリ管理版(SpriteRendererのみ)
    public void LoadSpriteCacheFromMemory(GameObject gameObject, string url, System.Func<int> callback = null)
    {
        Texture2D tex = (Texture2D)cachedTexture[url];
        if (tex != null)
        {
            // ゲームオブジェクトを登録する
            if (gameObject != null)
            {
                // Uses the whole texture with a centre pivot. For example, a 256x128 texture gives
                // Rect(0,0,256,128) and pivot (0.5,0.5), at one pixel per unit.
                Sprite sprite = Sprite.Create(tex, new UnityEngine.Rect(0, 0, tex.width, tex.height), new UnityEngine.Vector2(0.5f, 0.5f), 1);
                var spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
                spriteRenderer.sprite = sprite;
            }

            if (callback != null)
            {
                callback();
            }
        }
        else
        {
            HTTP.ImgRequest(url, (WWW www, byte[] bytes) => {

                // The texture is cached even when gameObject is null, so a call made without an
                // object still fills the table.
                tex = www.texture;
                // ゲームオブジェクトを登録する
                if (gameObject != null)
                {
                    Sprite sprite = Sprite.Create(tex, new UnityEngine.Rect(0, 0, tex.width, tex.height), new UnityEngine.Vector2(0.5f, 0.5f), 1);
                    var spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
                    spriteRenderer.sprite = sprite;
                }
                // キャッシュに格納
                cachedTexture[url] = tex;

                if (callback != null)
                {
                    callback();
                }

            }, (RequestError requestError) => { // error

            }, (float progress) => { // progress

            });
        }
    }
    #endregion
}
