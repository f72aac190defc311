using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.user;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Online play: this test's own game is one client, a second host process signed in as another user
/// is the other, both on the game server stand-in. Then the handling of the server's messages, each
/// handed to the game as if the server had sent it.
/// </summary>
public class OnlineTests : GameTest
{
	private readonly TextWriter console = Console.Out;
	private readonly StringWriter log = new StringWriter();
	private readonly List<HostProcess> others = new List<HostProcess>();

	public OnlineTests()
	{
		Engine.Reset();
		Console.SetOut(log);
		while (Online.GetMessage() != null)
		{
		}
	}

	public override void Dispose()
	{
		Online.Disconnect();
		others.ForEach(other => other.Dispose());
		Console.SetOut(console);
		base.Dispose();
	}

	private static string Text(string key)
	{
		return Localization.Instance.Localize(key);
	}

	/// <summary>An account of the App42 stand-in as registering leaves it, in this test's data folder.</summary>
	private static void Account(string userName, string name, string password)
	{
		ServiceAPI api = new ServiceAPI("k", "s");
		UserService users = api.BuildUserService();
		users.CreateUser(userName, password, name + "@example.com", new[] { "R" }, new UnityCallBackUser((u, e) => { }));
		User user = new User { userName = userName };
		new User.Profile(user).SetFirstName(name);
		users.CreateOrUpdateProfile(user, new UnityCallBackUser((u, e) => { }));
		JSONClass row = new JSONClass();
		row.Add("userid", userName);
		row.Add("email", name + "@example.com");
		row.Add("expiration_date", "");
		api.BuildStorageService().InsertJSONDocument("BRADAVIO", "WG_UserInfo", row, new UnityCallBackStorage((d, e) => { }));
	}

	private static string[] SignIn(string name)
	{
		return new[] { "press PlayButton", "press PlayOnlineButton", "type mailInput " + name + "@example.com", "type passInput secret", "press LoginButton", "wait 2" };
	}

	/// <summary>Ann plays here, Bob in a host process of his own with a copy of the accounts; both are in the lobby.</summary>
	private HostProcess TwoInTheLobby()
	{
		Account("mail_1", "ann", "secret");
		Account("mail_2", "bob", "secret");
		HostProcess bob = Other(GameServerProcess.Port);
		Start();
		Assert.Contains("userName: ann", Do(SignIn("ann")));
		Assert.Contains("userName: bob", bob.Do(SignIn("bob")));
		return bob;
	}

	private HostProcess Other(int proxyPort)
	{
		string folder = Path.Combine(dataFolder, "other" + others.Count);
		Directory.CreateDirectory(folder);
		File.Copy(Path.Combine(dataFolder, "app42.json"), Path.Combine(folder, "app42.json"));
		HostProcess other = new HostProcess(folder, proxyPort);
		others.Add(other);
		return other;
	}

