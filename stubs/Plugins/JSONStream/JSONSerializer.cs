// Stands in for JSONSerializer (the reflection JSON (de)serializer asset): public instance fields
// of classes/structs, lists, arrays, dictionaries, enums (as numbers) and primitives, to and from
// JSON text. Deserialize gives null (the type's default) when the text does not fit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

public static class JSONSerializer
{
	const BindingFlags Fields = BindingFlags.Public | BindingFlags.Instance;

	public static string Serialize<T>(T obj) { return Serialize(obj, typeof(T)); }

	public static string Serialize(object obj, Type type)
	{
		var sb = new StringBuilder();
		Write(sb, obj, type);
		return sb.ToString();
	}

	public static T Deserialize<T>(string json) { return Deserialize<T>(json, typeof(T)); }

	public static T Deserialize<T>(string json, Type type)
	{
		if (string.IsNullOrEmpty(json)) return default(T);
		try
		{
			var value = MiniJSON.JsonParser.Parse(json);
			if (!(value is Dictionary<string, object>) && !(value is List<object>)) return default(T);
			return (T)ConvertTo(value, type);
		}
		catch (Exception) { return default(T); }
	}

	static void Write(StringBuilder sb, object v, Type type)
	{
		if (v == null) { sb.Append("null"); return; }
		if (v is string s) { JSONObject.Quote(sb, s); return; }
		if (v is char c) { JSONObject.Quote(sb, c.ToString()); return; }
		if (v is bool b) { sb.Append(b ? "true" : "false"); return; }
		if (v is Enum) { sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture)); return; }
		if (v is float f) { sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return; }
		if (v is double d) { sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return; }
		if (v.GetType().IsPrimitive || v is decimal) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
		if (v is IDictionary dict)
		{
			sb.Append('{');
			bool first = true;
			foreach (DictionaryEntry e in dict)
			{
				if (!first) sb.Append(',');
				first = false;
				JSONObject.Quote(sb, Convert.ToString(e.Key, CultureInfo.InvariantCulture));
				sb.Append(':');
				Write(sb, e.Value, e.Value == null ? typeof(object) : e.Value.GetType());
			}
			sb.Append('}');
			return;
		}
		if (v is IEnumerable seq)
		{
			sb.Append('[');
			bool first = true;
			foreach (var item in seq)
			{
				if (!first) sb.Append(',');
				first = false;
				Write(sb, item, item == null ? typeof(object) : item.GetType());
			}
			sb.Append(']');
			return;
		}
		if (type == null || type == typeof(object) || !type.IsInstanceOfType(v)) type = v.GetType();
		sb.Append('{');
		bool firstField = true;
		foreach (var field in type.GetFields(Fields))
		{
			if (field.IsNotSerialized) continue;
			if (!firstField) sb.Append(',');
			firstField = false;
			JSONObject.Quote(sb, field.Name);
			sb.Append(':');
			var fv = field.GetValue(v);
			Write(sb, fv, fv == null ? field.FieldType : fv.GetType());
		}
		sb.Append('}');
	}

	static object ConvertTo(object value, Type t)
	{
		if (t == typeof(object)) return value;
		var under = Nullable.GetUnderlyingType(t);
		if (under != null) return value == null ? null : ConvertTo(value, under);
		if (value == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
		if (t == typeof(string))
		{
			if (value is string s) return s;
			if (value is bool bv) return bv ? "true" : "false";
			if (value is double || value is long) return Convert.ToString(value, CultureInfo.InvariantCulture);
			return MiniJSON.Json.Serialize(value);
		}
		if (t.IsEnum)
		{
			if (value is string es) return Enum.Parse(t, es, true);
			return Enum.ToObject(t, Convert.ToInt64(value, CultureInfo.InvariantCulture));
		}
		if (t == typeof(bool) && value is string bs) return bs == "1" || string.Equals(bs, "true", StringComparison.OrdinalIgnoreCase);
		if (t.IsPrimitive || t == typeof(decimal))
		{
			if (value is double dv && t != typeof(float) && t != typeof(double) && t != typeof(decimal)) value = Math.Truncate(dv);
			return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		}
		if (t.IsArray)
		{
			var items = (List<object>)value;
			var et = t.GetElementType();
			var arr = Array.CreateInstance(et, items.Count);
			for (int k = 0; k < items.Count; k++) arr.SetValue(ConvertTo(items[k], et), k);
			return arr;
		}
		if (t.IsGenericType && typeof(IDictionary).IsAssignableFrom(t))
		{
			var args = t.GetGenericArguments();
			var d = (IDictionary)Activator.CreateInstance(t);
			foreach (var kv in (Dictionary<string, object>)value)
				d[ConvertTo(kv.Key, args[0])] = ConvertTo(kv.Value, args[1]);
			return d;
		}
		if (t.IsGenericType && typeof(IList).IsAssignableFrom(t))
		{
			var et = t.GetGenericArguments()[0];
			var l = (IList)Activator.CreateInstance(t);
			foreach (var item in (List<object>)value) l.Add(ConvertTo(item, et));
			return l;
		}
		var fields = (Dictionary<string, object>)value;
		var inst = Activator.CreateInstance(t, true);
		foreach (var kv in fields)
		{
			var field = t.GetField(kv.Key, Fields);
			if (field == null || field.IsInitOnly || field.IsNotSerialized) continue;
			field.SetValue(inst, ConvertTo(kv.Value, field.FieldType));
		}
		return inst;
	}
}
