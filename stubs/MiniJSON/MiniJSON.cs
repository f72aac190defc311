// Stand-in for the MiniJSON library: JSON text to and from Hashtable, ArrayList, double, string, bool and null.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJSON
{
	private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	/// <summary>Objects become Hashtable, arrays ArrayList, numbers double; null when the text is not JSON.</summary>
	public static object jsonDecode(string json)
	{
		if (json == null)
		{
			return null;
		}
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return Decode(document.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string jsonEncode(object json)
	{
		StringBuilder builder = new StringBuilder();
		Encode(json, builder);
		return builder.ToString();
	}

	private static object Decode(JsonElement element)
	{
		switch (element.ValueKind)
		{
		case JsonValueKind.Object:
			Hashtable table = new Hashtable();
			foreach (JsonProperty property in element.EnumerateObject())
			{
				table[property.Name] = Decode(property.Value);
			}
			return table;
		case JsonValueKind.Array:
			ArrayList list = new ArrayList();
			foreach (JsonElement item in element.EnumerateArray())
			{
				list.Add(Decode(item));
			}
			return list;
		case JsonValueKind.String:
			return element.GetString();
		case JsonValueKind.Number:
			return element.GetDouble();
		case JsonValueKind.True:
			return true;
		case JsonValueKind.False:
			return false;
		default:
			return null;
		}
	}

	/// <summary>Enums go as their number; values of other types as the string of their ToString().</summary>
	private static void Encode(object value, StringBuilder builder)
	{
		if (value == null)
		{
			builder.Append("null");
		}
		else if (value is string || value is char)
		{
			builder.Append(JsonSerializer.Serialize(value.ToString(), options));
		}
		else if (value is bool)
		{
			builder.Append((bool)value ? "true" : "false");
		}
		else if (value is Enum)
		{
			builder.Append(Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
		}
		else if (value is IDictionary)
		{
			builder.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				builder.Append(first ? "" : ",");
				Encode(entry.Key.ToString(), builder);
				builder.Append(':');
				Encode(entry.Value, builder);
				first = false;
			}
			builder.Append('}');
		}
		else if (value is IList)
		{
			builder.Append('[');
			bool first = true;
			foreach (object item in (IList)value)
			{
				builder.Append(first ? "" : ",");
				Encode(item, builder);
				first = false;
			}
			builder.Append(']');
		}
		else if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
			|| value is long || value is ulong || value is float || value is double || value is decimal)
		{
			builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
		}
		else
		{
			Encode(value.ToString(), builder);
		}
	}
}
