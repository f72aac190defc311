// Stand-in for the game's server: JSON as the game's MiniJSON writes it (objects, arrays, numbers, strings, bools).
using System.Collections.Generic;
using System.Text.Json;

namespace GameServer
{
	/// <summary>
	/// Objects read as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, numbers as long or double.
	/// </summary>
	public static class Json
	{
		public static Dictionary<string, object> Parse(string text)
		{
			return Facebook.MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
		}

		public static string Write(object value)
		{
			return JsonSerializer.Serialize(value);
		}

		public static int Int(object value)
		{
			return value is double d ? (int)d : int.Parse(value.ToString());
		}
	}
}