	/// <summary>Hands the game a message as if the server had sent it.</summary>
	private static void Receive(string json)
	{
		((Queue<string>)typeof(Online).GetField("messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Online.Instance)).Enqueue(json);
	}

	private static string Room(int number, int gameType, params string[] seats)
	{
		return "{\"RoomId\":\"matchLobby_" + number + "\",\"GameType\":" + gameType + ",\"Slots\":[" + string.Join(",", seats) + "]}";
	}

	private const string OpenSeat = "{\"SlotState\":0}";
	private const string CpuSeat = "{\"SlotState\":2}";
	private const string ClosedSeat = "{\"SlotState\":3}";

	private static string Person(string name)
	{
		return "{\"SlotState\":1,\"Username\":\"" + name + "\",\"UserId\":\"id_" + name + "\"}";
	}

	[Fact]
	public void PlayingOnlineFromTheMenuOpensTheLobby()
	{
		Account("mail_1", "ann", "secret");
		Start();
		string screen = Do(SignIn("ann"));
		Assert.Contains("--- OnlineOptions ---", screen);
		Assert.Contains("userName: ann", screen);
		Assert.Contains("roomsAvailable: ", screen);
		Assert.Contains("roomsPlaying: ", screen);
		Assert.Contains("{\"Command\":\"Connected\",\"RoomId\":\"nomansland\"}", log.ToString());
		Assert.Equal("mail_1", Online.userId);
	}

	[Fact]
	public void AnOldVersionAndAnUnreachableServerShowTheirAlerts()
	{
		Account("mail_1", "ann", "secret");
		int asked = 0;
		Balancer balancer = null;
		using (balancer = new Balancer(path => path == "/serverIP" ? "127.0.0.1:" + (++asked == 1 ? balancer.Port : 1)
			: path.StartsWith("/realtime/verifyClientVersion") ? "NeedsToUpdate" : "<html itemscope itemtype=\"http://schema.org/WebPage\">"))
		{
			HostProcess ann = Other(balancer.Port);
			string screen = ann.Do(SignIn("ann"));
			Assert.Contains("message: Existe una version mas reciente de esta aplicacion", screen);
			screen = ann.Do("press AlertViewController Close", "press PlayButton", "press PlayOnlineButton", "wait 2");
			Assert.Contains("message: La conexion ha fallado", screen);
			Assert.Contains("--- Menu ---", screen);
		}
	}
}

/// <summary>Another copy of the game: the host program in its own process, data folder and proxy setting, fed commands on its input.</summary>
public sealed class HostProcess : IDisposable
{
	private readonly Process process;
	private readonly StringBuilder printed = new StringBuilder();
	private int calls;

	public HostProcess(string folder, int proxyPort)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false,
		};
		start.Environment["GAME_DATA_DIR"] = folder;
		start.Environment["http_proxy"] = "http://127.0.0.1:" + proxyPort;
		start.Environment["no_proxy"] = "127.0.0.1,localhost";
		process = Process.Start(start);
		process.OutputDataReceived += (sender, line) =>
		{
			lock (printed)
			{
				printed.AppendLine(line.Data);
			}
		};
		process.BeginOutputReadLine();
	}

	/// <summary>Runs the commands and a `screen`; returns what the program printed meanwhile.</summary>
	public string Do(params string[] commands)
	{
		string mark = "? unknown command done" + (++calls);
		foreach (string command in commands)
		{
			process.StandardInput.WriteLine(command);
		}
		process.StandardInput.WriteLine("screen");
		process.StandardInput.WriteLine("done" + calls);
		Stopwatch waited = Stopwatch.StartNew();
		while (true)
		{
			lock (printed)
			{
				string text = printed.ToString();
				int end = text.IndexOf(mark);
				if (end >= 0)
				{
					printed.Remove(0, end + mark.Length);
					return text.Substring(0, end);
				}
			}
			Assert.True(waited.Elapsed.TotalSeconds < 60, "the other game did not answer");
			Thread.Sleep(20);
		}
	}

	public void Dispose()
	{
		try
		{
			process.StandardInput.WriteLine("quit");
			process.StandardInput.Close();
		}
		catch (IOException)
		{
		}
		if (!process.WaitForExit(5000))
		{
			process.Kill();
		}
	}
}

/// <summary>A stand-in balancer on its own port for a process that is pointed at it: answers each request's path with ANSWER.</summary>
public sealed class Balancer : IDisposable
{
	private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

	public Balancer(Func<string, string> answer)
	{
		listener.Start();
		Task.Run(async () =>
		{
			while (true)
			{
				using (TcpClient client = await listener.AcceptTcpClientAsync())
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream);
					string path = new Uri(new Uri("http://any/"), reader.ReadLine().Split(' ')[1]).PathAndQuery;
					while (!string.IsNullOrEmpty(reader.ReadLine()))
					{
					}
					byte[] body = Encoding.UTF8.GetBytes(answer(path));
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					await stream.WriteAsync(head, 0, head.Length);
					await stream.WriteAsync(body, 0, body.Length);
				}
			}
		});
	}

	public int Port
	{
		get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
	}

	public void Dispose()
	{
		listener.Stop();
	}
}
