/*
 * Adds the Map scene's overlay to a view that Map has already built: HUD buttons, a hidden
 * secret-objective panel, a hidden layer of nation names, and the in-game menu. The menu's main
 * panel holds buttons that open the settings, rules and exit panels through showPanel, and each of
 * those panels starts hidden. The settings panel wires its two sliders and the dice toggle through
 * OnChange. Every caption is a Localized label tied to a text key rather than fixed text.
 */
using UnityEngine;
using UnityEngine.UI;
using static GameHost.SceneKit;

namespace GameHost
{
	public static partial class Scenes
	{
		/// <summary>
		/// The Map scene's own buttons, the objective panel, the country names layer, and the in-game menu with
		/// its settings (volume sliders, dice toggle), rules pages and exit panels.
		/// </summary>
		static partial void MapPanels(GameObject canvas, GameViewController game)
		{
			InGameMenuViewController menu = game.igmvc;
			// A menu the view already holds is reused, and one is made only when none is set.
			// Either way it is pointed back at the view.
			if (menu == null)
			{
				menu = game.igmvc = Make<InGameMenuViewController>("InGameMenuViewController", canvas, false);
			}
			menu.gameViewController = game;
			GameObject root = menu.gameObject;

			GameObject hud = Obj("Hud", canvas);
			Localized("MenuLabel", Button("MenuButton", hud, menu, "Open").gameObject, "GameMenu");
			Localized("ExitGameLabel", Button("ExitGameButton", hud, game, "ShowExitPanel").gameObject, "Exit");
			Localized("NamesLabel", Button("NamesButton", hud, game, "ShowCountryNames").gameObject, "CountryNames");
			game.SecretObjectiveBanner = Localized("SecretObjectiveBanner", hud, "SecretObjectives").gameObject;
			game.SecretObjectiveBanner.SetActive(false);
			game.secretObjectiveButton = Button("secretObjectiveButton", hud, game, "ShowObjective");
			Localized("ObjectiveLabel", game.secretObjectiveButton.gameObject, "Objective");

			GameObject objective = game.SecretObjectivePanel = Obj("SecretObjectivePanel", canvas, false);
			Localized("ObjectiveTitle", objective, "ObjectiveTitle");
			game.objectiveIcon = Make<Image>("objectiveIcon", objective);
			game.objectiveDescription = Label("objectiveDescription", objective);
			game.commonObjectiveText = Localized("commonObjectiveText", objective, "CommonObjective");
			// Closing is only a SetActive(false) on the panel, so it goes through Wired rather
			// than a method of a controller.
			Localized("CloseObjectiveLabel", Wired("CloseObjectiveButton", objective, () => objective.SetActive(false)).gameObject, "Close");

			GameObject names = game.countryNames = Obj("countryNames", canvas, false);
			names.AddComponent<CountryNameLayerTouch>();
			// Makes one TextMesh per nation, in Board.NationNames order. Each is keyed by the
			// nation's name, the same key Board gives each Nation as its localizationKey.
			foreach (string nation in Board.NationNames)
			{
				Make<TextMesh>(nation + "Name", names).gameObject.AddComponent<TextMeshLocalizer>().localize = nation;
			}

			GameObject main = menu.menuPanel = Obj("menuPanel", root);
			Localized("GameMenuTitle", main, "GameMenu");
			Localized("ResumeLabel", Button("ResumeButton", main, menu, "Close").gameObject, "Resume");

			GameObject settings = Obj("settingsPanel", root, false);
			Localized("SettingsLabel", Button("SettingsButton", main, menu, "showPanel", settings).gameObject, "Settings");
			VolumeManager volume = Make<VolumeManager>("VolumeManager", settings);
			Localized("MusicLabel", settings, "Music");
			volume.BgSlider = OnChange(Make<Slider>("BgSlider", settings), volume, "ChangeBGVolume");
			Localized("EffectsLabel", settings, "Effects");
			volume.EffectsSlider = OnChange(Make<Slider>("EffectsSlider", settings), volume, "ChangeEffectsVolume");
			// Set here, before the ValueChanged component's Start records the starting value. The
			// 1 becomes the baseline, so ChangeEffectsVolume is not called for it. The dice
			// toggle's true below works the same way.
			volume.EffectsSlider.value = 1f;
			Localized("DiceLabel", settings, "DiceAnimation");
			game.showDiceToggle = OnChange(Make<Toggle>("showDiceToggle", settings), game, "ChangeDiceAnimation");
			game.showDiceToggle.isOn = true;
			Localized("SettingsBackLabel", Button("SettingsBackButton", settings, menu, "BackToMenu").gameObject, "MenuBack");

			GameObject rulesPanel = Obj("rulesPanel", root, false);
			Localized("RulesLabel", Button("RulesButton", main, menu, "showPanel", rulesPanel).gameObject, "Rules");
			Rules rules = Make<Rules>("Rules", rulesPanel);
			rules.igmvc = menu;
			rules.main = Obj("rulesMain", rulesPanel);
			Localized("RulesTitle", rules.main, "Rules");
			rules.scroll = Make<ScrollRect>("rulesScroll", rulesPanel);
			rules.Scrollbar = Obj("Scrollbar", rulesPanel, false);
			// For "Goal" this makes a hidden RulesGoalPage inside the scroll view with text key
			// RulesGoal. It also makes a RulesGoalButton on the rules main panel that passes that
			// page to changePanel and shows RulesGoalTitle.
			foreach (string page in new[] { "Goal", "Turn", "Cards" })
			{
				GameObject pageObject = Obj("Rules" + page + "Page", rules.scroll.gameObject, false);
				Localized("Rules" + page + "Text", pageObject, "Rules" + page);
				Localized("Rules" + page + "Label", Button("Rules" + page + "Button", rules.main, rules, "changePanel", pageObject).gameObject, "Rules" + page + "Title");
			}
			Localized("RulesBackLabel", Button("RulesBackButton", rulesPanel, rules, "Back").gameObject, "MenuBack");

			// The game view and the menu both hold this one panel object.
			GameObject exit = game.ExitPanel = menu.ExitPanel = Obj("ExitPanel", root, false);
			Localized("ExitLabel", Button("ExitButton", main, menu, "showPanel", exit).gameObject, "Exit");
			Localized("ExitQuestion", exit, "ExitQuestion");
			Localized("ExitYesLabel", Button("ExitYesButton", exit, game, "Quit").gameObject, "Yes");
			Localized("ExitNoLabel", Button("ExitNoButton", exit, menu, "BackToMenu").gameObject, "No");
			// A separate panel that offers to quit with or without saving, through the view's
			// QuitSaving and QuitWithoutSaving.
			GameObject save = game.ExitSavePanel = Obj("ExitSavePanel", root, false);
			Localized("SaveQuestion", save, "SaveQuestion");
			Localized("SaveAndExitLabel", Button("SaveAndExitButton", save, game, "QuitSaving").gameObject, "SaveAndExit");
			Localized("ExitWithoutSavingLabel", Button("ExitWithoutSavingButton", save, game, "QuitWithoutSaving").gameObject, "ExitWithoutSaving");
		}
	}
}
