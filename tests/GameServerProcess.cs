using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// The game server stand-in, started once for the test run on a free loopback port, with the proxy
/// setting that points the scripts' fixed server names at it (read by the HTTP clients on first use).
/// </summary>
public static class GameServerProcess
{
	private static Process process;

	public static int Port { get; private set; }

	/// <summary>What the server has printed since it started.</summary>
	public static readonly System.Text.StringBuilder Log = new System.Text.StringBuilder();

	public static void EnsureStarted()
	{
		if (process != null)
		{
			return;
		}
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "Board.sln")))
		{
			root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
		}
		string dll = Directory.GetFiles(Path.Combine(root, "stubs", "GameServer", "bin"), "GameServer.dll", SearchOption.AllDirectories)[0];
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + dll + "\"") { RedirectStandardOutput = true, UseShellExecute = false };
		start.Environment["GAME_SERVER_PORT"] = Port.ToString();
		process = Process.Start(start);
		System.Threading.ManualResetEventSlim listening = new System.Threading.ManualResetEventSlim();
		process.OutputDataReceived += (sender, line) =>
		{
			lock (Log)
			{
				Log.AppendLine(line.Data);
			}
			if (line.Data != null && line.Data.StartsWith("listening"))
			{
				listening.Set();
			}
		};
		process.BeginOutputReadLine();
		listening.Wait();
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
		Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
	}
}
