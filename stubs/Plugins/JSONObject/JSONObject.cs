// Stands in for the JSONObject asset (Unity JSON tree): a node that is null, string, number,
// object (keys + list) or array (list), parsed from JSON text and printed back as compact JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	// The elements (of an array, or the values of an object in key order): an ArrayList of
	// JSONObject that callers also read as IEnumerable<object>, as List<JSONObject>, and walk
	// with foreach as JSONObjects.
	public class ElementList : ArrayList, IEnumerable<object>
	{
		public new IEnumerator<JSONObject> GetEnumerator() { foreach (var o in (IEnumerable)this) yield return (JSONObject)o; }
		IEnumerator<object> IEnumerable<object>.GetEnumerator() { foreach (var o in (IEnumerable)this) yield return o; }
		public static implicit operator List<JSONObject>(ElementList l) { return l == null ? null : l.Cast<JSONObject>().ToList(); }
	}

	public ElementList list;
	public List<string> keys;
	public string str;
	public bool b;
	double m_Num;

	public float n { get { return (float)m_Num; } }
	public int i { get { return (int)m_Num; } }
	JSONObject At(int k) { return (JSONObject)list[k]; }
	internal double Num { get { return m_Num; } }
	public int Count { get { return list == null ? 0 : list.Count; } }
	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsArray { get { return type == Type.ARRAY; } }

	public static JSONObject nullJO { get { return new JSONObject(Type.NULL); } }

	public JSONObject() { }

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY || t == Type.OBJECT) list = new ElementList();
		if (t == Type.OBJECT) keys = new List<string>();
	}

	public static implicit operator bool(JSONObject o) { return o != null; }

	public JSONObject(bool v) { type = Type.BOOL; b = v; }
	public JSONObject(int v) { type = Type.NUMBER; m_Num = v; }
	public JSONObject(long v) { type = Type.NUMBER; m_Num = v; }
	public JSONObject(float v) { type = Type.NUMBER; m_Num = v; }
	public JSONObject(double v) { type = Type.NUMBER; m_Num = v; }

	public JSONObject(string json)
	{
		if (json == null) return;
		object root;
		try { root = MiniJSON.JsonParser.Parse(json); }
		catch (FormatException) { return; }
		Fill(this, root);
	}

	static JSONObject CreateString(string s)
	{
		return s == null ? nullJO : new JSONObject { type = Type.STRING, str = s };
	}

	static JSONObject FromValue(object v)
	{
		var o = new JSONObject();
		Fill(o, v);
		return o;
	}

	static void Fill(JSONObject o, object v)
	{
		switch (v)
		{
			case null: o.type = Type.NULL; break;
			case string s: o.type = Type.STRING; o.str = s; break;
			case bool bv: o.type = Type.BOOL; o.b = bv; break;
			case long l: o.type = Type.NUMBER; o.m_Num = l; break;
			case double d: o.type = Type.NUMBER; o.m_Num = d; break;
			case Dictionary<string, object> dict:
				o.type = Type.OBJECT; o.list = new ElementList(); o.keys = new List<string>();
				foreach (var kv in dict) { o.keys.Add(kv.Key); o.list.Add(FromValue(kv.Value)); }
				break;
			case List<object> items:
				o.type = Type.ARRAY; o.list = new ElementList();
				foreach (var item in items) o.list.Add(FromValue(item));
				break;
		}
	}

	public void Add(JSONObject obj)
	{
		if (type != Type.ARRAY) { type = Type.ARRAY; list = list ?? new ElementList(); }
		list.Add(obj ?? nullJO);
	}

	public void AddField(int val) { Add(new JSONObject(val)); }

	public void AddField(string name, JSONObject obj)
	{
		if (type != Type.OBJECT)
		{
			type = Type.OBJECT;
			list = list ?? new ElementList();
			keys = keys ?? new List<string>();
		}
		keys.Add(name);
		list.Add(obj ?? nullJO);
	}

	public void AddField(string name, string val) { AddField(name, CreateString(val)); }
	public void AddField(string name, int val) { AddField(name, new JSONObject(val)); }
	public void AddField(string name, float val) { AddField(name, new JSONObject(val)); }
	public void AddField(string name, bool val) { AddField(name, new JSONObject(val)); }

	/// <summary>
	/// In the JSONObject asset, setting a field that already exists removes it and adds it again,
	/// so it moves to the end of keys and list; this stub replaces the value in place and keeps its
	/// position.
	/// </summary>
	public void SetField(string name, JSONObject obj)
	{
		int k = keys == null ? -1 : keys.IndexOf(name);
		if (type == Type.OBJECT && k >= 0) list[k] = obj ?? nullJO;
		else AddField(name, obj);
	}


	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT || keys == null) return null;
		int k = keys.IndexOf(name);
		return k >= 0 ? At(k) : null;
	}

	public bool HasField(string name) { return type == Type.OBJECT && keys != null && keys.Contains(name); }

	public void Clear()
	{
		type = Type.NULL;
		list = null;
		keys = null;
		str = null;
		b = false;
		m_Num = 0;
	}

	public JSONObject this[int index] { get { return list != null && index >= 0 && index < list.Count ? At(index) : null; } }
	public JSONObject this[string name] { get { return GetField(name); } }

	// Flat fields as text: strings as they are, numbers and bools printed; nested values left out.
	public Dictionary<string, string> ToDictionary()
	{
		// null for a node that is no object (a birthday not given)
		if (type != Type.OBJECT) return null;
		var d = new Dictionary<string, string>();
		for (int k = 0; k < list.Count; k++)
		{
			var v = At(k);
			switch (v.type)
			{
				case Type.STRING: d[keys[k]] = v.str; break;
				case Type.NUMBER: d[keys[k]] = v.NumberText(); break;
				// The asset prints a bool with its default text, "True" or "False", and adds each
				// key with Dictionary.Add, which throws on a repeated key; this stub writes "true"
				// or "false", and a repeated key keeps its last value.
				case Type.BOOL: d[keys[k]] = v.b ? "true" : "false"; break;
			}
		}
		return d;
	}

	internal string NumberText()
	{
		if (double.IsNaN(m_Num) || double.IsInfinity(m_Num)) return "null";
		if (Math.Floor(m_Num) == m_Num && Math.Abs(m_Num) < 1e15) return ((long)m_Num).ToString(CultureInfo.InvariantCulture);
		return m_Num.ToString("R", CultureInfo.InvariantCulture);
	}

	public override string ToString()
	{
		var sb = new StringBuilder();
		Print(sb);
		return sb.ToString();
	}

	void Print(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING: Quote(sb, str); break;
			case Type.NUMBER: sb.Append(NumberText()); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.OBJECT:
				sb.Append('{');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					Quote(sb, keys[k]);
					sb.Append(':');
					At(k).Print(sb);
				}
				sb.Append('}');
				break;
			case Type.ARRAY:
				sb.Append('[');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					At(k).Print(sb);
				}
				sb.Append(']');
				break;
			default: sb.Append("null"); break;
		}
	}

	internal static void Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s ?? string.Empty)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < 32) sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}
}
