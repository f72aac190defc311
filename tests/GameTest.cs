using System;
using System.IO;
using GameHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh engine, with its own empty data folder, at the scene it names, and
/// drives it with the host's own commands. The game server stand-in runs beside them.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly StringWriter output = new StringWriter();
	/// <summary>What the scripts and stand-ins printed during the test.</summary>
	protected readonly StringWriter log = new StringWriter();
	private readonly TextWriter console = Console.Out;
	protected readonly string dataFolder;
	protected Shell shell;

	protected GameTest()
	{
		dataFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataFolder);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataFolder);
		GameServerProcess.EnsureStarted();
		Engine.Reset();
		Console.SetOut(log);
	}

	protected void Start(string scene = "Menu")
	{
		shell = Shell.Start(scene, output);
	}

	protected string Do(params string[] commands)
	{
		foreach (string command in commands)
		{
			shell.Execute(command);
		}
		return Shell.Screen();
	}

	/// <summary>Whether the game has written its saved game in the data folder.</summary>
	protected bool SavedGameExists
	{
		get { return Directory.GetFiles(dataFolder, "*savegame*").Length > 0; }
	}

	/// <summary>A name the scripts' account code keeps to itself (its database, its game), as it is.</summary>
	protected static string AccountName(string field)
	{
		System.Reflection.FieldInfo info = typeof(ZENVOBEXManager).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance);
		return (string)(info.IsLiteral ? info.GetRawConstantValue() : info.GetValue(new ZENVOBEXManager()));
	}

	public virtual void Dispose()
	{
		Console.SetOut(console);
		Engine.Reset();
		Directory.Delete(dataFolder, true);
	}
}
