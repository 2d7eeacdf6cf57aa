// Engine stand-in (UnityEngine): Caching, the record of bundles fetched through WWW.LoadFromCacheOrDownload.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Caching
	{
		static readonly HashSet<string> s_cached = new HashSet<string>();

		/// <summary>
		/// Fixed true; Unity's reports whether its cache is ready.
		/// </summary>
		public static bool ready => true;
		public static bool IsVersionCached(string url, int version) { lock (s_cached) return s_cached.Contains(version + " " + url); }
		internal static void MarkCached(string url, int version) { lock (s_cached) s_cached.Add(version + " " + url); }
		public static bool CleanCache() { lock (s_cached) s_cached.Clear(); return true; }
	}
}
