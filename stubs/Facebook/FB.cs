// Stand-in for the Facebook SDK: sign-in as the identity named by the settings FB_USER_ID, FB_USER_NAME, FB_USER_EMAIL.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isGameShown);
	public delegate void FacebookDelegate(FBResult result);
}

public enum HttpMethod
{
	GET
}

public class FBResult
{
	public string Error { get; private set; }
	public string Text { get; private set; }

	internal FBResult(string error, string text)
	{
		Error = error;
		Text = text;
	}
}

/// <summary>Without FB_USER_ID the login is cancelled (no error, not logged in). Callbacks come on the main loop.</summary>
public static class FB
{
	private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }

	/// <summary>
	/// onHideUnity is never called here; the SDK calls it when its dialogs cover or uncover the
	/// game.
	/// </summary>
	public static void Init(Facebook.InitDelegate onInitComplete, Facebook.HideUnityDelegate onHideUnity)
	{
		IsInitialized = true;
		Engine.Post(() => onInitComplete());
	}

	/// <summary>
	/// The scope is ignored, with no permission prompt as the SDK shows.
	/// </summary>
	public static void Login(string scope, Facebook.FacebookDelegate callback)
	{
		Engine.Post(() =>
		{
			IsLoggedIn = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FB_USER_ID"));
			callback(new FBResult(null, IsLoggedIn ? "{\"is_logged_in\":true}" : "{\"cancelled\":true}"));
		});
	}

	/// <summary>Answers "me?fields=a,b" with those fields of the signed-in identity (setting FB_USER_A, FB_USER_B).</summary>
	public static void API(string query, HttpMethod method, Facebook.FacebookDelegate callback)
	{
		// The method is ignored and no Graph API request is made, unlike the SDK; any path but me
		// gives an error.
		string[] parts = query.TrimStart('/').Split('?');
		FBResult result = new FBResult("Not logged in or unknown path: " + query, null);
		if (IsLoggedIn && parts[0] == "me")
		{
			Dictionary<string, string> answer = new Dictionary<string, string>();
			foreach (string field in (parts.Length > 1 ? parts[1].Replace("fields=", string.Empty) : "id").Split(','))
			{
				answer[field] = Environment.GetEnvironmentVariable("FB_USER_" + field.ToUpperInvariant()) ?? string.Empty;
			}
			result = new FBResult(null, JsonSerializer.Serialize(answer, options));
		}
		Engine.Post(() => callback(result));
	}

	public static void Logout()
	{
		IsLoggedIn = false;
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers long, others double; null when not JSON.</summary>
		public static object Deserialize(string json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return Read(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> table = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					table[property.Name] = Read(property.Value);
				}
				return table;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(Read(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				return element.TryGetInt64(out long whole) ? whole : element.GetDouble();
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
