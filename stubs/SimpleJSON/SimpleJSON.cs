// Stand-in for the SimpleJSON library: JSON nodes read and written by key, on System.Text.Json.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JObject Parse(string aJSON)
		{
			return new JObject(JsonNode.Parse(aJSON));
		}
	}

	/// <summary>One node; a missing key reads as a JSON null node (AsInt 0, ToString "null").</summary>
	public class JObject
	{
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		private readonly JsonNode node;

		internal JObject(JsonNode node)
		{
			this.node = node;
		}

		public JObject this[string aKey]
		{
			get
			{
				JsonObject obj = node as JsonObject;
				return new JObject(obj != null && obj.TryGetPropertyValue(aKey, out JsonNode child) ? child : null);
			}
			set
			{
				node.AsObject()[aKey] = value?.node?.DeepClone();
			}
		}

		public int AsInt
		{
			get
			{
				JsonValue value = node as JsonValue;
				if (value == null)
				{
					return 0;
				}
				if (value.TryGetValue(out double number))
				{
					return (int)number;
				}
				int.TryParse(value.TryGetValue(out string text) ? text : null, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result);
				return result;
			}
		}

		public static implicit operator JObject(string s)
		{
			return new JObject(JsonValue.Create(s));
		}

		/// <summary>JSON text: a string node comes with its quotes.</summary>
		public override string ToString()
		{
			return node == null ? "null" : node.ToJsonString(options);
		}
	}

	public class JSONClass : JObject
	{
		public JSONClass() : base(new JsonObject())
		{
		}

		public void Add(string aKey, string aItem)
		{
			this[aKey] = aItem;
		}
	}
}
