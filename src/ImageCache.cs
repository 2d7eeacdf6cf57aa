using UnityEngine;
using System;

using System.IO;
using System.Collections.Generic;

using System.Linq;


public static class ImageCache
{
    /// <summary>
    /// Public, static and writable, so every path built below follows whatever value it holds when
    /// the call runs.
    /// </summary>
    public static string IMAGECACHE_PATH = Application.temporaryCachePath;

    public static string URLToFileName(string url)
    {
        if (url.StartsWith("http") || url.StartsWith("file"))
        {
            Uri uri = new Uri(url);
            return new List<string>(uri.Segments).LastOrDefault ();
        }
        else
        {
            return url;
        }
    }
    public static string URLToLocalPath(string url)
    {
        if (url.StartsWith("http") || url.StartsWith("file"))
        {
            Uri uri = new Uri(url);
            // For these schemes this returns the whole decoded path part of the URI, not just the
            // last segment.
            return uri.LocalPath;
        }
        else
        {
            return url;
        }
    }
    public static bool ExistsURLImage(string imgName)
    {
        // The URL is reduced to a file name first, so images from different folders that share a
        // file name map to one cache entry.
        return ExistsImage(URLToFileName(imgName));
    }
    public static bool ExistsImage(string imgName)
    {
        string cachePath4FileIO = GetCachePath4FileIO(imgName);
        if (File.Exists(cachePath4FileIO))
        {
            return true;
        }
        return false;
    }


    public static byte[] GetCachedData(string filename)
    {
        string path = IMAGECACHE_PATH + "/" + filename;
        // Returns null rather than throwing when nothing is cached under that name.
        if (File.Exists(path))
        {
            return File.ReadAllBytes(path);
        }
        else
        {
            return null;
        }
    }
    public static byte[] GetCachedDataFromURL(string url)
    {
		// The test looks at the whole URL, host included, and "big" wins over "only". Such images
		// are read back under the prefixed name, so they must have been written with the same
		// prefix.
		if(url.Contains ("big")){
			return GetCachedData("big_"+URLToFileName(url));
		}else if(url.Contains ("only")){
			return GetCachedData("only_"+URLToFileName(url));
		}else{
			return GetCachedData(URLToFileName(url));
		}       
    }


    // ========================================== 読み込み

    public static string GetCachePath(string imgName)
    {
        return string.Format("file://{0}/{1}", IMAGECACHE_PATH, imgName);
    }

    public static string GetCachePathFromURL(string url)
    {
        return string.Format("file://{0}/{1}", IMAGECACHE_PATH, URLToFileName(url)); 
    }

    // ============================================  書き込み
    public static void write2CacheImage(string imgName, byte[] bytes, Action action = null)
    {
        // Empty data is never written.
        if (bytes.Length <= 0)
        {
            return;
        }

        string cachePath4FileIO = GetCachePath4FileIO(imgName);

        // An existing cache entry is kept and never overwritten.
        if (File.Exists(cachePath4FileIO))
        {
            return;
        }

        // The temporary name combines milliseconds since startup with two random numbers, so
        // writers running at the same moment are unlikely to collide.
        string tmpFileName = Convert.ToString(Time.time * 1000) + "_" + UnityEngine.Random.Range(0, 1000) + "_" + UnityEngine.Random.Range(0, 1000);
        string tmpCachePath4FileIO = GetCachePath4FileIO(tmpFileName);

        // check image size
        Texture2D tex = new Texture2D(4, 4);
        tex.LoadImage(bytes);
        // A decoded size of exactly 8 by 8 is treated as not a real image, and nothing is written.
        if (tex.width == 8 && tex.height == 8)
        {
            return;
        }
        UnityEngine.Object.Destroy(tex);
        tex = null;

        File.WriteAllBytes(tmpCachePath4FileIO, bytes);

        // Checked again after the write because another writer may have finished the same name in
        // the meantime, and File.Move throws when the destination already exists.
        if (!ExistsImage(imgName))                       // cannot repeat to rename
        {
            File.Move(tmpCachePath4FileIO, cachePath4FileIO);
        }
    }

    private static string GetCachePath4FileIO(string imgName)
    {
        // Plain filesystem path with no scheme, for System.IO calls.
        return string.Format("{0}/{1}", IMAGECACHE_PATH, imgName);
    }

    public static void DeleteImageCacheAtPath(string imgName)
    {
        string cachePath4FileIO = string.Format("{0}/{1}", IMAGECACHE_PATH, imgName);
        File.Delete(cachePath4FileIO);
    }
}
