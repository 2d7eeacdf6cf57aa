// Stand-in for UnityEngine.PlayerPrefs (engine stand-in): typed keys kept in the file PlayerPrefs.txt under
// Application.persistentDataPath, read on first use and written on Save() and on each Set/Delete.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object s_Lock = new object();
		static Dictionary<string, object> s_Values;
		static string s_Path;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		/// <summary>
		/// Unity keeps prefs in a store of its own, such as the registry or a plist, not under
		/// persistentDataPath; this stub reads its file again whenever that path changes, and
		/// starts from an empty set when no file is there.
		/// </summary>
		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (s_Values != null && s_Path == path) return s_Values;
				s_Path = path;
				s_Values = new Dictionary<string, object>();
				if (File.Exists(path))
				{
					foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
					{
						var p = line.Split('\t');
						if (p.Length != 3) continue;
						string key = Unescape(p[1]), v = Unescape(p[2]);
						switch (p[0])
						{
							case "i": s_Values[key] = int.Parse(v, CultureInfo.InvariantCulture); break;
							case "f": s_Values[key] = float.Parse(v, CultureInfo.InvariantCulture); break;
							case "s": s_Values[key] = v; break;
						}
					}
				}
				return s_Values;
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		static string Unescape(string s)
		{
			var sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else sb.Append(c);
			}
			return sb.ToString();
		}

		static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; Write(); } }

		static T Get<T>(string key, T defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

		static void Write()
		{
			var sb = new StringBuilder();
			foreach (var kv in Values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
			File.WriteAllText(s_Path, sb.ToString(), new UTF8Encoding(false));
		}

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Write(); } }
		public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Write(); } }
		public static void Save() { lock (s_Lock) Write(); }
	}
}
