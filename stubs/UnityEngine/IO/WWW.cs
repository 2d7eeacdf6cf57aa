// Engine stand-in (UnityEngine): WWW, real HTTP through HttpClient (file:// read from disk); requests go to GAME_SERVER
// when it is set. The request runs on a background task and is marked done on the frame loop (Engine.Post).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(60) };
		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		byte[] m_bytes = new byte[0];
		string m_text;
		AssetBundle m_bundle;
		Encoding m_encoding = Encoding.UTF8;
		int? m_cacheVersion;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var target = ServerRedirect.Resolve(url);
			var headerCopy = headers == null ? null : new Dictionary<string, string>(headers);
			Task.Run(() => Fetch(target, postData, headerCopy));
		}

		public string url { get; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		/// <summary>
		/// In this stub progress is only ever 0 or 1, unlike Unity, which reports intermediate
		/// download progress.
		/// </summary>
		public float progress => isDone ? 1f : 0f;
		public float uploadProgress => isDone ? 1f : 0f;
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public byte[] bytes => m_bytes;
		public string text => m_text ?? (m_text = Decode());
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(m_bytes); return t; } }
		public AssetBundle assetBundle => m_bundle ?? (m_bundle = isDone && error == null ? AssetBundle.FromText(url, text) : null);
		public override bool keepWaiting => !isDone;

		public static WWW LoadFromCacheOrDownload(string url, int version) => LoadFromCacheOrDownload(url, version, 0);
		/// <summary>
		/// In this stub the crc is ignored and the URL is always fetched, even when that version is
		/// cached, whereas Unity loads a cached version from the cache and checks a non-zero CRC.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			var w = new WWW(url);
			w.m_cacheVersion = version;
			return w;
		}
		public void Dispose() => m_cancel.Cancel();

		async Task Fetch(string target, byte[] postData, Dictionary<string, string> headers)
		{
			string err = null;
			byte[] body = new byte[0];
			var resp = new Dictionary<string, string>();
			try
			{
				if (target.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
					body = File.ReadAllBytes(Uri.UnescapeDataString(target.Substring(7)));
				else
				{
					var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
					if (postData != null) req.Content = new ByteArrayContent(postData);
					if (headers != null)
						foreach (var h in headers)
							if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
							{
								req.Content.Headers.Remove(h.Key);
								req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
					if (req.Content != null && req.Content.Headers.ContentType == null)
						req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					using (var res = await s_client.SendAsync(req, m_cancel.Token).ConfigureAwait(false))
					{
						body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						resp["STATUS"] = "HTTP/" + res.Version + " " + (int)res.StatusCode + " " + res.ReasonPhrase;
						foreach (var h in res.Headers.Concat(res.Content.Headers))
							resp[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				while (e.InnerException != null) e = e.InnerException;
				err = e.Message;
			}
			if (m_cancel.IsCancellationRequested) return;
			Engine.Post(() =>
			{
				m_bytes = body;
				responseHeaders = resp;
				error = err;
				if (resp.TryGetValue("CONTENT-TYPE", out var type)) m_encoding = CharsetOf(type);
				if (err == null && m_cacheVersion.HasValue) Caching.MarkCached(url, m_cacheVersion.Value);
				isDone = true;
			});
		}

		static Encoding CharsetOf(string contentType)
		{
			int i = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
			if (i < 0) return Encoding.UTF8;
			try { return Encoding.GetEncoding(contentType.Substring(i + 8).Split(';')[0].Trim().Trim('"')); }
			catch (ArgumentException) { return Encoding.UTF8; }
		}

		string Decode()
		{
			var b = m_bytes;
			int skip = m_encoding == Encoding.UTF8 && b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
			return m_encoding.GetString(b, skip, b.Length - skip);
		}

		public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
		public static string EscapeURL(string s, Encoding e) => s == null ? null : EscapeURL(e.GetBytes(s), e);

		internal static string EscapeURL(byte[] b, Encoding e)
		{
			var sb = new StringBuilder();
			foreach (var c in b)
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append((char)c);
				else if (c == ' ') sb.Append('+');
				else sb.Append('%').Append(c.ToString("x2"));
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
		public static string UnEscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			var bytes = new List<byte>();
			var sb = new StringBuilder();
			void Flush() { if (bytes.Count > 0) { sb.Append(e.GetString(bytes.ToArray())); bytes.Clear(); } }
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
				{
					bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 2;
				}
				else
				{
					Flush();
					sb.Append(c == '+' ? ' ' : c);
				}
			}
			Flush();
			return sb.ToString();
		}

		static bool IsHex(char c) => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
	}
}
