// Replacement for the JSONObject library: a JSON tree that parses (through System.Text.Json) and prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public delegate void FieldNotFound(string name);

	Type type = Type.NULL;
	/// <summary>Values of an object or an array; for an object keys holds the names in the same order.</summary>
	public List<JSONObject> list;
	List<string> keys;
	string str;
	public float n;
	/// <summary>Numbers written without a fraction are kept whole here too, so ints and longs round-trip.</summary>
	long i;
	bool useInt;
	bool b;

	public JSONObject() { }

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.OBJECT || t == Type.ARRAY)
		{
			list = new List<JSONObject>();
			if (t == Type.OBJECT)
				keys = new List<string>();
		}
	}

	/// <summary>
	/// Parses the text. Empty or malformed text gives a NULL object. maxDepth, storeExcessLevels and
	/// strict are accepted for the callers' sake: the whole text is always read, and strictly.
	/// </summary>
	public JSONObject(string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		if (string.IsNullOrWhiteSpace(json))
			return;
		try
		{
			using (var doc = JsonDocument.Parse(json))
				Fill(this, doc.RootElement);
		}
		catch (JsonException)
		{
			type = Type.NULL;
			list = null;
			keys = null;
		}
	}

	static void Fill(JSONObject o, JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				o.type = Type.OBJECT;
				o.list = new List<JSONObject>();
				o.keys = new List<string>();
				foreach (var p in e.EnumerateObject())
				{
					var child = new JSONObject();
					Fill(child, p.Value);
					o.keys.Add(p.Name);
					o.list.Add(child);
				}
				break;
			case JsonValueKind.Array:
				o.type = Type.ARRAY;
				o.list = new List<JSONObject>();
				foreach (var item in e.EnumerateArray())
				{
					var child = new JSONObject();
					Fill(child, item);
					o.list.Add(child);
				}
				break;
			case JsonValueKind.String:
				o.type = Type.STRING;
				o.str = e.GetString();
				break;
			case JsonValueKind.Number:
				o.type = Type.NUMBER;
				if (e.TryGetInt64(out var l))
				{
					o.useInt = true;
					o.i = l;
					o.n = l;
				}
				else
				{
					o.n = (float) e.GetDouble();
					o.i = (long) o.n;
				}
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				o.type = Type.BOOL;
				o.b = e.GetBoolean();
				break;
			default:
				o.type = Type.NULL;
				break;
		}
	}

	public bool IsNull => type == Type.NULL;

	public int Count => list == null ? 0 : list.Count;

	public JSONObject this[int index] => list != null && index >= 0 && index < list.Count ? list[index] : null;

	/// <summary>The named field of an object, or null when there is none.</summary>
	public JSONObject this[string name] => GetField(name);

	JSONObject GetField(string name)
	{
		if (type != Type.OBJECT)
			return null;
		var idx = keys.IndexOf(name);
		return idx < 0 ? null : list[idx];
	}

	public bool HasField(string name) => type == Type.OBJECT && keys.Contains(name);

	public bool GetField(ref int field, string name, FieldNotFound fail = null)
	{
		var f = GetField(name);
		if (f != null && f.type == Type.NUMBER)
		{
			field = f.useInt ? (int) f.i : (int) f.n;
			return true;
		}
		fail?.Invoke(name);
		return false;
	}

	public bool GetField(ref bool field, string name, FieldNotFound fail = null)
	{
		var f = GetField(name);
		if (f != null && f.type == Type.BOOL)
		{
			field = f.b;
			return true;
		}
		fail?.Invoke(name);
		return false;
	}

	public bool GetField(ref string field, string name, FieldNotFound fail = null)
	{
		var f = GetField(name);
		if (f != null && f.type == Type.STRING)
		{
			field = f.str;
			return true;
		}
		fail?.Invoke(name);
		return false;
	}

	/// <summary>Appends to an array; a NULL object becomes an array first.</summary>
	public void Add(int value) => Add(Number(value));

	public void Add(JSONObject o)
	{
		if (type == Type.NULL)
		{
			type = Type.ARRAY;
			list = new List<JSONObject>();
		}
		list.Add(o);
	}

	/// <summary>
	/// Adds a named field. A NULL object becomes an object first; an array has no names, so there
	/// the value is appended and the name dropped.
	/// </summary>
	public void AddField(string name, JSONObject value)
	{
		if (type == Type.NULL)
		{
			type = Type.OBJECT;
			list = new List<JSONObject>();
			keys = new List<string>();
		}
		list.Add(value ?? new JSONObject());
		if (type == Type.OBJECT)
			keys.Add(name);
	}

	public void AddField(string name, string value) => AddField(name, new JSONObject { type = value == null ? Type.NULL : Type.STRING, str = value });
	public void AddField(string name, int value) => AddField(name, Number(value));
	public void AddField(string name, long value) => AddField(name, Number(value));
	public void AddField(string name, ulong value) => AddField(name, new JSONObject { type = Type.NUMBER, useInt = value <= long.MaxValue, i = (long) value, n = value });
	public void AddField(string name, float value) => AddField(name, new JSONObject { type = Type.NUMBER, n = value, i = (long) value });
	public void AddField(string name, bool value) => AddField(name, new JSONObject { type = Type.BOOL, b = value });

	static JSONObject Number(long value) => new JSONObject { type = Type.NUMBER, useInt = true, i = value, n = value };

	/// <summary>Empties an object or an array; its kind stays.</summary>
	public void Clear()
	{
		list?.Clear();
		keys?.Clear();
	}

	/// <summary>Field values of an object as text: strings as they are, other values printed.</summary>
	public Dictionary<string, string> ToDictionary()
	{
		var result = new Dictionary<string, string>();
		if (type != Type.OBJECT)
			return result;
		for (int k = 0; k < list.Count; k++)
			result[keys[k]] = list[k].type == Type.STRING ? list[k].str : list[k].Print();
		return result;
	}

	/// <summary>Field values of an object: string, long or float, bool, null, or printed JSON for nested ones.</summary>
	public Dictionary<string, object> ToObjDictionary()
	{
		var result = new Dictionary<string, object>();
		if (type != Type.OBJECT)
			return result;
		for (int k = 0; k < list.Count; k++)
		{
			var v = list[k];
			object value;
			switch (v.type)
			{
				case Type.STRING: value = v.str; break;
				case Type.NUMBER: value = v.useInt ? (object) v.i : v.n; break;
				case Type.BOOL: value = v.b; break;
				case Type.NULL: value = null; break;
				default: value = v.Print(); break;
			}
			result[keys[k]] = value;
		}
		return result;
	}

	public string Print(bool pretty = false)
	{
		var sb = new StringBuilder();
		Print(sb, pretty, 0);
		return sb.ToString();
	}

	void Print(StringBuilder sb, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.NULL: sb.Append("null"); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.STRING: Quote(sb, str); break;
			case Type.NUMBER:
				if (useInt) sb.Append(i.ToString(CultureInfo.InvariantCulture));
				else if (float.IsNaN(n) || float.IsInfinity(n)) sb.Append("null");
				else sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
				break;
			case Type.OBJECT:
			case Type.ARRAY:
				bool obj = type == Type.OBJECT;
				sb.Append(obj ? '{' : '[');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					if (pretty) sb.Append('\n').Append('\t', depth + 1);
					if (obj)
					{
						Quote(sb, keys[k]);
						sb.Append(pretty ? ": " : ":");
					}
					list[k].Print(sb, pretty, depth + 1);
				}
				if (pretty && list.Count > 0) sb.Append('\n').Append('\t', depth);
				sb.Append(obj ? '}' : ']');
				break;
		}
	}

	static void Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (var c in s)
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
					if (c < ' ') sb.Append("\\u").Append(((int) c).ToString("x4"));
					else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}

	public override string ToString() => Print();
}
