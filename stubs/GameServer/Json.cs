// Stand-in for the game's server: JSON as the game's MiniJSON writes it (objects, arrays, numbers, strings, bools).
using System.Collections.Generic;
using System.Text.Json;

namespace GameServer
{
	/// <summary>
	/// Objects read as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, numbers as double.
	/// </summary>
	public static class Json
	{
		public static Dictionary<string, object> Parse(string text)
		{
			using (JsonDocument doc = JsonDocument.Parse(text))
			{
				return Read(doc.RootElement) as Dictionary<string, object>;
			}
		}

		public static string Write(object value)
		{
			return JsonSerializer.Serialize(value);
		}

		public static int Int(object value)
		{
			return value is double d ? (int)d : int.Parse(value.ToString());
		}

		private static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> obj = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						obj[p.Name] = Read(p.Value);
					}
					return obj;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(Read(item));
					}
					return list;
				case JsonValueKind.Number:
					return e.GetDouble();
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
