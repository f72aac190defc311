/*
 * Tests online play in three ways. End-to-end tests run this process's game and a second
 * HostProcess against the local game server: both sign in through the menu, meet in a room, and
 * play turns through PlayTurn and PlayUntil, while BoardOf strips each screen down to a board that
 * can be compared. Protocol tests push server messages into Online's private queue with Receive,
 * and read what the game sent back from the log lines Online writes when not connected. A few
 * tests speak the protocol directly through Online (Connect, Until, MatchWithBots). HostProcess
 * runs a child game fed commands on stdin, and Balancer is a small HTTP responder on a loopback
 * port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.user;
using SimpleJSON;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Online play: this test's own game is one client, a second host process signed in as another user
/// is the other, both on the game server stand-in. Then the handling of the server's messages, each
/// handed to the game as if the server had sent it.
/// </summary>
public class OnlineTests : GameTest
{
	/// <summary>
	/// Every process made by Other, so Dispose can shut each one down.
	/// </summary>
	private readonly List<HostProcess> others = new List<HostProcess>();
	// Accounts of their own, so that a match a test leaves on the server meets no other test.
	private readonly string annId = "ann_" + Guid.NewGuid().ToString("N");
	private readonly string bobId = "bob_" + Guid.NewGuid().ToString("N");

	/// <summary>
	/// Drains anything a previous test left in Online's queue, so each test starts from an empty
	/// queue.
	/// </summary>
	public OnlineTests()
	{
		while (Online.GetMessage() != null)
		{
		}
	}

	public override void Dispose()
	{
		// This client disconnects first; the extra processes are then asked to quit, and base
		// cleanup runs last.
		Online.Disconnect();
		others.ForEach(other => other.Dispose());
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
		// Besides the user and profile, a row with the user id and mail goes into the storage
		// collection whose names AccountName gives.
		JSONClass row = new JSONClass();
		row.Add("userid", userName);
		row.Add("email", name + "@example.com");
		row.Add("expiration_date", "");
		api.BuildStorageService().InsertJSONDocument(AccountName("dbName"), AccountName("collectionName"), row, new UnityCallBackStorage((d, e) => { }));
	}

	private static string[] SignIn(string name)
	{
		// Returns the commands instead of running them, so the same sequence can go to Do or to a
		// HostProcess. The final wait gives the login and the lobby time to arrive.
		return new[] { "press PlayButton", "press PlayOnlineButton", "type mailInput " + name + "@example.com", "type passInput secret", "press LoginButton", "wait 2" };
	}

	/// <summary>Ann plays here, Bob in a host process of his own with a copy of the accounts; both are in the lobby.</summary>
	private HostProcess TwoInTheLobby()
	{
		Account(annId, "ann", "secret");
		Account(bobId, "bob", "secret");
		// The second process's HTTP traffic goes through the game server's port as its proxy.
		HostProcess bob = Other(GameServerProcess.Port);
		Start();
		Assert.Contains("userName: ann", Do(SignIn("ann")));
		Assert.Contains("userName: bob", bob.Do(SignIn("bob")));
		return bob;
	}

	private HostProcess Other(int proxyPort)
	{
		// Each extra process gets its own numbered subfolder. Only app42.json is copied, so both
		// games see the accounts Account wrote.
		string folder = Path.Combine(dataFolder, "other" + others.Count);
		Directory.CreateDirectory(folder);
		File.Copy(Path.Combine(dataFolder, "app42.json"), Path.Combine(folder, "app42.json"));
		HostProcess other = new HostProcess(folder, proxyPort);
		others.Add(other);
		return other;
	}

	/// <summary>The messages with COMMAND that the game sent while not connected (Online logs each).</summary>
	private List<Hashtable> Sent(string command)
	{
		// Works only for messages sent while Online is not connected. Each logged JSON payload is
		// parsed and kept if its Command matches. TrimEnd drops a trailing carriage return, which
		// the multiline $ leaves in place.
		return Regex.Matches(log.ToString(), "^Not connected, message not sent: (.*)$", RegexOptions.Multiline)
			.Select(m => MiniJsonExtensions.hashtableFromJson(m.Groups[1].Value.TrimEnd()))
			.Where(message => (string)message["Command"] == command).ToList();
	}

	/// <summary>Hands the game a message as if the server had sent it.</summary>
	private static void Receive(string json)
	{
		((Queue<string>)typeof(Online).GetField("messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Online.Instance)).Enqueue(json);
	}

	private static string Room(int number, int gameType, params string[] seats)
	{
		// Example: Room(4, 1, OpenSeat) gives
		// {"RoomId":"matchLobby_4","GameType":1,"Slots":[{"SlotState":0}]}.
		return "{\"RoomId\":\"matchLobby_" + number + "\",\"GameType\":" + gameType + ",\"Slots\":[" + string.Join(",", seats) + "]}";
	}

	private const string OpenSeat = "{\"SlotState\":0}";
	private const string CpuSeat = "{\"SlotState\":2}";
	private const string ClosedSeat = "{\"SlotState\":3}";

	private static string Person(string name)
	{
		// A taken seat has state 1, the shown user name, and the id "id_" followed by that name.
		return "{\"SlotState\":1,\"Username\":\"" + name + "\",\"UserId\":\"id_" + name + "\"}";
	}

	/// <summary>Ann creates a world domination room (seat 2 a computer player if asked), Bob takes seat 1 from the rooms list, Ann begins.</summary>
	private HostProcess MatchOfTwo(bool bot)
	{
		HostProcess bob = TwoInTheLobby();
		Do("press CreateRoomButton");
		if (bot)
		{
			Do("press Cell2Button", "press Cell2Button");
		}
		// The creator must hold seat 0 once the room is created.
		Assert.Contains("Seat0: ann", Do("press DominationTypeButton", "press CreateButton", "wait 1.5"));
		string rooms = bob.Do("wait 1", "press SeeRoomsButton", "wait 1.5");
		// Rows in the rooms list are named Room followed by a number. The lookahead picks the row
		// whose seat 0 is the creator, and the assert prints the whole list when none matched.
		string room = Regex.Match(rooms, "Room\\d+(?=Seat0: ann)").Value;
		Assert.True(room != "", rooms);
		Assert.Contains(room + "Seat1: bob", bob.Do("press " + room + "Seat1Button", "wait 1"));
		string screen = Do("wait 0.5");
		Assert.Contains("Seat1: bob", screen);
		// The button followed straight by a line break has no " (off)" mark, so it is enabled once
		// the second player has sat.
		Assert.Contains("<BeginButton>" + Environment.NewLine, screen);
		Assert.Contains("--- Map ---", Do("press BeginButton", "wait 1.5"));
		Assert.Contains("--- Map ---", bob.Do("wait 1"));
		return bob;
	}

	/// <summary>Lets both games run for the same time; returns Bob's screen.</summary>
	private string Both(HostProcess bob, double seconds)
	{
		// The other process's wait runs on a worker thread while this process waits the same time
		// on the test thread, so both games advance together. Result blocks until the other side
		// answers.
		Task<string> there = Task.Run(() => bob.Do("wait " + seconds));
		Do("wait " + seconds);
		return there.Result;
	}

	/// <summary>The board on a screen: each nation's troops and owner, and the players' banner with the phase of the one whose turn it is.</summary>
	private static string BoardOf(string screen)
	{
		// Only the text after the last Map header counts. It keeps nation Troops and Owner lines
		// plus playerName and playerStatus, with trailing spaces trimmed so two clients' text
		// compares equal.
		screen = screen.Substring(screen.LastIndexOf("--- Map ---"));
		// A nation's highlight fades on a timer of each client's own, so it is left out.
		return string.Join("\n", Regex.Matches(screen, "^(\\w+(Troops|Owner)|playerName|playerStatus): .*$", RegexOptions.Multiline).Select(m => m.Value.Replace(" (highlighted)", "").TrimEnd()));
	}

	private static string On(string button)
	{
		// A button line that ends right after the name, with no " (off)" mark, is an enabled
		// button.
		return "<" + button + ">" + Environment.NewLine;
	}

	/// <summary>The reinforcements left to place on a screen, if it shows them.</summary>
	private static string Units(string screen)
	{
		// The last match is taken, since one command run can show several screens. Returns null
		// when none shows the count.
		return Regex.Matches(screen, "^AvailableUnits: (\\d+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).LastOrDefault();
	}

	/// <summary>
	/// Plays a phase of whichever person's turn it is, as a user who wants to win: all reinforcements on the strongest own
	/// nation that borders an enemy, a continent's on a nation of it; one attack from that nation on its weakest enemy
	/// neighbour, a conquered one taken as it is; on through the move phase; a card received looked at.
	/// </summary>
	private void PlayTurn(HostProcess bob)
	{
		Game game = Game.Instance;
		Player player = game.GetActivePlayer();
		// Nothing is done on a computer's turn, or while the active player's queued actions still
		// run.
		if (player.playerType != PlayerType.HUMAN_PLAYER_TYPE || player.ActionQueue.Count > 0)
		{
			return;
		}
		// Commands go to this process when the active player is the local account, otherwise to
		// the other process.
		Func<string[], string> act = player.playerId == annId ? (Func<string[], string>)(commands => Do(commands)) : commands => bob.Do(commands);
		Nation strongest = player.NationsOwned.Where(n => n.HasEnemyConnection()).OrderByDescending(n => n.Troops).First();
		if (player.PlayerPhase == PlayerPhase.REINFORCEMENTS || player.PlayerPhase == PlayerPhase.CONTINENT_REINFORCEMENTS)
		{
			// A continent's troops go on a nation of the continent whose turn it is: the tap that selects one.
			IEnumerable<Nation> nations = player.PlayerPhase == PlayerPhase.REINFORCEMENTS ? new[] { strongest } : player.GetOwnedContinents().Select(c => c.nations[0]);
			// Taps each candidate nation until a screen's AddToCountry line has text after the
			// colon, taking that as a selected nation, and reads how many units are left from that
			// screen. The ?? "" turns "no tap selected anything" into an empty screen, for which
			// Units gives null.
			string units = Units(nations.Select(n => act(new[] { "tap " + n.name })).FirstOrDefault(screen => !Regex.IsMatch(screen, "^AddToCountry: *$", RegexOptions.Multiline)) ?? "");
			// The other game may not have begun the turn yet.
			if (units == null)
			{
				return;
			}
			// One Plus press per unit left. OkButton confirms when it shows, otherwise
			// StatusButton ends the phase.
			string screen = act(Enumerable.Repeat("press PlusButton", int.Parse(units)).ToArray());
			act(new[] { screen.Contains(On("OkButton")) ? "press OkButton" : "press StatusButton" });
		}
		else if (player.PlayerPhase == PlayerPhase.ATTACK)
		{
			Nation enemy = strongest.connections.Where(n => n.Owner != player).OrderBy(n => n.Troops).First();
			// Attacks only from a nation with more than one troop. After 2.5 s, an enabled
			// OkButton means the enemy nation was taken, and it is confirmed with the troops as
			// placed.
			if (strongest.Troops > 1 && act(new[] { "tap " + strongest.name, "tap " + enemy.name, "press attackButton", "wait 2.5" }).Contains(On("OkButton")))
			{
				act(new[] { "press OkButton" });
			}
			act(new[] { "press StatusButton" });
		}
		else if (player.PlayerPhase == PlayerPhase.FORTIFY || act(new string[0]).Contains(On("SingleCardOkButton")))
		{
			// The FORTIFY phase is ended without moving. In any other phase, the empty command
			// list just fetches the screen, and a shown single-card panel is closed;
			// short-circuiting means that fetch only happens outside FORTIFY.
			act(new[] { player.PlayerPhase == PlayerPhase.FORTIFY ? "press StatusButton" : "press SingleCardOkButton" });
		}
	}

	[Fact]
	public void PlayingOnlineFromTheMenuOpensTheLobby()
	{
		Account(annId, "ann", "secret");
		Start();
		string screen = Do(SignIn("ann"));
		Assert.Contains("--- OnlineOptions ---", screen);
		Assert.Contains("userName: ann", screen);
		Assert.Contains("roomsAvailable: ", screen);
		Assert.Contains("roomsPlaying: ", screen);
		// Signing in connects to the lobby room, logged as a Connected message, and sets
		// Online.userId to the account id.
		Assert.Contains("{\"Command\":\"Connected\",\"RoomId\":\"nomansland\"}", log.ToString());
		Assert.Equal(annId, Online.userId);
	}

	[Fact]
	public void AnOldVersionAndAnUnreachableServerShowTheirAlerts()
	{
		// balancer is read inside the lambda only when a request arrives, by which time the using
		// statement has assigned it.
		Account(annId, "ann", "secret");
		int asked = 0;
		Balancer balancer = null;
		using (balancer = new Balancer(path => path == "/serverIP" ? "127.0.0.1:" + (++asked == 1 ? balancer.Port : 1)
			: path.StartsWith("/realtime/verifyClientVersion") ? "NeedsToUpdate" : "<html itemscope itemtype=\"http://schema.org/WebPage\">"))
		{
			// The first /serverIP answer points back at the balancer, whose version check says
			// NeedsToUpdate, giving the first alert. The second answer gives port 1, and that
			// attempt must fail with the connection alert and return to the menu.
			HostProcess ann = Other(balancer.Port);
			string screen = ann.Do(SignIn("ann"));
			Assert.Contains("message: Existe una version mas reciente de esta aplicacion", screen);
			screen = ann.Do("press AlertCloseButton", "press PlayButton", "press PlayOnlineButton", "wait 2");
			Assert.Contains("message: La conexion ha fallado", screen);
			Assert.Contains("--- Menu ---", screen);
		}
	}

	[Fact]
	public void AQuickMatchRoomStartsWhenFullAndEveryoneConfirms()
	{
		HostProcess bob = TwoInTheLobby();
		string screen = Do("press QuickMatchButton", "wait 1");
		Assert.Contains("Seat0: ann", screen);
		Assert.Contains("Seat3: Cerrado", screen);
		// The quick-match room opens with seat 3 closed, and pressing it shows the VIP-only alert.
		Assert.Contains("MiniAlert: " + Text("OnlyVIPCanUnlock"), Do("press Seat3Button"));
		screen = Do("press Seat1Button", "press Seat4Button", "wait 0.5");
		Assert.Contains("Seat4: " + Text("BotName4"), screen);
		Assert.Contains("<BeginButton> (off)", screen);

		// After the seat presses, seat 4 holds a bot and Begin stays off. The other process then
		// sees one open room and joins it through its own quick match.
		Assert.Contains("roomsAvailable: 1", bob.Do("wait 1"));
		Assert.Contains("MatchFoundText", bob.Do("press QuickMatchButton", "wait 1"));
		screen = Do("wait 0.5");
		Assert.Contains("Seat2: bob", screen);
		Assert.Contains("<BeginButton>" + Environment.NewLine, screen);
		// Kicking the joined player is VIP-only too; both players must confirm before the Map
		// opens.
		Assert.Contains("MiniAlert: " + Text("OnlyVIPCanKick"), Do("wait 2", "press Seat2Button"));
		bob.Do("press ConfirmMatchButton");
		Assert.Contains("--- Map ---", Do("press ConfirmMatchButton", "wait 2"));
		Assert.Contains("--- Map ---", bob.Do("wait 0.5"));

		// When the other process leaves, this client alerts that the player left, with their
		// colour and name, and the match keeps going.
		Assert.Contains("--- Menu ---", bob.Do("press ExitGameButton", "press ExitYesButton", "wait 1"));
		int color = Game.Instance.GetPlayerWithId(bobId).colorId;
		Assert.Contains("alertMessage: " + string.Format(Text("GeneralLeft"), ColorManager.getHexColor(color), "bob"), Do("wait 1"));
		Assert.False(Game.Instance.Finished);
	}

	[Fact]
	public void EveryActionIsAppliedOnTheOtherClientInStep()
	{
		HostProcess bob = MatchOfTwo(true);
		Func<string, string> owners = screen => string.Join("\n", BoardOf(screen).Split('\n').Where(line => line.Contains("Owner")));
		// Owners must agree right after the start. Turns are then played until a normal round
		// reaches a person's turn.
		Assert.Equal(owners(Do()), owners(bob.Do()));
		PlayUntil(bob, () => Game.Instance.RoundType == RoundType.NORMAL_ROUND && Game.Instance.GetActivePlayer().playerType != PlayerType.CPU_PLAYER_TYPE);
		// The other client applies the last actions a moment later.
		string there = Both(bob, 2);
		// Up to 8 more one-second runs are allowed for the two boards to agree.
		for (int tries = 0; tries < 8 && BoardOf(Do()) != BoardOf(there); tries++)
		{
			there = Both(bob, 1);
		}
		Assert.Equal(BoardOf(Do()), BoardOf(there));
		string received = log.ToString() + bob.All;
		// The bot's actions and attacks must appear in the combined logs, and the turn clock must
		// be running.
		Assert.Contains("\"FromUserId\":\"cpu2\"", received);
		Assert.Contains("ATTACK_ACTION", received);
		Assert.Matches("timerText: 0:\\d\\d", there);
	}

	/// <summary>Plays turns until DONE holds, for two and a half minutes at most.</summary>
	private void PlayUntil(HostProcess bob, Func<bool> done)
	{
		// Each loop plays at most one phase and then runs both games for a second. The 150 s bound
		// ends the loop without asserting, so callers check the result themselves.
		Stopwatch time = Stopwatch.StartNew();
		while (!done() && time.Elapsed.TotalSeconds < 150)
		{
			PlayTurn(bob);
			Both(bob, 1);
		}
	}

	/// <summary>Turns played until Bob's turn of a normal round begins, once a card was given for a conquest; Bob's reinforcements then.</summary>
	private int OnToBobsTurn(HostProcess bob)
	{
		Func<Player> active = () => Game.Instance.GetActivePlayer();
		// Stops once a GIVE_CARD_ACTION has appeared in either log, the round is normal, and the
		// other user is in REINFORCEMENTS with an empty queue.
		PlayUntil(bob, () => (log.ToString() + bob.All).Contains("GIVE_CARD_ACTION") && Game.Instance.RoundType == RoundType.NORMAL_ROUND && active().playerId == bobId
			&& active().PlayerPhase == PlayerPhase.REINFORCEMENTS && active().ActionQueue.Count == 0);
		string there = Both(bob, 1);
		// Then allows up to five more seconds for the other screen to show AvailableUnits.
		// int.Parse throws if it never shows.
		for (int tries = 0; tries < 5 && Units(there) == null; tries++)
		{
			there = Both(bob, 1);
		}
		return int.Parse(Units(there));
	}

	[Fact]
	public void AfterLostPingsTheGameReconnectsAndARunningMatchIsRejoined()
	{
		HostProcess bob = MatchOfTwo(false);
		// Counts log lines with the >>>>>> prefix that carry a Resynch command.
		Func<int> resynchs = () => Regex.Matches(log.ToString(), "^>>>>>> .*\"Command\":\"Resynch\"", RegexOptions.Multiline).Count;
		OnToBobsTurn(bob);
		// The game's own websocket is closed under it. Unpaced, the 16 s pass at once and the
		// label shows the first reconnect attempt.
		Online.Instance.websocket.Close();
		shell.Paced = false;
		// Bob places his reinforcements while Ann is away.
		PlayTurn(bob);
		Assert.Contains("reconnectLabel: " + Text("Reconnecting") + " (1)", Do("wait 16"));
		shell.Paced = true;
		// seen marks how far the other process's output had reached, so only what it prints
		// afterwards is searched for the local account's id.
		int seen = bob.All.Length;
		string there = Both(bob, 2);
		// Exactly one Resynch after reconnecting. It brings the boards back in line and shows the
		// reinforcements placed while this client was away.
		Assert.Equal(1, resynchs());
		Assert.Equal(BoardOf(Do()), BoardOf(there));
		Assert.Equal(0, Game.Instance.GetPlayerWithId(bobId).Reinforcements);
		// Ann's game sends nothing until Ann acts: not in Bob's turn, nor at the start of hers.
		PlayUntil(bob, () => Game.Instance.GetActivePlayer().playerId == annId);
		Assert.Contains("playerStatus: " + Text("PlacingTitle"), Both(bob, 2));
		Assert.DoesNotContain("\"FromUserId\":\"" + annId + "\"", bob.All.ToString(seen, bob.All.Length - seen));
		Assert.Equal(1, resynchs());

		int reinforcements = OnToBobsTurn(bob);
		// Second part: a full restart after Disconnect. Play Online offers to rejoin, and after
		// rejoining the board, the other player's unplaced reinforcements and a second Resynch
		// must all check out.
		Online.Disconnect();
		Start();
		string screen = Do("press PlayButton", "press PlayOnlineButton", "wait 1.5");
		Assert.Contains("RejoinMatchText: " + Text("RejoinMatchText"), screen);
		Do("press RejoinMatchButton", "wait 1");
		Assert.Equal(BoardOf(Both(bob, 1)), BoardOf(Do()));
		Assert.Equal(reinforcements, Game.Instance.GetPlayerWithId(bobId).Reinforcements);
		Assert.Equal(2, resynchs());
	}

	[Fact]
	public void WhenTheOtherPlayerLeavesTheGameIsOverAndItsResultRecorded()
	{
		HostProcess bob = MatchOfTwo(false);
		Assert.Contains("--- Menu ---", bob.Do("press ExitGameButton", "press ExitYesButton", "wait 1"));
		string screen = Do("wait 1");
		// The leaving player's colour and name fill the alert, which says this client won.
		Assert.Contains("alertMessage: " + string.Format(Text("GeneralLeftYouWon"), ColorManager.getHexColor(Game.Instance.GetPlayerWithId(bobId).colorId), "bob"), screen);
		Assert.Contains("winnerName: ann", Do("press AlertOkButton"));
		Assert.Contains("--- OnlineOptions ---", Do("press GameOverCloseButton", "wait 1"));
		// The first WG_Scoring document in the App42 data must record the local account as the
		// winning host of a two-person match.
		JsonNode result = StoreTests.App42(dataFolder)["documents"].AsArray().First(d => (string)d["collection"] == "WG_Scoring")["json"];
		Assert.Equal(annId, (string)result["username"]);
		Assert.Equal("true", (string)result["wonMatch"]);
		Assert.Equal("2", (string)result["initialHumanPlayers"]);
		Assert.Equal("true", (string)result["isHost"]);
		Assert.StartsWith("match_", (string)result["roomId"]);
	}

	/// <summary>An opening state for PLAYERS ("id:name" in turn order, cpu ids are bots): nations dealt in turn, the first to place 3.</summary>
	private static Hashtable Opening(params string[] players)
	{
		ArrayList nations = new ArrayList();
		ArrayList cards = new ArrayList();
		ArrayList seats = new ArrayList();
		// Example with two players: ids 0, 2, 4 and so on go to the first player, 1, 3, 5 and so
		// on to the second. Card types cycle through 0, 1 and 2 by id.
		int count = GameHost.Board.NationNames.Count();
		for (int id = 0; id < count; id++)
		{
			nations.Add(new Hashtable { { "troops", 1 }, { "troopsReceivedThisRound", 0 } });
			cards.Add(new Hashtable { { "nationId", id }, { "cardType", id % 3 }, { "heldByPlayer", false }, { "alreadyUsed", false } });
		}
		for (int i = 0; i < players.Length; i++)
		{
			string[] player = players[i].Split(':');
			ArrayList owned = new ArrayList();
			for (int id = i; id < count; id += players.Length)
			{
				owned.Add(id);
			}
			// Ids starting with "cpu" get player type 1. Only the first player gets phase 1 and 3
			// reinforcements, so turn order starts with them.
			seats.Add(new Hashtable { { "playerId", player[0] }, { "playerName", player[1] }, { "playerType", player[0].StartsWith("cpu") ? 1 : 0 },
				{ "colorId", i }, { "phase", i == 0 ? 1 : 0 }, { "reinforcements", i == 0 ? 3 : 0 }, { "nations", owned } });
		}
		return new Hashtable { { "map", new Hashtable { { "nations", nations } } }, { "cards", cards }, { "players", seats }, { "gameType", 2 },
			{ "initialTroopCountPerNation", 1 }, { "playersTurnIndex", 0 }, { "roundNumber", 0 }, { "roundType", 0 }, { "roundStartPlayerIndex", 0 },
			{ "nationsPerReinforcementRatio", 2 }, { "currentCardIndex", 0 }, { "lastActionId", 0 } };
	}

	/// <summary>Ann (mail_1) in the lobby gets StartMatch with the opening state: the match's map is on.</summary>
	private string StartMatch(params string[] players)
	{
		// The local client is mail_1, and it starts directly in OnlineOptions, so no sign-in runs.
		// StartMatch arrives through the same queue a server message would.
		Online.userId = "mail_1";
		Start("OnlineOptions");
		shell.Paced = false;
		Receive(new Hashtable { { "Command", "StartMatch" }, { "MatchId", "match_9" }, { "Game", Opening(players) } }.toJson());
		return Do("wait 0.2");
	}

	private static string Action(int id, string from, string type, string data = "")
	{
		// data is raw JSON appended after ActionType, so it must start with a comma.
		return "{\"Command\":\"GameMessage\",\"MatchId\":\"match_9\",\"SenderId\":\"" + from + "\",\"ActionData\":{\"ActionId\":" + id
			+ ",\"FromUserId\":\"" + from + "\",\"ActionType\":\"" + type + "\"" + data + "}}";
	}

	/// <summary>
	/// Action 0 puts 3 troops on nation 0, and action 1 ends the turn; both come from mail_2.
	/// </summary>
	private static readonly string BobPlaces = Action(0, "mail_2", "PLACE_TROOP_ACTION", ",\"NationIds\":[0],\"Troops\":[3]");
	private static readonly string BobEnds = Action(1, "mail_2", "END_TURN_ACTION");

	[Fact]
	public void TheLobbyCountsAndListsTheRoomsEverySecond()
	{
		Online.userId = "mail_1";
		Start("OnlineOptions");
		shell.Paced = false;
		string list = "{\"Command\":\"MatchLobbyList\",\"OpenMatchesCount\":3,\"List\":[" + Room(4, 1, Person("ann"), OpenSeat, CpuSeat, ClosedSeat, OpenSeat, ClosedSeat)
			+ "," + Room(7, 2, Person("bob"), Person("carl"), OpenSeat, ClosedSeat, OpenSeat, ClosedSeat) + "]}";
		Receive(list);
		string screen = Do("wait 0.1");
		// roomsAvailable counts the two listed rooms, while roomsPlaying shows OpenMatchesCount.
		Assert.Contains("roomsAvailable: 2", screen);
		Assert.Contains("roomsPlaying: 3", screen);
		Assert.Contains("GetMatchLobbyList", log.ToString());

		Receive(list);
		screen = Do("press SeeRoomsButton", "wait 0.2");
		Assert.Contains("Room4Type: Objetivos secretos", screen);
		Assert.Contains("Room4Seat2: " + Text("BotName2"), screen);
		Assert.Contains("Room7Seat1: carl", screen);
		Assert.Contains("Room7Seat2FreeText", screen);
		// The new list drops room 4 and gives room 7 a third person, and the screen must follow
		// it.
		Receive("{\"Command\":\"MatchLobbyList\",\"OpenMatchesCount\":3,\"List\":[" + Room(9, 1, OpenSeat).Replace("_9", "_") + "," + Room(7, 2, Person("bob"), Person("carl"), Person("dan"), ClosedSeat, OpenSeat, ClosedSeat) + "]}");
		screen = Do("wait 0.2");
		Assert.DoesNotContain("Room4", screen);
		Assert.Contains("Room7Seat2: dan", screen);

		Do("press Room7Seat4Button");
		Hashtable join = Sent("JoinRoom").Last();
		Assert.Equal("matchLobby_7", join["RoomId"]);
		// Numbers parsed from the logged JSON come back as doubles, hence 4.0 for seat 4.
		Assert.Equal(4.0, ((Hashtable)join["Data"])["Slot"]);
		Receive("{\"Command\":\"MatchLobbyList\",\"OpenMatchesCount\":0,\"List\":[]}");
		screen = Do("press BackButton", "wait 0.1");
		Assert.Contains("roomsAvailable: 0", screen);
		Assert.Contains("<SeeRoomsButton> (off)", screen);
		// Backing out to the menu must send a JoinRoom for the lobby room, nomansland.
		Assert.Contains("--- Menu ---", Do("press BackButton", "wait 0.1"));
		Assert.Equal("nomansland", Sent("JoinRoom").Last()["RoomId"]);
	}

	[Fact]
	public void TheRoomSetUpKeepsItsClosingLimitsAndSendsTheSeats()
	{
		Start("OnlineOptions");
		shell.Paced = false;
		string screen = Do("press CreateRoomButton");
		Assert.Contains("Cell3: Cerrado", screen);
		Assert.Contains("ObjectiveTypeOnText: chosen", screen);
		Assert.Contains("Cell1: Nuevo jugador", Do("press Cell1Button", "press Cell1Button", "press Cell1Button"));
		// Three presses on cell 1 bring it back round to the new-player state, and blockedUsers
		// counts 2.
		Assert.Equal(2, CreateRoomViewController.Instance.blockedUsers);
		Do("press DominationTypeButton", "press Cell2Button", "press Cell2Button", "press Cell4Button", "press Cell4Button");
		Assert.Contains("Cell4: Cerrado", Do("press Cell4Button"));
		Assert.Contains("Cell3: Nuevo jugador", Do("press Cell3Button"));
		Do("press CreateButton");
		Hashtable create = Sent("CreateMatchLobby").Single();
		Assert.Equal(2.0, create["GameType"]);
		// Slot states are compared as doubles in seat order: cells 0 and 1 open, cell 2 a
		// computer, cells 3 to 5 closed, matching OpenSeat, CpuSeat and ClosedSeat.
		Assert.Equal(new object[] { 0.0, 0.0, 2.0, 3.0, 3.0, 3.0 }, ((ArrayList)create["Slots"]).Cast<Hashtable>().Select(slot => slot["SlotState"]));
	}

	[Fact]
	public void ACanceledQuickMatchAndAClosedRoomShowTheirAlerts()
	{
		Start("OnlineOptions");
		shell.Paced = false;
		Receive("{\"Command\":\"AutomatchCanceled\",\"KeepSearching\":true}");
		string screen = Do("wait 0.1");
		// KeepSearching true leaves the searching view up; false shows the removed-from-queue
		// alert instead.
		Assert.Contains("SearchingText", screen);
		Assert.DoesNotContain("MatchFoundText", screen);
		Receive("{\"Command\":\"AutomatchCanceled\",\"KeepSearching\":false}");
		Assert.Contains("AlertMessage: Se le ha removido de la cola", Do("wait 0.1"));
		Receive("{\"Command\":\"JoinRoomSuccess\",\"RoomId\":\"nomansland\"}");
		Assert.DoesNotContain("SearchingText", Do("press AlertCloseButton", "wait 0.1"));
		// After JoinRoomSuccess for the lobby room, the alert closes with no search showing, and
		// only one JoinRoom has been sent so far.
		Assert.Single(Sent("JoinRoom"));

		Receive("{\"Command\":\"UpdateMatchState\",\"MatchState\":" + Room(3, 1, OpenSeat, Person("ann"), CpuSeat, ClosedSeat, OpenSeat, ClosedSeat) + "}");
		// An UpdateMatchState for a room shows the closed-match alert and sends a second JoinRoom.
		Assert.Contains("AlertMessage: " + Text("MatchClosed"), Do("wait 0.1"));
		Assert.Equal(2, Sent("JoinRoom").Count);
	}

	[Fact]
	public void GameMessagesApplyInOrderAndAGapAsksForAResynch()
	{
		string screen = StartMatch("mail_2:bob", "mail_1:ann");
		Assert.Contains("--- Map ---", screen);
		// Alaska belongs to the first player listed, so nation 0 is Alaska here; 1 troop plus the
		// 3 placed gives 4.
		Assert.Contains("AlaskaOwner: bob", screen);
		Receive(BobPlaces);
		Receive(BobEnds);
		screen = Do("wait 1");
		Assert.Contains("AlaskaTroops: 4", screen);
		Assert.Equal("mail_1", Game.Instance.GetActivePlayer().playerId);

		// Ids 0 and 1 were applied, so 5 leaves a gap. The game must send one Resynch and apply
		// neither 5 nor the following 2, which is why the active player does not change.
		Receive(Action(5, "mail_2", "END_TURN_ACTION"));
		Receive(Action(2, "mail_1", "END_TURN_ACTION"));
		Do("wait 0.2");
		Assert.Equal("match_9", Sent("Resynch").Single()["MatchId"]);
		Assert.Equal("mail_1", Game.Instance.GetActivePlayer().playerId);
		// The Resynch reply carries the opening state again: Alaska back to 1 troop and the first
		// player active, after which action 0 applies once more.
		Receive(new Hashtable { { "Command", "Resynch" }, { "MatchId", "match_9" }, { "Game", Opening("mail_2:bob", "mail_1:ann") } }.toJson());
		Assert.Contains("AlaskaTroops: 1", Do("wait 0.2"));
		Assert.Equal("mail_2", Game.Instance.GetActivePlayer().playerId);
		Receive(BobPlaces);
		Assert.Contains("AlaskaTroops: 4", Do("wait 1"));
	}

	[Fact]
	public void TimerTicksSetTheTurnClockThatRunsDownBetweenThem()
	{
		StartMatch("mail_1:ann", "mail_2:bob");
		Receive("{\"Command\":\"TimerTick\",\"Seconds\":30}");
		Assert.Contains("timerText: 0:30", Do("wait 0.1"));
		// The clock runs down locally between ticks, 30 minus 3 seconds giving 0:27, and a new
		// tick resets it.
		Assert.Contains("timerText: 0:27", Do("wait 3"));
		Receive("{\"Command\":\"TimerTick\",\"Seconds\":25}");
		Assert.Contains("timerText: 0:25", Do("wait 0.1"));
	}

	[Fact]
	public void OnlyTheBotHandedToThisClientPlaysAndNotTheTurnsAResynchReplays()
	{
		StartMatch("mail_1:ann", "cpu1:CPU 2", "cpu2:CPU 3");
		CPUPlayerController first = Game.Instance.GetPlayerWithId("cpu1").GetComponent<CPUPlayerController>();
		CPUPlayerController second = Game.Instance.GetPlayerWithId("cpu2").GetComponent<CPUPlayerController>();
		// Both bots start disabled. A HandleBot naming this client enables only that bot and is
		// answered with HandleBotOk.
		Assert.False(first.enabled || second.enabled);
		Receive("{\"Command\":\"HandleBot\",\"ControllerId\":\"mail_1\",\"BotId\":\"cpu2\"}");
		Do("wait 0.1");
		Assert.True(second.enabled && !first.enabled);
		Assert.Single(Sent("HandleBotOk"));
		Receive(new Hashtable { { "Command", "Resynch" }, { "MatchId", "match_9" }, { "Game", Opening("mail_1:ann", "cpu1:CPU 2", "cpu2:CPU 3") } }.toJson());
		Do("wait 0.1");
		// A Resynch disables the handed bot again. Afterwards, a HandleBot for this client is
		// still answered, two HandleBotOk in all, but enables nothing, and one naming another
		// controller changes nothing.
		Assert.False(second.enabled);
		Receive("{\"Command\":\"HandleBot\",\"ControllerId\":\"mail_1\",\"BotId\":\"cpu2\"}");
		Receive("{\"Command\":\"HandleBot\",\"ControllerId\":\"mail_2\",\"BotId\":\"cpu1\"}");
		Do("wait 0.2");
		Assert.False(first.enabled || second.enabled);
		Assert.Equal(2, Sent("HandleBotOk").Count);
	}

	[Fact]
	public void APlayerWhoQuitsIsShownLostAndTheirTurnPasses()
	{
		StartMatch("mail_2:bob", "mail_1:ann", "mail_3:carl");
		Receive("{\"Command\":\"PlayerQuit\",\"Player\":\"mail_2\"}");
		string screen = Do("wait 0.2");
		// The player who quit was first in turn order with colour 0, so the turn passes to the
		// next player and the game continues.
		Assert.Contains("alertMessage: " + string.Format(Text("GeneralLeft"), ColorManager.getHexColor(0), "bob"), screen);
		Assert.True(Game.Instance.GetPlayerWithId("mail_2").Lost);
		Assert.False(Game.Instance.Finished);
		Assert.Equal("mail_1", Game.Instance.GetActivePlayer().playerId);
	}

	[Fact]
	public void AReconnectionToAMatchThatEndedSaysSoAndLeaves()
	{
		StartMatch("mail_1:ann", "mail_2:bob");
		// Until now no connection existed. Pointing ServerIP at the game server lets the reconnect
		// reach it after the pings, which are counted from the not-connected log lines.
		Online.ServerIP = "127.0.0.1:" + GameServerProcess.Port;
		Assert.Contains("reconnectLabel: " + Text("Reconnecting") + " (1)", Do("wait 16"));
		Assert.Equal(5, Sent("Ping").Count);
		shell.Paced = true;
		// Paced again, the reconnect finds the match over and shows the game-over alert before
		// returning to the lobby.
		Assert.Contains("alertMessage: " + Text("GameAlreadyOver"), Do("wait 1"));
		Assert.Contains("--- OnlineOptions ---", Do("press AlertOkButton", "wait 1"));
	}

	[Fact]
	public void ASocketThatCannotOpenQueuesConnectFailed()
	{
		Online.ServerIP = "127.0.0.1:1";
		Online.Connect();
		string message = null;
		// Polls frames for up to 100 rounds of 20 ms for the queued failure message.
		for (int i = 0; i < 100 && message == null; i++)
		{
			Thread.Sleep(20);
			Engine.Frame(0.05f);
			message = Online.GetMessage();
		}
		Assert.Equal("{\"Command\":\"ConnectFailed\"}", message);
	}

	/// <summary>Ann on the game server by the game's connection alone, no scene: the test speaks the protocol itself.</summary>
	private void Connect()
	{
		Online.userId = annId;
		Online.ServerIP = "127.0.0.1:" + GameServerProcess.Port;
		Online.Connect();
		Until("Connected");
	}

	/// <summary>The messages from the server up to the first with COMMAND.</summary>
	private static List<Hashtable> Until(string command)
	{
		List<Hashtable> messages = new List<Hashtable>();
		Stopwatch time = Stopwatch.StartNew();
		// Collects every message until the last one has the wanted command, or 10 s pass; on
		// timeout it returns what it has, so callers' Last() sees whatever came last. Each poll
		// runs an engine frame and sleeps briefly when the queue is empty.
		while (time.Elapsed.TotalSeconds < 10 && (messages.Count == 0 || (string)messages.Last()["Command"] != command))
		{
			Engine.Frame(0.02f);
			string text = Online.GetMessage();
			if (text != null)
			{
				messages.Add(text.hashtableFromJson());
			}
			else
			{
				Thread.Sleep(10);
			}
		}
		return messages;
	}

	/// <summary>Ann creates a world domination room with CPUS computer players and starts it: the match's opening state.</summary>
	private static Hashtable MatchWithBots(int cpus)
	{
		// Slot 0 is the creator, state 1. Slots 1 to cpus are computers (2) and the rest closed
		// (3), six in all; cpus 1 gives [1,2,3,3,3,3].
		ArrayList slots = new ArrayList { new Hashtable { { "SlotState", 1 } } };
		for (int i = 1; i < 6; i++)
		{
			slots.Add(new Hashtable { { "SlotState", i <= cpus ? 2 : 3 } });
		}
		Online.Send(new Hashtable { { "Command", "CreateMatchLobby" }, { "GameType", 2 }, { "Slots", slots }, { "Data", new Hashtable { { "Username", "ann" } } } });
		Online.Send(new Hashtable { { "Command", "StartMatch" } });
		return (Hashtable)Until("StartMatch").Last()["Game"];
	}

	[Fact]
	public async Task ASocketWhoseClientIsGoneLeavesTheOpenOneLive()
	{
		Connect();
		// A second socket for the same user connects, reads its first message and is disposed. A
		// Ping on the game's own socket must still get a Pong.
		using (ClientWebSocket gone = new ClientWebSocket())
		{
			await gone.ConnectAsync(new Uri("ws://" + Online.ServerIP + "/realtime?userId=" + annId), CancellationToken.None);
			// Answered Connected, then given up by its client.
			await gone.ReceiveAsync(new ArraySegment<byte>(new byte[1024]), CancellationToken.None);
		}
		Online.Send(new Hashtable { { "Command", "Ping" } });
		Assert.Equal("Pong", Until("Pong").Last()["Command"]);
	}

	[Fact]
	public void TheServerCountsTheTroopsACardOfAnOwnNationGives()
	{
		Connect();
		ArrayList players = (ArrayList)MatchWithBots(1)["players"];
		// Nation ids in the opening state come back as doubles and are cast to int.
		Func<string, List<int>> nations = id => ((ArrayList)players.Cast<Hashtable>().First(p => (string)p["playerId"] == id)["nations"]).Cast<double>().Select(n => (int)n).ToList();
		// One Ping and Pong round before acting makes sure the server has dealt with the match
		// start.
		Online.Send(new Hashtable { { "Command", "Ping" } });
		Until("Pong");
		int actionId = 0;
		Action<string, Hashtable> act = (type, data) =>
		{
			data["ActionId"] = actionId++;
			data["FromUserId"] = annId;
			data["ActionType"] = type;
			Online.Send(new Hashtable { { "Command", "GameMessage" }, { "ActionData", data } });
		};
		// 3 more troops on one of Ann's nations take the bot's first nation; the bot's others fall in a chain.
		int from = nations(annId)[0];
		act("GIVE_CARD_ACTION", new Hashtable { { "CardNationId", from }, { "DeckIndex", 1 }, { "CardNationIds", Enumerable.Range(0, GameHost.Board.NationNames.Count()).ToArray() } });
		// The first attack loses 2 attackers and later ones none, and each defender loses 1. Each
		// taken nation then attacks the bot's next one.
		int losses = 2;
		foreach (int nation in nations("cpu1"))
		{
			act("ATTACK_ACTION", new Hashtable { { "AttackingNationId", from }, { "DefendingNationId", nation }, { "AttackingLosses", losses }, { "DefendingLosses", 1 } });
			from = nation;
			losses = 0;
		}
		// Two turn ends follow. The final Ping bounds the messages searched for HandleBot.
		act("END_TURN_ACTION", new Hashtable());
		act("END_TURN_ACTION", new Hashtable());
		Online.Send(new Hashtable { { "Command", "Ping" } });
		// The bot was knocked out: the match is over and no turn of it is handed out.
		Assert.DoesNotContain(Until("Pong"), message => (string)message["Command"] == "HandleBot");
	}

	[Fact]
	public void TheRoomsCreatorIsFirstInTheMatchsPlayers()
	{
		Connect();
		// Checked over eight matches with five bots each, since an order that varied between
		// matches could pass once by chance.
		for (int i = 0; i < 8; i++)
		{
			Assert.Equal(annId, ((Hashtable)((ArrayList)MatchWithBots(5)["players"])[0])["playerId"]);
		}
	}
}

/// <summary>Another copy of the game: the host program in its own process, data folder and proxy setting, fed commands on its input.</summary>
public sealed class HostProcess : IDisposable
{
	private readonly Process process;
	/// <summary>
	/// calls numbers each Do so its end marker is unique. read is the offset in All already
	/// returned, so each Do returns only output printed after the previous marker.
	/// </summary>
	private int calls;
	private int read;

	/// <summary>Everything the program printed.</summary>
	public readonly StringBuilder All = new StringBuilder();

	public HostProcess(string folder, int proxyPort)
	{
		// Runs Host.dll from the test binaries' folder under dotnet, with stdin and stdout
		// redirected. GAME_DATA_DIR gives the process its own folder, and http_proxy routes its
		// HTTP through the given port, with loopback excluded.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
		};
		start.Environment["GAME_DATA_DIR"] = folder;
		start.Environment["http_proxy"] = "http://127.0.0.1:" + proxyPort;
		start.Environment["no_proxy"] = "127.0.0.1,localhost";
		process = Process.Start(start);
		// Output lines arrive on another thread, so appends and the reads in Do share the lock on
		// All.
		process.OutputDataReceived += (sender, line) =>
		{
			lock (All)
			{
				All.AppendLine(line.Data);
			}
		};
		process.BeginOutputReadLine();
	}

	/// <summary>Runs the commands and a `screen`; returns what the program printed meanwhile.</summary>
	public string Do(params string[] commands)
	{
		// The commands, a screen command and done followed by the counter are written as one
		// block. The wait ends when the marker naming that done command appears after read.
		string mark = "? unknown command done" + (++calls);
		process.StandardInput.WriteLine(string.Join("\n", commands.Append("screen").Append("done" + calls)));
		Stopwatch waited = Stopwatch.StartNew();
		while (waited.Elapsed.TotalSeconds < 60)
		{
			lock (All)
			{
				string text = All.ToString(read, All.Length - read);
				int end = text.IndexOf(mark);
				if (end >= 0)
				{
					// read moves past the marker, and the text before it is returned. After 60 s
					// without it, a TimeoutException is thrown.
					read += end + mark.Length;
					return text.Substring(0, end);
				}
			}
			Thread.Sleep(20);
		}
		throw new TimeoutException("the other game did not answer");
	}

	public void Dispose()
	{
		// Asks the program to quit, then kills it if it has not exited within 5 s.
		process.StandardInput.WriteLine("quit");
		if (!process.WaitForExit(5000))
		{
			process.Kill();
		}
	}
}

/// <summary>A stand-in balancer on its own port for a process that is pointed at it: answers each request's path with ANSWER.</summary>
public sealed class Balancer : IDisposable
{
	/// <summary>
	/// Port 0 lets the system pick a free loopback port, which Port reads back.
	/// </summary>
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
					// One request per connection. The target is resolved against a placeholder
					// base, so absolute and path-only targets both yield PathAndQuery; the header
					// lines are then skipped up to the blank line.
					string path = new Uri(new Uri("http://any/"), reader.ReadLine().Split(' ')[1]).PathAndQuery;
					while (!string.IsNullOrEmpty(reader.ReadLine()))
					{
					}
					byte[] body = Encoding.UTF8.GetBytes(answer(path));
					// A 200 with Content-Length and Connection: close, after which the client is
					// disposed.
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
