/*
 * Plays offline games in-process. OfflineGameTest builds a game either through the options screen
 * (Play) or by handing a table straight to Data (Offline). Tests then reshape the board directly:
 * Own moves nations and their troop labels, Hand gives cards, and Turn restarts a player's turn in
 * a chosen round, before driving play with screen commands. WaitTurn and Conquer run frames until
 * the game reaches the wanted state and assert it there, so a stall fails at that point rather
 * than on a later check. Snapshot flattens owners, troops, round and active player into one
 * string, so a saved and resumed game can be compared.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.game;
using com.shephertz.app42.paas.sdk.csharp.user;
using GameHost;
using UnityEngine;
using Xunit;

/// <summary>Offline games set up from the menu and played through the Map scene's buttons and taps.</summary>
public abstract class OfflineGameTest : GameTest
{
	protected static Game TheGame
	{
		get { return Game.Instance; }
	}

	/// <summary>
	/// Returns null when no player has that name, as List.Find does; names are the ones passed to
	/// Play or stored as PlayerName.
	/// </summary>
	protected static Player Seat(string name)
	{
		return TheGame.Players.Find(p => p.playerName == name);
	}

	/// <summary>
	/// GameObject.Find matches the scene object's name, so nations are addressed by their board
	/// names. An unknown name gives null, and the GetComponent call on it then throws.
	/// </summary>
	protected static Nation Land(string name)
	{
		return GameObject.Find(name).GetComponent<Nation>();
	}


	/// <summary>Sets up a game from the menu (started unless a test started it): each seat a person's name, "computer", or null for empty.</summary>
	protected string Play(bool objectives, params string[] seats)
	{
		// Start runs only when no shell exists yet. A test that started earlier, for example to
		// hook the scene builder, keeps that setup.
		if (shell == null)
		{
			Start();
		}
		shell.Paced = false;
		Do("press PlayButton", "press PlayOfflineButton");
		if (objectives)
		{
			Do("press SecretObjectivesButton");
		}
		// Each non-null seat gets one press, and a named seat a second press before its name is
		// typed. Seats beyond the array keep whatever state the options screen opens with. Seat
		// buttons and name fields are numbered from 1.
		for (int i = 0; i < seats.Length; i++)
		{
			string seat = (i + 1).ToString();
			if (seats[i] != null)
			{
				Do("press Seat" + seat + "Button");
			}
			if (seats[i] != null && seats[i] != "computer")
			{
				Do("press Seat" + seat + "Button", "type PlayerName" + seat + " " + seats[i]);
			}
		}
		// The short wait after StartButton gives the Map scene frames to come up before its screen
		// is returned.
		return Do("press StartButton", "wait 0.1");
	}

	/// <summary>Starts a game the way the options screen hands it over, for seats no screen allows (computers only).</summary>
	protected void Offline(GameType type, params string[] seats)
	{
		Start();
		shell.Paced = false;
		// Colours are the seat indices, and a seat whose name starts with "computer" gets player
		// type 1, any other 0. For example, three computer seats give colours [0,1,2] and types
		// [1,1,1].
		ArrayList colors = new ArrayList(Enumerable.Range(0, seats.Length).ToList());
		ArrayList types = new ArrayList(seats.Select(s => s.StartsWith("computer") ? 1 : 0).ToList());
		Hashtable table = new Hashtable { { "Offline", true }, { "PlayerTypes", types }, { "PlayerNames", new ArrayList(seats) }, { "PlayerColors", colors }, { "GameType", type } };
		Data.Instance.SetOfflineAndStart(table);
		Do("wait 0.1");
	}

	/// <summary>Runs frames until it is PLAYER's turn with nothing of its own left to run.</summary>
	protected void WaitTurn(Player player)
	{
		// Bounded at 4000 steps of 0.05 s, 200 game seconds. The loop also keeps going while the
		// player's ActionQueue still holds actions, so the turn is only taken as reached once its
		// queued work has run. The assert fails the test if the bound runs out first.
		for (int i = 0; i < 4000 && (TheGame.GetActivePlayer() != player || player.ActionQueue.Count > 0); i++)
		{
			shell.Execute("wait 0.05");
		}
		Assert.Same(player, TheGame.GetActivePlayer());
	}

	/// <summary>Hands the nations to PLAYER with that many troops each.</summary>
	protected static void Own(Player player, int troops, params string[] nations)
	{
		// The nation leaves its old owner's NationsOwned before joining the new one, keeping both
		// lists consistent; a nation already held by the same player is removed and re-added, so
		// it still appears once. The child TextMesh is rewritten too, so the screen dump shows the
		// new count.
		foreach (string name in nations)
		{
			Nation nation = Land(name);
			nation.Owner.NationsOwned.Remove(nation);
			nation.Owner = player;
			player.NationsOwned.Add(nation);
			nation.Troops = troops;
			nation.GetComponentInChildren<TextMesh>().text = troops.ToString();
		}
	}

	/// <summary>Starts PLAYER's turn anew in a round of that type.</summary>
	protected static void Turn(Player player, RoundType round)
	{
		// The round is set before StartTurn, so the turn begins under that round's rules: round
		// number 2 for NORMAL_ROUND, 1 for any other type.
		TheGame.RoundType = round;
		TheGame.RoundNumber = round == RoundType.NORMAL_ROUND ? 2 : 1;
		player.StartTurn();
	}

	/// <summary>Attacks from one nation until the other is taken; returns the screen right after the first roll.</summary>
	protected string Conquer(string from, string to)
	{
		// Up to 30 attacks. If the attack button is not on screen, both nations are tapped to
		// select them. Attack is then pressed and 2.2 s pass before the owner is checked again.
		// Only the first attack's screen is kept.
		string first = null;
		Player attacker = Land(from).Owner;
		for (int i = 0; i < 30 && Land(to).Owner != attacker; i++)
		{
			if (!Do("screen").Contains("<attackButton>"))
			{
				Do("tap " + from, "tap " + to);
			}
			string screen = Do("press attackButton");
			first = first ?? screen;
			Do("wait 2.2");
		}
		Assert.Same(attacker, Land(to).Owner);
		return first;
	}

	protected static string[] AllNations
	{
		get { return TheGame.map.nations.Select(n => n.name).ToArray(); }
	}

	/// <summary>Each nation's owner and troops, the round and whose turn it is.</summary>
	protected static string Snapshot()
	{
		// Example shape: "Brazil:P1:3,Mexico:P2:1;NORMAL_ROUND;P1". Nations appear in map order,
		// and the round is the enum member's name.
		return string.Join(",", TheGame.map.nations.Select(n => n.name + ":" + n.Owner.playerName + ":" + n.Troops)) + ";" + TheGame.RoundType + ";" + TheGame.GetActivePlayer().playerName;
	}

	protected static void Hand(Player player, params string[] nations)
	{
		foreach (string nation in nations)
		{
			// The deck card is flagged as held as well as put in the hand, keeping the deck's flag
			// in line with the hand.
			Card card = TheGame.GetCardForNation(Land(nation).nationId);
			card.HeldByPlayer = true;
			player.Cards.Add(card);
		}
	}

	protected static int Count(string screen, string text)
	{
		// Escaping makes the text match literally, so brackets and dots count as written. Matches
		// do not overlap, so "aa" is found once in "aaa".
		return Regex.Matches(screen, Regex.Escape(text)).Count;
	}
}

public class OfflineGameTests : OfflineGameTest
{
	[Fact]
	public void SetUpNeedsThePlayersOfTheGameTypeAndAPersonAndKeepsLockedSeatsWithoutPremium()
	{
		Start();
		Assert.Contains("Seat4Type: empty", Do("press PlayButton", "press PlayOfflineButton", "press Seat4Button"));
		Assert.Contains("Seat1Type: computer", Do("press Seat1Button"));
		// A lone computer cannot start the game. The next presses show that Start turns on only
		// once a named person sits with another player, and turns off again when seat 1 is
		// emptied.
		Assert.Contains("<StartButton> (off)", Do("screen"));
		Assert.Contains("<StartButton> (off)", Do("press Seat2Button"));
		string screen = Do("press Seat2Button", "type PlayerName2 Ana");
		Assert.Contains("Seat2Type: person", screen);
		Assert.DoesNotContain("<StartButton> (off)", screen);
		screen = Do("press Seat1Button");
		Assert.Contains("Seat1Type: empty", screen);
		Assert.Contains("<StartButton> (off)", screen);
		Assert.DoesNotContain("<StartButton> (off)", Do("press Seat3Button"));
		// Secret objectives turn Start off again with these seats. Without a stored premium flag,
		// seat 4 shows as locked, and choosing world domination turns Start back on.
		Assert.Contains("<StartButton> (off)", Do("press SecretObjectivesButton"));
		screen = Do("press Seat4Button");
		Assert.Contains("Seat4Type: empty", screen);
		Assert.Contains("<LockedSeat4Button>", screen);
		Assert.DoesNotContain("<StartButton> (off)", Do("press WorldDominationButton"));
		Assert.Contains("--- Map ---", Do("press StartButton"));
	}

	[Fact]
	public void StartDealsNationsCardsAndObjectivesAndShowsThePersonTheirs()
	{
		PlayerPrefs.SetInt(Premium.PREMIUM_FLAG, 1);
		string screen = Play(true, "Ana", "computer", "computer", "computer");
		Assert.Equal(4, TheGame.Players.Count);
		// 15 nations over 4 players split as 4, 4, 4 and 3 in some order, hence the 3-to-4 range,
		// with one card per nation and four different objectives.
		Assert.Equal(15, TheGame.Players.Sum(p => p.NationsOwned.Count));
		Assert.All(TheGame.Players, p => Assert.InRange(p.NationsOwned.Count, 3, 4));
		Assert.Equal(15, TheGame.cardsList.Count);
		Assert.Equal(4, TheGame.Players.Select(p => p.objectiveId).Distinct().Count());
		Assert.Contains("objectiveDescription: " + ObjectiveManager.getDescription(Seat("Ana").objectiveId), screen);
		Assert.Contains("commonObjectiveText: Or hold 25 nations.", screen);
		Assert.Contains("SecretObjectiveBanner: Secret objectives game", screen);
		// One playerName line per seat in the banner.
		Assert.Equal(4, Count(screen, "playerName: "));
		Assert.Contains("playerStatus: Placing troops", screen);
		Assert.Equal(RoundType.FIRST_REINFORCEMENTS_ROUND, TheGame.RoundType);
	}

	[Fact]
	public void APersonPlacesTroopsAndContinentBonusThenAttacksMovesFortifiesAndGetsACard()
	{
		Play(false, "Ana", "computer");
		Player ana = Seat("Ana");
		WaitTurn(ana);
		// The board is rebuilt once the turn arrives. The computer takes every nation with 1
		// troop, then four go to the person with 9, so Turn starts a normal turn on a known board.
		Own(TheGame.Players.Find(p => p != ana), 1, AllNations);
		Own(ana, 9, "Brazil", "Argentina", "Congo", "Spain");
		Turn(ana, RoundType.NORMAL_ROUND);

		Assert.Contains("AvailableUnits: 3", Do("screen"));
		// Plus three times, minus once and plus once leave 3 troops on Brazil. OkButton must be
		// showing to confirm them before the continent's troops are placed.
		Assert.Contains("<OkButton>", Do("tap Brazil", "press PlusButton", "press PlusButton", "press PlusButton", "press MinusButton", "press PlusButton"));
		string screen = Do("press OkButton", "tap Argentina", "press PlusButton", "press PlusButton");
		// Trace: the 3 ordinary troops take Brazil from 9 to 12, and the 2 more placed on
		// Argentina take it from 9 to 11, leaving 0 to place.
		Assert.Contains("AvailableUnits: 0", screen);
		Do("press StatusButton");
		Assert.Equal(12, Land("Brazil").Troops);
		Assert.Equal(11, Land("Argentina").Troops);
		Assert.Equal(0, ana.Reinforcements);
		Assert.Equal(PlayerPhase.ATTACK, ana.PlayerPhase);

		screen = Conquer("Brazil", "Mexico");
		Assert.Contains("attackNation: Brazil", screen);
		Assert.Contains("defNation: Mexico", screen);
		Assert.Contains("Die: ", screen);
		// home is read after the conquest. Two Plus presses give Mexico 3, the 1 it holds once
		// taken plus the 2 added, and Brazil drops by those 2.
		int home = Land("Brazil").Troops;
		Do("press PlusButton", "press PlusButton", "press OkButton");
		Assert.Equal(3, Land("Mexico").Troops);
		Assert.Equal(home - 2, Land("Brazil").Troops);

		// Fortify moves one troop from Argentina to Brazil, and ending the phase deals one card
		// for the conquest. If that card is Argentina's own, Argentina gets 3 more, 11 - 1 + 3 =
		// 13; otherwise it stays at 10.
		Do("press StatusButton", "tap Argentina", "tap Brazil", "press PlusButton", "press OkButton");
		screen = Do("press StatusButton");
		Assert.Single(ana.Cards);
		Assert.Equal(ana.Cards[0].Nation.name == "Argentina" ? 13 : 10, Land("Argentina").Troops);
		Assert.Contains("NationName: " + ana.Cards[0].Nation.name.ToUpper(), screen);
		// Closing the card panel and waiting 1.5 s must take the turn out of the CARDS phase.
		Do("press SingleCardOkButton", "wait 1.5");
		Assert.NotEqual(PlayerPhase.CARDS, ana.PlayerPhase);
	}

	[Fact]
	public void APersonTradesASetAndGetsThreeTroopsForACardOfTheirOwnNationAndNoCardWhenAllAreHeld()
	{
		Play(false, "Ana", "computer");
		Player ana = Seat("Ana");
		WaitTurn(ana);
		Own(TheGame.Players.Find(p => p != ana), 1, AllNations);
		// Five nations with 2 troops each; of the four cards given, only Congo's matches a nation
		// the person holds.
		Own(ana, 2, "Brazil", "Congo", "Spain", "France", "China");
		Hand(ana, "Alaska", "Canada", "Mexico", "Congo");
		Turn(ana, RoundType.NORMAL_ROUND);

		string screen = Do("press CardExchangeButton", "press CardAlaska", "press CardCanada");
		Assert.Contains("<ExchangeButton> (off)", screen);
		// On the host's board Alaska and Congo are balloons, Canada a cannon and Mexico a ship.
		Assert.Contains("<ExchangeButton> (off)", Do("press CardCongo"));
		// The second Congo press deselects it, and Mexico completes a valid set. AvailableUnits 7
		// is the 3 ordinary units plus the 4 from this first exchange, and the unused Congo card
		// stays in hand.
		screen = Do("press CardCongo", "press CardMexico");
		Assert.Contains("CardsInfo: 4 troops will be added.", screen);
		Assert.Contains("AvailableUnits: 7", Do("press ExchangeButton"));
		Assert.Equal(1, ana.exchangesMade);
		Assert.Equal("Congo", ana.Cards.Single().Nation.name);

		Do("tap Spain");
		// Seven Plus presses take Spain from 2 to 9, and two StatusButton presses move past
		// placing and attacking.
		for (int i = 0; i < 7; i++)
		{
			Do("press PlusButton");
		}
		Do("press StatusButton", "press StatusButton");
		// A conquest is faked and every deck card marked held, so ending the turn deals no new
		// card. Congo still ends at 5, its 2 troops plus 3 for the held card of an owned nation,
		// while Spain stays at 9.
		ana.NumberOfConqueredNationsInTurn = 1;
		TheGame.cardsList.ForEach(c => c.HeldByPlayer = true);
		Do("press StatusButton", "wait 0.1");
		Assert.Single(ana.Cards);
		Assert.Equal(5, Land("Congo").Troops);
		Assert.Equal(9, Land("Spain").Troops);
		Do("wait 1.5");
		Assert.NotEqual(PlayerPhase.CARDS, ana.PlayerPhase);
	}

	[Fact]
	public void AGameOfComputersPlaysItselfToTheEnd()
	{
		Offline(GameType.STRATEGIC_GAME_TYPE, "computer", "computer", "computer");
		// Up to 200 waits of 10 game seconds. The winner must hold all 15 nations, and every other
		// player must be marked lost.
		for (int i = 0; i < 200 && !TheGame.Finished; i++)
		{
			Do("wait 10");
		}
		Assert.True(TheGame.Finished);
		Player winner = TheGame.winner;
		Assert.Equal(15, winner.NationsOwned.Count);
		Assert.All(TheGame.Players.Where(p => p != winner), p => Assert.True(p.Lost));
		Assert.Contains("alertMessage: The armies of general", Do("screen"));
		// Two alerts follow each other, the knock-out and then the win, before the game-over
		// screen names the winner.
		string screen = Do("press AlertOkButton");
		Assert.Contains("alertMessage: General", screen);
		Assert.Contains(winner.playerName + "</color> won.", screen);
		Assert.Contains("winnerName: " + winner.playerName, Do("press AlertOkButton"));
	}

	[Fact]
	public void KnockingEveryoneOutTellsEachLossOnceThenShowsTheStatsAndScoresThePoints()
	{
		UserService users = new ServiceAPI("k", "s").BuildUserService();
		// The player is registered with the App42 user service, and its id and name are stored
		// before the menu starts, so the finished game's score can be read back under that id.
		users.CreateUser("mail_1", "secret", "ana@example.com", new[] { "R" }, new UnityCallBackUser((u, e) => { }));
		User user = new User { userName = "mail_1" };
		new User.Profile(user).SetFirstName("Ana");
		users.CreateOrUpdateProfile(user, new UnityCallBackUser((u, e) => { }));
		PlayerPrefs.SetString("PlayerID", "mail_1");
		PlayerPrefs.SetString("PlayerName", "Ana");
		// Seat 1 is passed as null so its button is left alone; Seat still finds the player by the
		// stored name.
		Play(false, null, "computer", "computer");
		Player ana = Seat("Ana");
		WaitTurn(ana);
		Player[] others = TheGame.Players.Where(p => p != ana).ToArray();
		// Every nation goes to the person with 30 troops, then each computer gets one back with 1
		// troop, so two conquests end the game.
		Own(ana, 30, AllNations);
		Own(others[0], 1, "Mexico");
		Own(others[1], 1, "Congo");
		Turn(ana, RoundType.FIRST_ATTACK_ROUND);

		Assert.Contains("Die: ", Conquer("Brazil", "Mexico"));
		string screen = Do("screen");
		Assert.Contains("alertMessage: The armies of general", screen);
		Assert.Contains(others[0].playerName, screen);
		screen = Do("press AlertOkButton", "press OkButton");
		Assert.DoesNotContain("alertMessage", screen);
		Assert.Contains("Dead: defeated", screen);

		// Dice display is turned off in settings, so the second conquest's first screen must have
		// no Die line.
		Do("press MenuButton", "press SettingsButton", "type showDiceToggle false", "press SettingsBackButton", "press ResumeButton");
		Assert.DoesNotContain("Die: ", Conquer("Brazil", "Congo"));
		Assert.True(TheGame.Finished);
		Assert.Same(ana, TheGame.winner);
		screen = Do("screen");
		// The last conquest both knocks out a player and wins, yet the win alert must appear once.
		Assert.Equal(1, Count(screen, "alertMessage: Every enemy is defeated. You won!"));
		screen = Do("press AlertOkButton");
		Assert.DoesNotContain("alertMessage", screen);
		Assert.Contains("winnerName: Ana", screen);
		// One stats row per player; NationsWon 2 counts the two conquests.
		Assert.Equal(3, Count(screen, "StatsPlayer: "));
		Assert.Contains("NationsWon: 2", screen);
		Assert.Contains("achievementName: First victory", screen);
		Assert.Contains("--- Menu ---", Do("press GameOverCloseButton"));
		Assert.False(SavedGameExists);

		// score starts at -1, so a callback that never fires fails the equality below. Scores sums
		// every entry returned for the user, which must equal the points earned.
		double score = -1;
		new ScoreBoardService().GetScoresByUser(AccountName("gameName"), "mail_1", new Scores(s => score = s));
		Do("wait 0.1");
		Assert.True(ana.points >= 7);
		Assert.Equal(ana.points, score);
		Assert.Contains("Achievement_FirstVictory: [lit] First victory", Do("press ProfileButton", "wait 0.2"));
	}

	[Fact]
	public void MeetingTheSecretObjectiveWinsAtOnce()
	{
		PlayerPrefs.SetInt(Premium.PREMIUM_FLAG, 1);
		Play(true, "Ana", "computer", "computer", "computer");
		Player ana = Seat("Ana");
		WaitTurn(ana);
		Player[] others = TheGame.Players.Where(p => p != ana).ToArray();
		Own(ana, 30, AllNations);
		Own(others[0], 1, "Mexico");
		Own(others[1], 1, "Congo");
		Own(others[2], 1, "Japan");
		// The secret objective is set from others[0]'s colour id, and Mexico is that player's only
		// nation. Taking it must give winReason OBJECTIVE and mark every other player lost.
		ana.objectiveId = 10 + others[0].colorId;
		Turn(ana, RoundType.FIRST_ATTACK_ROUND);

		Conquer("Brazil", "Mexico");
		Assert.Same(ana, TheGame.winner);
		Assert.Equal(winReason.OBJECTIVE, TheGame.winReason);
		Assert.All(others, p => Assert.True(p.Lost));
		Assert.Contains("alertMessage: The armies of general", Do("screen"));
		string screen = Do("press AlertOkButton");
		Assert.Equal(1, Count(screen, "alertMessage: Every enemy is defeated. You won!"));
		Assert.Contains("winnerName: Ana", Do("press AlertOkButton"));
	}

	[Fact]
	public void HoldingTwentyFiveNationsWinsTheObjectiveGameOnABiggerBoard()
	{
		PlayerPrefs.SetInt(Premium.PREMIUM_FLAG, 1);
		Start();
		// Start comes first so the scene hook can be set, and Play then skips its own Start. The
		// hook builds each scene as usual and appends 13 chained isles to the Map: 15 + 13 = 28
		// nations.
		Engine.SceneBuilder = name =>
		{
			Scenes.Build(name);
			if (name == "Map")
			{
				Islands(13);
			}
		};
		Play(true, "Ana", "computer", "computer", "computer");
		Player ana = Seat("Ana");
		WaitTurn(ana);
		Player[] others = TheGame.Players.Where(p => p != ana).ToArray();
		Own(ana, 30, AllNations);
		Own(others[0], 1, "Mexico", "Canada");
		Own(others[1], 1, "Congo");
		Own(others[2], 1, "Japan");
		// The secret objective points at others[2], who keeps Japan, so it cannot be what wins. 28
		// - 4 given away = 24 nations, and one conquest reaches 25, the common objective.
		ana.objectiveId = 10 + others[2].colorId;
		Turn(ana, RoundType.FIRST_ATTACK_ROUND);
		Assert.Equal(24, ana.NationsOwned.Count);

		Conquer("Brazil", "Mexico");
		Assert.Same(ana, TheGame.winner);
		Assert.Equal(winReason.COMON_OBJECTIVE, TheGame.winReason);
		// others[0] still holds Canada, yet every player must be marked lost once the common
		// objective is met.
		Assert.False(others[0].NationsOwned.Count == 0);
		Assert.All(others, p => Assert.True(p.Lost));
		Assert.Equal(1, Count(Do("screen"), "alertMessage: Every enemy is defeated. You won!"));
	}

	/// <summary>Links a chain of COUNT more nations to Oceania's last one.</summary>
	private static void Islands(int count)
	{
		Map map = (Map)Object.FindObjectOfType(typeof(Map));
		// Each isle is linked both ways to the current tail and becomes the new tail, forming a
		// chain. Isles are numbered from 15 upward.
		Continent oceania = map.continents[5];
		Nation last = oceania.nations[oceania.nations.Count - 1];
		for (int i = 0; i < count; i++)
		{
			Nation isle = Board.Nation("Isle" + i, 15 + i, map.gameObject);
			isle.connections.Add(last);
			last.connections.Add(isle);
			oceania.nations.Add(isle);
			last = isle;
		}
	}

	[Fact]
	public void QuittingWithSaveKeepsTheGameAndPlayingOfflineResumesIt()
	{
		Play(false, "Ana", "computer");
		WaitTurn(Seat("Ana"));
		string before = Snapshot();
		// The snapshot taken on the person's turn must match after resuming, with the person still
		// human and the computer again driven by CPUPlayerController.
		Assert.Contains("--- Menu ---", Do("press ExitGameButton", "press ExitYesButton", "press SaveAndExitButton"));
		Assert.True(SavedGameExists);

		Assert.Contains("--- Map ---", Do("press PlayButton", "press PlayOfflineButton", "wait 0.1"));
		Assert.Equal(before, Snapshot());
		Player ana = Seat("Ana");
		Player computer = TheGame.Players.Find(p => p != ana);
		Assert.Equal(PlayerType.HUMAN_PLAYER_TYPE, ana.playerType);
		Assert.NotNull(computer.GetComponent<CPUPlayerController>());
		RoundType round = TheGame.RoundType;
		Do("tap " + ana.NationsOwned[0].name);
		// Every reinforcement goes on one nation before the phase ends. By the person's next turn
		// the round type must have changed, showing the resumed game advances.
		while (ana.Reinforcements > 0)
		{
			Do("press PlusButton");
		}
		Do("press StatusButton");
		WaitTurn(ana);
		Assert.NotEqual(round, TheGame.RoundType);

		// Exiting without saving removes the save, so Play Offline opens the options screen
		// instead of resuming.
		Assert.Contains("--- Menu ---", Do("press ExitGameButton", "press ExitYesButton", "press ExitWithoutSavingButton"));
		Assert.False(SavedGameExists);
		Assert.Contains("--- GameOptions ---", Do("press PlayButton", "press PlayOfflineButton"));
	}

	[Fact]
	public void ClosingTheProgramSavesAGameUntilItIsFinished()
	{
		Play(false, "Ana", "computer");
		// Closing the program mid-game leaves a save, and after a fresh Start, Play Offline
		// resumes it.
		Do("quit");
		Assert.True(SavedGameExists);

		Start();
		shell.Paced = false;
		Do("press PlayButton", "press PlayOfflineButton", "wait 0.1");
		Player ana = Seat("Ana");
		WaitTurn(ana);
		Own(ana, 30, AllNations);
		Own(TheGame.Players.Find(p => p != ana), 1, "Mexico");
		Turn(ana, RoundType.FIRST_ATTACK_ROUND);
		Conquer("Brazil", "Mexico");
		Assert.True(TheGame.Finished);
		// Winning removes the save, and quitting afterwards does not write a new one.
		Assert.False(SavedGameExists);
		Do("quit");
		Assert.False(SavedGameExists);
	}

	[Fact]
	public void TwoPeopleAtOneScreenEachSeeOnlyTheirOwnObjectiveAndCards()
	{
		PlayerPrefs.SetInt(Premium.PREMIUM_FLAG, 1);
		Play(true, "Ana", "Bob", "computer", "computer");
		Player ana = Seat("Ana");
		Player bob = Seat("Bob");
		Hand(ana, "Alaska");
		Hand(bob, "Brazil");
		// Before any person's turn, no objective is shown.
		Assert.DoesNotContain("objectiveDescription", Do("screen"));
		string cpuTurn = null;
		// Two passes, one per person. Each waits out computer turns, opens that person's objective
		// and cards, checks that only their own card appears, then places three troops and ends
		// the phase.
		for (int seen = 0; seen < 2; seen++)
		{
			for (int i = 0; i < 400 && TheGame.GetActivePlayer().playerType == PlayerType.CPU_PLAYER_TYPE; i++)
			{
				// cpuTurn keeps the first screen seen during a computer's turn. If no computer
				// played before the people, the screen after them is used, and on it the objective
				// and cards buttons must be off.
				cpuTurn = cpuTurn ?? Do("screen");
				Do("wait 0.05");
			}
			Player person = TheGame.GetActivePlayer();
			Player other = person == ana ? bob : ana;
			string screen = Do("press secretObjectiveButton");
			Assert.Contains("objectiveDescription: " + ObjectiveManager.getDescription(person.objectiveId), screen);
			screen = Do("press CloseObjectiveButton", "press cardsButton");
			Assert.Contains("<Card" + person.Cards[0].Nation.name + ">", screen);
			Assert.DoesNotContain("<Card" + other.Cards[0].Nation.name + ">", screen);
			Do("press CloseCardsButton", "tap " + person.NationsOwned[0].name, "press PlusButton", "press PlusButton", "press PlusButton", "press StatusButton");
		}
		if (TheGame.GetActivePlayer().playerType == PlayerType.CPU_PLAYER_TYPE)
		{
			cpuTurn = cpuTurn ?? Do("screen");
		}
		Assert.Contains("<secretObjectiveButton> (off)", cpuTurn);
		Assert.Contains("<cardsButton> (off)", cpuTurn);
	}

	/// <summary>
	/// Score callback for GetScoresByUser. The response is cast to the App42 game type and every
	/// score value is summed. Exceptions are ignored, so the caller's value stays as it was.
	/// </summary>
	private class Scores : App42CallBack
	{
		private readonly System.Action<double> total;

		public Scores(System.Action<double> total)
		{
			this.total = total;
		}

		public void OnSuccess(object response)
		{
			total(((com.shephertz.app42.paas.sdk.csharp.game.Game)response).GetScoreList().Sum(s => s.GetValue()));
		}

		public void OnException(System.Exception e)
		{
		}
	}
}
