/*
 * Builds the main menu scene in code. It makes the menu controller with its play, profile and
 * more-games buttons, a hidden pop-up for offline or online play, and a logged-in panel. It also
 * makes a login controller with hidden panels for login, register, reset password, errors and
 * rejoining a match. The two controllers are linked both ways before MenuPanels runs, because
 * MenuPanels reads the login controller and its panels through the menu. The alert, store panels,
 * achievements, sound and two more service objects follow.
 */
using UnityEngine;
using UnityEngine.UI;
using static GameHost.SceneKit;

namespace GameHost
{
	public static partial class Scenes
	{
		private static void Menu()
		{
			GameObject canvas = Obj("Canvas");

			MainMenuViewController menu = Make<MainMenuViewController>("MainMenuViewController", canvas);
			GameObject root = menu.gameObject;
			Button("PlayButton", root, menu, "Play");
			Button("ProfileButton", root, menu, "Profile");
			Button("MoreGamesButton", root, menu, "MoreGames");
			menu.darkBG = Obj("darkBG", root, false);
			menu.popUp = Obj("popUp", root, false);
			Button("PlayOfflineButton", menu.popUp, menu, "PlayOffline");
			Button("PlayOnlineButton", menu.popUp, menu, "PlayOnline");
			menu.logged = Obj("logged", root, false);
			menu.userName = Label("userName", menu.logged);
			Button("CloseSessionButton", menu.logged, menu, "CloseSession");
			menu.restorePurchasesButton = Button("restorePurchasesButton", root, menu, "RestorePurchases").gameObject;
			Fill(menu);

			LoginMethodViewController login = Make<LoginMethodViewController>("LoginMethodViewController", canvas);
			GameObject loginRoot = login.gameObject;
			// Linked both ways: the login controller can reach the menu, and MenuPanels reaches
			// the login panels through menu.loginMethodViewController.
			login.mmvc = menu;
			menu.loginMethodViewController = login;
			login.loginMethodPanel = Obj("loginMethodPanel", loginRoot, false);
			login.mailInput = Make<InputField>("mailInput", login.loginMethodPanel);
			login.passInput = Make<InputField>("passInput", login.loginMethodPanel);
			Button("LoginButton", login.loginMethodPanel, login, "LoginWithEmail");
			Button("FacebookButton", login.loginMethodPanel, login, "LoginWithFB");
			Button("OpenRegisterButton", login.loginMethodPanel, login, "OpenRegisterPanel");
			Button("OpenResetPasswordButton", login.loginMethodPanel, login, "OpenResetPasswordPanel");
			login.registerPanel = Obj("registerPanel", loginRoot, false);
			login.RegMailInput = Make<InputField>("RegMailInput", login.registerPanel);
			login.RegPassInput = Make<InputField>("RegPassInput", login.registerPanel);
			login.RegRePassinput = Make<InputField>("RegRePassinput", login.registerPanel);
			login.registerButton = Button("registerButton", login.registerPanel, login, "RegisterWithEmail");
			login.successfullRegisterPanel = Obj("successfullRegisterPanel", loginRoot, false);
			// The success panel has no controller method that closes it, so its close button goes
			// through Wired.
			Localized("RegisteredCloseLabel", Wired("RegisteredCloseButton", login.successfullRegisterPanel, () => login.successfullRegisterPanel.SetActive(false)).gameObject, "Close");
			login.resetPasswordPanel = Obj("resetPasswordPanel", loginRoot, false);
			login.resetPasswordInput = Make<InputField>("resetPasswordInput", login.resetPasswordPanel);
			Button("SendResetPassButton", login.resetPasswordPanel, login, "SendResetPassEmail");
			login.errorPanel = Obj("errorPanel", loginRoot, false);
			login.errorPanelTitle = Label("errorPanelTitle", login.errorPanel);
			login.errorText = Label("errorText", login.errorPanel);
			login.rejoinMatchPanel = Obj("rejoinMatchPanel", loginRoot, false);
			Button("RejoinMatchButton", login.rejoinMatchPanel, login, "RejoinMatch");
			Button("QuitMatchButton", login.rejoinMatchPanel, login, "QuitMatch");

			AlertViewController alert = Fill(Make<AlertViewController>("AlertViewController", canvas));
			Button("AlertCloseButton", alert.panel, alert, "Close");
			// Runs only after every button it looks up by name and every panel it labels exists,
			// since it finds them with Child and through the controllers' fields.
			MenuPanels(canvas, menu);
			StorePanels(canvas);

			Achievements();
			Sound();
			Make<UnibillInitializer>("UnibillInitializer");
			Make<PublicityController>("PublicityController");
		}

		/// <summary>The sound camera with its two audio sources, and the sound manager, as every scene has them.</summary>
		private static void Sound()
		{
			// Both tags must be defined in the project's tag list, or setting them throws.
			GameObject camera = Obj("SoundCamera");
			camera.tag = "SoundCamera";
			SoundManager sound = Make<SoundManager>("SoundManager");
			sound.gameObject.tag = "SoundManager";
			// sourceAudio sits on the camera itself and sourceBackground on a child named
			// Background, so the manager gets two separate sources.
			sound.sourceAudio = camera.AddComponent<AudioSource>();
			sound.sourceBackground = Make<AudioSource>("Background", camera);
			Fill(sound, 8);
		}
	}
}
