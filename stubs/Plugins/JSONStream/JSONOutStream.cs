// Stands in for JSONOutStream (the streaming JSON writer asset): builds a JSON tree as it is
// written. The root is an object unless the first call opens a list (List()) or writes a bare
// value; Start/List open nested objects/arrays (named inside an object), End closes the innermost,
// Serialize gives the compact JSON text.
using System.Collections.Generic;

public class JSONOutStream
{
	readonly Stack<JSONObject> m_Open = new Stack<JSONObject>();

	JSONObject Current(JSONObject.Type rootType)
	{
		if (m_Open.Count == 0) m_Open.Push(new JSONObject(rootType));
		return m_Open.Peek();
	}

	JSONOutStream Open(string key, JSONObject.Type t)
	{
		var child = new JSONObject(t);
		if (m_Open.Count == 0 && key == null) { m_Open.Push(child); return this; }
		var parent = Current(JSONObject.Type.OBJECT);
		if (key == null) parent.Add(child); else parent.AddField(key, child);
		m_Open.Push(child);
		return this;
	}

	public JSONOutStream List() { return Open(null, JSONObject.Type.ARRAY); }
	public JSONOutStream List(string key) { return Open(key, JSONObject.Type.ARRAY); }
	public JSONOutStream Start() { return Open(null, JSONObject.Type.OBJECT); }
	public JSONOutStream Start(string key) { return Open(key, JSONObject.Type.OBJECT); }

	public JSONOutStream End()
	{
		if (m_Open.Count > 1) m_Open.Pop();
		return this;
	}

	JSONOutStream Put(string key, JSONObject v)
	{
		var cur = Current(key == null ? JSONObject.Type.ARRAY : JSONObject.Type.OBJECT);
		if (key == null) cur.Add(v); else cur.AddField(key, v);
		return this;
	}

	public JSONOutStream Content(string key, string value) { return Put(key, value == null ? JSONObject.nullJO : new JSONObject { type = JSONObject.Type.STRING, str = value }); }
	public JSONOutStream Content(string key, int value) { return Put(key, new JSONObject(value)); }
	public JSONOutStream Content(string key, bool value) { return Put(key, new JSONObject(value)); }
	public JSONOutStream Content(int value) { return Put(null, new JSONObject(value)); }

	public string Serialize()
	{
		if (m_Open.Count == 0) return "{}";
		JSONObject root = null;
		foreach (var o in m_Open) root = o;
		return root.ToString();
	}
}
