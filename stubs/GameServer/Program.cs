// Stand-in for the game's server: the HTTP answers and the start of the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
	/// <summary>
	/// Listens on 127.0.0.1 (port from GAME_SERVER_PORT, default 9100). Requests sent through the proxy
	/// setting arrive in absolute form for the fixed hosts of the scripts; they are answered by path alone.
	/// </summary>
	public static class Program
	{
		// The version LoginMethodViewController sends.
		private const string CurrentVersion = "1.4";

		private const string CheckPage = "<html itemscope itemtype=\"http://schema.org/WebPage\"><body>ok</body></html>";

		public static async Task Main(string[] args)
		{
			int port = int.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "9100");
			string minVersion = Environment.GetEnvironmentVariable("GAME_SERVER_MIN_VERSION") ?? CurrentVersion;

			WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.WebHost.UseKestrel(options => options.Listen(IPAddress.Loopback, port));
			WebApplication app = builder.Build();
			app.UseWebSockets();

			Realtime realtime = new Realtime(Board.FromHost());

			app.MapGet("/", () => Results.Content(CheckPage, "text/html"));
			app.MapGet("/serverIP", () => "127.0.0.1:" + port);
			app.MapGet("/realtime/verifyClientVersion", (string clientVersion) =>
				ParseVersion(clientVersion) < ParseVersion(minVersion) ? "NeedsToUpdate" : "OK");
			app.MapPost("/auth/sendVerificationEmail", async (HttpRequest request) =>
			{
				IFormCollection form = await request.ReadFormAsync();
				Console.WriteLine("[Mail] verification e-mail to " + form["email"]);
				return Results.Ok();
			});

			// Carrier billing: the time and a line id are given, every subscription step is refused.
			app.MapGet("/Server/getServerTime", () => Results.Content(Json.Write(new Dictionary<string, object>
			{
				{ "data", new Dictionary<string, object> { { "serverTime", DateTimeOffset.UtcNow.ToUnixTimeSeconds() } } }
			}), "application/json"));
			app.MapPost("/user/requestAni", async (HttpRequest request) =>
			{
				string installationId = Json.Parse(await new StreamReader(request.Body).ReadToEndAsync())["installationId"].ToString();
				uint hash = 17;
				foreach (char c in installationId)
				{
					hash = hash * 31 + c;
				}
				return Results.Content(Json.Write(new Dictionary<string, object>
				{
					{ "data", new Dictionary<string, object> { { "ani", "54" + (hash % 10000000000L).ToString("D10") } } }
				}), "application/json");
			});
			string refused = Json.Write(new Dictionary<string, object>
			{
				{ "statusPlatformCode", 1 },
				{ "data", new Dictionary<string, object> { { "success", 0 } } }
			});
			app.MapPost("/user/suscriptionRequest", () => Results.Content(refused, "application/json"));
			app.MapPost("/user/checkTransactionCode", () => Results.Content(refused, "application/json"));
			app.MapPost("/user/discardCode", () => Results.Content(refused, "application/json"));

			app.MapGet("/realtime", async (HttpContext context, string userId) =>
			{
				if (!context.WebSockets.IsWebSocketRequest)
				{
					return Results.BadRequest();
				}
				await realtime.Serve(userId, await context.WebSockets.AcceptWebSocketAsync());
				return Results.Empty;
			});

			await app.StartAsync();
			realtime.StartClock();
			Console.WriteLine("listening on 127.0.0.1:" + port);
			await app.WaitForShutdownAsync();
		}

		private static Version ParseVersion(string version)
		{
			return Version.Parse(version.Contains('.') ? version : version + ".0");
		}
	}
}
