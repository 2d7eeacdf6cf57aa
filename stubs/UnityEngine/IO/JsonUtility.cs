// Engine stand-in for UnityEngine.JsonUtility: fills an object's serialized fields (public or [SerializeField])
// from JSON, as Unity's serializer does. The field filler uses it to give a data asset its shipped contents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			int i = 0;
			Assign(objectToOverwrite, Parse(json, ref i) as Dictionary<string, object>);
		}

		// One JSON object, its string values as text and any other value as its JSON source (an asset bundle).
		internal static Dictionary<string, string> ReadTextObject(string s)
		{
			var result = new Dictionary<string, string>();
			int i = 0;
			Skip(s, ref i);
			if (s[i++] != '{') throw new FormatException("not a JSON object");
			for (Skip(s, ref i); s[i] != '}'; Skip(s, ref i))
			{
				string key = (string)Parse(s, ref i);
				Skip(s, ref i);
				i++; // ':'
				Skip(s, ref i);
				int start = i;
				object value = Parse(s, ref i);
				result[key] = value as string ?? s.Substring(start, i - start);
				Skip(s, ref i);
				if (s[i] == ',') i++;
			}
			return result;
		}

		static void Assign(object target, Dictionary<string, object> values)
		{
			if (target == null || values == null) return;
			foreach (FieldInfo f in SerializedFields.Fields(target.GetType(), typeof(Object)))
				if (SerializedFields.IsSerialized(f) && values.TryGetValue(f.Name, out object v))
					f.SetValue(target, Convert(v, f.FieldType));
		}

		static object Convert(object v, Type t)
		{
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v as string ?? System.Convert.ToString(v, CultureInfo.InvariantCulture);
			if (t.IsEnum) return Enum.ToObject(t, System.Convert.ToInt64(v, CultureInfo.InvariantCulture));
			if (t.IsPrimitive) return System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
			if (v is List<object> items)
			{
				Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (object item in items) list.Add(Convert(item, element));
				if (!t.IsArray) return list;
				Array array = Array.CreateInstance(element, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			object obj = Activator.CreateInstance(t, true);
			Assign(obj, v as Dictionary<string, object>);
			return obj;
		}

		static object Parse(string s, ref int i)
		{
			Skip(s, ref i);
			char c = s[i];
			if (c == '{')
			{
				var d = new Dictionary<string, object>();
				i++;
				for (Skip(s, ref i); s[i] != '}'; Skip(s, ref i))
				{
					string key = (string)Parse(s, ref i);
					Skip(s, ref i);
					i++; // ':'
					d[key] = Parse(s, ref i);
					Skip(s, ref i);
					if (s[i] == ',') i++;
				}
				i++;
				return d;
			}
			if (c == '[')
			{
				var l = new List<object>();
				i++;
				for (Skip(s, ref i); s[i] != ']'; Skip(s, ref i))
				{
					l.Add(Parse(s, ref i));
					Skip(s, ref i);
					if (s[i] == ',') i++;
				}
				i++;
				return l;
			}
			if (c == '"')
			{
				var sb = new StringBuilder();
				for (i++; s[i] != '"'; i++)
				{
					if (s[i] != '\\') { sb.Append(s[i]); continue; }
					char e = s[++i];
					if (e == 'u') { sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 4; }
					else sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'b' ? '\b' : e == 'f' ? '\f' : e);
				}
				i++;
				return sb.ToString();
			}
			int start = i;
			while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
			string word = s.Substring(start, i - start);
			if (word == "true" || word == "false") return word == "true";
			if (word == "null") return null;
			return double.Parse(word, CultureInfo.InvariantCulture);
		}

		static void Skip(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}
	}
}
