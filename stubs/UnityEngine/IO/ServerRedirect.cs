// Engine stand-in (UnityEngine): sends every http(s) request to GAME_SERVER when it is set, as a hosts-file entry would.
using System;

namespace UnityEngine
{
	public static class ServerRedirect
	{
		public static string Resolve(string url)
		{
			var server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server) || url == null) return url;
			int scheme = url.IndexOf("://", StringComparison.Ordinal);
			if (scheme < 0) return url;
			var s = url.Substring(0, scheme).ToLowerInvariant();
			if (s != "http" && s != "https") return url;
			int slash = url.IndexOfAny(new[] { '/', '?', '#' }, scheme + 3);
			var rest = slash < 0 ? "/" : url.Substring(slash);
			if (rest[0] != '/') rest = "/" + rest;
			server = server.TrimEnd('/');
			if (server.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) server = "http://" + server.Substring(8);
			return server + rest;
		}
	}
}
