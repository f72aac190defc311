/*
 * Drives the main menu through the shell GameTest provides. Each test calls Start, feeds text
 * commands such as press, tap, key and wait to Do, and checks the screen text Do returns,
 * PlayerPrefs keys, fields of the MainMenuViewController singleton, the engine's quit flag or the
 * host log. PlayerPrefs a test needs are written before Start, so the menu opens with them.
 */
using System;
using GameHost;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	/// <summary>
	/// Looked up through the singleton on each use, so it reads the controller of the menu the
	/// current test started.
	/// </summary>
	private static LoginMethodViewController Login
	{
		get { return MainMenuViewController.Instance.loginMethodViewController; }
	}

	[Fact]
	public void MenuStartsAndOpensThePlayPopup()
	{
		Start();
		string screen = Do("press PlayButton");
		Assert.Contains("--- Menu ---", screen);
		Assert.Contains("<PlayOfflineButton>", screen);
		Assert.Contains("<PlayOnlineButton>", screen);
	}

	[Fact]
	public void CloseShutsTheTopLayerAndQuitsWhenNoneIsOpen()
	{
		Start();
		Assert.Contains("<LoginButton>", Do("press PlayButton", "press PlayOnlineButton"));
		// Escape closes only the topmost layer, the login screen. BackButton then closes the
		// reopened play popup, so with nothing open the next Escape is the one that sets the quit
		// flag.
		Assert.DoesNotContain("<LoginButton>", Do("key Escape"));
		Assert.DoesNotContain("<PlayOfflineButton>", Do("press PlayButton", "press BackButton"));
		Assert.False(Engine.QuitRequested);
		Do("key Escape");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void TabMovesFromTheTappedMailFieldToThePassword()
	{
		Start();
		// The mail field is focused by a tap rather than a button, and the 0.1 s wait runs frames
		// after Tab before focus is read.
		Do("press PlayButton", "press PlayOnlineButton", "tap mailInput", "key Tab", "wait 0.1");
		Assert.True(Login.passInput.isFocused);
	}

	[Fact]
	public void CloseGoesErrorThenRegisterThenLoginThenPopup()
	{
		Start();
		MainMenuViewController menu = MainMenuViewController.Instance;
		Do("press PlayButton");
		// The three login panels are switched on directly instead of through buttons. Each Escape
		// below must then close exactly one of them, newest first, and then the popup, with the
		// dark backdrop off and no quit at every step.
		foreach (GameObject panel in new[] { Login.loginMethodPanel, Login.registerPanel, Login.errorPanel })
		{
			panel.SetActive(true);
		}
		foreach (GameObject panel in new[] { Login.errorPanel, Login.registerPanel, Login.loginMethodPanel, menu.popUp })
		{
			Do("key Escape");
			Assert.False(panel.activeSelf);
			Assert.False(menu.darkBG.activeSelf);
			Assert.False(Engine.QuitRequested);
		}
	}

	[Theory]
	[InlineData("", false, false)]
	[InlineData("Pr", true, false)]
	[InlineData("S", true, true)]
	public void PremiumLookFollowsTheStoredFlags(string flag, bool premium, bool vip)
	{
		// The empty row stores nothing and tests the free look. Otherwise that key is stored as 1:
		// the "Pr" row expects premium alone, the "S" row premium with VIP.
		if (flag != "")
		{
			PlayerPrefs.SetInt(flag, 1);
		}
		Start();
		string screen = Do("screen");
		MainMenuViewController menu = MainMenuViewController.Instance;
		Assert.Equal(!premium, screen.Contains("FreeEditionLabel: Free edition"));
		Assert.Equal(!premium, screen.Contains("<restorePurchasesButton>"));
		Assert.Equal(vip, screen.Contains("VIPInNameLabel: VIP"));
		Assert.Equal(premium, menu.PremiumLogo.activeSelf);
		Assert.Equal(vip, menu.VIPRibbon.activeSelf);
		Assert.Equal(!premium, menu.PremiumButton.activeSelf);
	}

	[Fact]
	public void ClosingTheSessionForgetsThePlayerAndTheSubscription()
	{
		PlayerPrefs.SetString("PlayerID", "ann@example.com");
		PlayerPrefs.SetString("PlayerName", "Ann");
		PlayerPrefs.SetInt(Premium.S_FLAG, 1);
		Start();
		Assert.Contains("userName: Ann", Do("screen"));
		// S_FLAG was stored before Start only so this press can be seen removing it along with
		// PlayerID.
		string screen = Do("press CloseSessionButton");
		Assert.DoesNotContain("userName", screen);
		Assert.Contains("FreeEditionLabel", screen);
		Assert.False(PlayerPrefs.HasKey("PlayerID"));
		Assert.False(PlayerPrefs.HasKey(Premium.S_FLAG));
	}

	[Fact]
	public void DeletingAllSettingsLogsOutAndDropsPremium()
	{
		PlayerPrefs.SetString("PlayerID", "ann@example.com");
		PlayerPrefs.SetString("PlayerName", "Ann");
		PlayerPrefs.SetInt(Premium.PREMIUM_FLAG, 1);
		Start();
		string screen = Do("press DeleteAllPrefsButton");
		Assert.DoesNotContain("userName", screen);
		Assert.Contains("FreeEditionLabel", screen);
		Assert.False(PlayerPrefs.HasKey(Premium.PREMIUM_FLAG));
		Assert.False(PlayerPrefs.HasKey("PlayerName"));
	}

	[Fact]
	public void MoreGamesPanelOpensItsLinkAndCloses()
	{
		Start();
		Assert.Contains("MoreGamesTitle: More games", Do("press MoreGamesButton"));
		// The link press is checked through the OpenURL line in the host log, not on the screen.
		Do("press MoreGamesLinkButton");
		Assert.Contains("[OpenURL] https://games.example/", log.ToString());
		Assert.DoesNotContain("MoreGamesTitle", Do("press MoreGamesCloseButton"));
	}

	[Fact]
	public void TutorialOpensStepsResetsAndEnds()
	{
		Start();
		string screen = Do("press TutorialButton");
		Assert.Contains("TutorialText1", screen);
		Assert.Contains("[Analytics] Tutorial / Inicio", log.ToString());
		Assert.Contains("TutorialText2", Do("press TutorialNextButton"));
		Assert.DoesNotContain("TutorialText", Do("press TutorialCloseButton"));
		// Reopening after Close restarts at step one, so TutorialText2 must be gone. Two Next
		// presses then reach step three, and End both hides the tutorial and logs the analytics
		// end event.
		screen = Do("press TutorialButton");
		Assert.Contains("TutorialText1", screen);
		Assert.DoesNotContain("TutorialText2", screen);
		Assert.Contains("TutorialText3", Do("press TutorialNextButton", "press TutorialNextButton"));
		Assert.DoesNotContain("TutorialText", Do("press TutorialEndButton"));
		Assert.Contains("[Analytics] Tutorial / Fin", log.ToString());
	}

	[Fact]
	public void EscapeClosesTheTutorialBeforeTheMenu()
	{
		Start();
		Do("press TutorialButton", "press TutorialNextButton");
		// Escape on the tutorial's second step closes the tutorial but leaves the menu up and does
		// not quit; the reopened tutorial is back on step one.
		string screen = Do("key Escape");
		Assert.DoesNotContain("TutorialText", screen);
		Assert.Contains("<PlayButton>", screen);
		Assert.False(Engine.QuitRequested);
		Assert.Contains("TutorialText1", Do("press TutorialButton"));
	}

	[Fact]
	public void HelpButtonOpensTheFaq()
	{
		Start();
		Do("press HelpButton");
		Assert.Contains("[Support] FAQ shown", log.ToString());
	}
}
