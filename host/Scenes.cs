using System;

namespace GameHost
{
	/// <summary>
	/// Builds each scene the scripts load by name with the plainest set of objects its scripts look up
	/// or are wired to. No copy of any real scene.
	/// </summary>
	public static partial class Scenes
	{
		public static void Build(string name)
		{
			switch (name)
			{
				case "Menu":
					Menu();
					break;
				default:
					throw new ArgumentException("no scene " + name);
			}
		}
	}
}
