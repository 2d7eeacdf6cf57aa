// Stands in for JSONInStream (the streaming JSON reader asset): a cursor over a parsed JSON tree;
// Start(key)/End() step into and out of a nested object, Content(key, out v) reads a field (the
// type's default when it is missing), List(key, cb) calls back once per array element.
using System;
using System.Collections.Generic;
using System.Globalization;

public class JSONInStream
{
	JSONObject m_Node;
	readonly Stack<JSONObject> m_Parents = new Stack<JSONObject>();

	public JSONInStream(string json) { m_Node = new JSONObject(json); }
	JSONInStream(JSONObject node) { m_Node = node ?? new JSONObject(); }

	public bool Has(string key) { return m_Node.HasField(key); }

	public JSONInStream Start(string key)
	{
		m_Parents.Push(m_Node);
		m_Node = m_Node.GetField(key) ?? new JSONObject();
		return this;
	}

	public JSONInStream End()
	{
		if (m_Parents.Count > 0) m_Node = m_Parents.Pop();
		return this;
	}

	public JSONInStream List(string key, Action<int, JSONInStream> callback)
	{
		var arr = m_Node.GetField(key);
		if (arr == null || arr.list == null) return this;
		for (int k = 0; k < arr.list.Count; k++) callback(k, new JSONInStream((JSONObject)arr.list[k]));
		return this;
	}

	// The field as text (numbers and bools printed, objects/arrays as JSON), null when missing.
	public string this[string key] { get { return Text(m_Node.GetField(key)); } }

	public JSONInStream Content(string key, out string value) { value = Text(m_Node.GetField(key)); return this; }
	public JSONInStream Content(string key, out int value) { value = (int)Number(m_Node.GetField(key)); return this; }
	public JSONInStream Content(string key, out float value) { value = (float)Number(m_Node.GetField(key)); return this; }

	public JSONInStream Content(string key, out bool value)
	{
		var o = m_Node.GetField(key);
		if (o == null) value = false;
		else if (o.type == JSONObject.Type.BOOL) value = o.b;
		else if (o.type == JSONObject.Type.STRING) value = o.str == "1" || string.Equals(o.str, "true", StringComparison.OrdinalIgnoreCase);
		else value = Number(o) != 0;
		return this;
	}

	static string Text(JSONObject o)
	{
		if (o == null) return null;
		switch (o.type)
		{
			case JSONObject.Type.STRING: return o.str;
			case JSONObject.Type.NUMBER: return o.NumberText();
			case JSONObject.Type.BOOL: return o.b ? "true" : "false";
			case JSONObject.Type.NULL: return null;
			default: return o.ToString();
		}
	}

	static double Number(JSONObject o)
	{
		if (o == null) return 0;
		switch (o.type)
		{
			case JSONObject.Type.NUMBER: return o.Num;
			case JSONObject.Type.BOOL: return o.b ? 1 : 0;
			case JSONObject.Type.STRING:
				double v;
				return double.TryParse(o.str, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
			default: return 0;
		}
	}
}
