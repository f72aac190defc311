using System;
using UnityEngine;

namespace GameHost
{
	/// <summary>
	/// Does the engine's part: builds the scenes the scripts load, runs frames and takes a user's
	/// commands from standard input, one a line (see Shell for the commands).
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			Shell shell = Shell.Start("Menu", Console.Out);
			string line;
			while (!shell.Finished && (line = Console.ReadLine()) != null)
			{
				shell.Execute(line);
			}
			if (!shell.Finished)
			{
				shell.Execute("quit");
			}
			return 0;
		}
	}
}
