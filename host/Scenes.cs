using System;
using UnityEngine;

namespace GameHost
{
	/// <summary>
	/// Builds each scene the scripts load by name with the plainest set of objects its scripts look up
	/// or are wired to. No copy of any real scene. Each scene's parts live in their own files.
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
				case "GameOptions":
					GameOptions();
					break;
				case "Map":
					Map();
					break;
				case "OnlineOptions":
					OnlineOptions();
					break;
				case "Profile":
					Profile();
					break;
				default:
					throw new ArgumentException("no scene " + name);
			}
		}

		static partial void GameOptions();
		static partial void Map();
		static partial void OnlineOptions();
		static partial void Profile();

		/// <summary>The menu's views beside the play and login ones: tutorial, help, more games.</summary>
		static partial void MenuPanels(GameObject canvas, MainMenuViewController menu);
		/// <summary>The upselling panels and the store of a scene.</summary>
		static partial void StorePanels(GameObject canvas);
		/// <summary>The in-game panels of the Map scene: menu, rules, volume, dice toggle, names layer, objective.</summary>
		static partial void MapPanels(GameObject canvas, GameViewController game);
	}
}
