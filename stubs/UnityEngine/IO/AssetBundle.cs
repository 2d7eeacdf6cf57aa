// Engine stand-in (UnityEngine): AssetBundle. A bundle here is a JSON object of asset name -> text (served by the
// game-server stand-in): a name in it loads as a TextAsset with that text, any other name as a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, string> m_assets;

		AssetBundle(string name, Dictionary<string, string> assets) { this.name = name; m_assets = assets; }

		internal static AssetBundle FromText(string name, string json)
		{
			try { return new AssetBundle(name, TinyJson.ReadObject(json)); }
			catch (FormatException) { return null; }
		}

		public static AssetBundle LoadFromMemory(byte[] binary) => FromText("", Encoding.UTF8.GetString(binary ?? new byte[0]));
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary) => LoadFromMemory(binary);
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) => new AssetBundleCreateRequest(LoadFromMemory(binary));
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => CreateFromMemory(binary);

		public Object mainAsset => m_assets.Count == 0 ? null : LoadAsset(m_assets.Keys.First(), typeof(Object));
		public bool Contains(string name) => m_assets.ContainsKey(name);

		public Object Load(string name) => LoadAsset(name, typeof(Object));
		public Object Load(string name, Type type) => LoadAsset(name, type);
		public T Load<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
		public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
		public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
		public Object LoadAsset(string name, Type type)
		{
			if (m_assets.TryGetValue(name, out var text) && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(name, text);
			return Resources.Blank(name, type);
		}

		public AssetBundleRequest LoadAsync(string name, Type type) => new AssetBundleRequest(LoadAsset(name, type));
		public AssetBundleRequest LoadAssetAsync(string name, Type type) => LoadAsync(name, type);
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAsync(name, typeof(T));

		public Object[] LoadAll() => LoadAll(typeof(Object));
		public Object[] LoadAll(Type type) => type.IsAssignableFrom(typeof(TextAsset)) ? m_assets.Keys.Select(k => LoadAsset(k, type)).ToArray() : new Object[0];
		public Object[] LoadAllAssets() => LoadAll(typeof(Object));
		public Object[] LoadAllAssets(Type type) => LoadAll(type);

		public void Unload(bool unloadAllLoadedObjects) => m_destroyed = true;
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset) { this.asset = asset; SetDone(); }
		public Object asset { get; }
		public Object[] allAssets => asset == null ? new Object[0] : new[] { asset };
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; SetDone(); }
		public AssetBundle assetBundle { get; }
	}

	// Reads one JSON object; string values are kept as text, any other value as its JSON source.
	static class TinyJson
	{
		internal static Dictionary<string, string> ReadObject(string s)
		{
			int i = 0;
			var result = new Dictionary<string, string>();
			Expect(s, ref i, '{');
			if (Peek(s, ref i) == '}') return result;
			while (true)
			{
				var key = ReadString(s, ref i);
				Expect(s, ref i, ':');
				if (Peek(s, ref i) == '"') result[key] = ReadString(s, ref i);
				else { int start = i; SkipValue(s, ref i); result[key] = s.Substring(start, i - start).Trim(); }
				char c = Peek(s, ref i); i++;
				if (c == '}') return result;
				if (c != ',') throw new FormatException("bad bundle JSON at " + i);
			}
		}

		static char Peek(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
			if (i >= s.Length) throw new FormatException("bundle JSON ends early");
			return s[i];
		}

		static void Expect(string s, ref int i, char c)
		{
			if (Peek(s, ref i) != c) throw new FormatException("expected '" + c + "' at " + i);
			i++;
		}

		static string ReadString(string s, ref int i)
		{
			Expect(s, ref i, '"');
			var sb = new StringBuilder();
			while (true)
			{
				if (i >= s.Length) throw new FormatException("unterminated string");
				char c = s[i++];
				if (c == '"') return sb.ToString();
				if (c != '\\') { sb.Append(c); continue; }
				if (i >= s.Length) throw new FormatException("unterminated string");
				char e = s[i++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 't': sb.Append('\t'); break;
					case 'r': sb.Append('\r'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						if (i + 4 > s.Length) throw new FormatException("bad \\u escape");
						sb.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
					default: sb.Append(e); break;
				}
			}
		}

		static void SkipValue(string s, ref int i)
		{
			char c = Peek(s, ref i);
			if (c == '"') { ReadString(s, ref i); return; }
			if (c == '{' || c == '[')
			{
				char close = c == '{' ? '}' : ']';
				i++;
				if (Peek(s, ref i) == close) { i++; return; }
				while (true)
				{
					if (c == '{') { ReadString(s, ref i); Expect(s, ref i, ':'); }
					SkipValue(s, ref i);
					char n = Peek(s, ref i); i++;
					if (n == close) return;
					if (n != ',') throw new FormatException("bad bundle JSON at " + i);
				}
			}
			while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
		}
	}
}
