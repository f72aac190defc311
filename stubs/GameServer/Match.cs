// Stand-in for the game's server: a running match and its state, followed from the relayed actions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public class MatchPlayer
	{
		public string Id;
		public bool Bot;
		public bool Lost;
		public bool Quit;
		public int Color;
		public int Objective;
		public MatchPlayer Killer;
		// When the player's socket closed, while it stays closed.
		public DateTime? Away;
		// The player's keys of Player.SaveState, from the opening state on; its nations, cards, loss and killer are kept apart.
		public Dictionary<string, object> State;
		public readonly List<int> Cards = new List<int>();

		public int Int(string key)
		{
			return State.ContainsKey(key) ? Json.Int(State[key]) : 0;
		}

		public void Add(string key, int count)
		{
			State[key] = Int(key) + count;
		}
	}

	/// <summary>
	/// Follows the match's state from the relayed actions as the game's Game, Player and actions apply
	/// them: to know whose turn it is (a bot's needs HandleBot), who was knocked out and when the match
	/// was won, and to answer Resynch with the state in the keys Game.UpdateState reads.
	/// </summary>
	public class Match
	{
		private const int ReinforcementsPhase = 1;
		private const int AttackPhase = 3;
		private const int FortifyPhase = 4;
		private const int LostKilled = 1;
		public const int LostByDisconnect = 2;
		private const int LostByObjective = 3;

		public readonly string Id;
		public readonly Dictionary<string, object> Opening;
		public readonly List<MatchPlayer> Players = new List<MatchPlayer>();
		// The actions relayed so far; the next one must carry this id.
		public int Actions;
		public int Timer;
		public bool Finished;
		// The controller and bot last sent HandleBot, this turn.
		public string HandedTo;
		// The human whose client runs the bots.
		public string Controller;

		// ObjectiveManager.checkObjectiveAchieved's goals 1 to 9: nations to hold in each continent, 0 for all of it.
		private static readonly string[] goals =
		{
			"AFRICA 0 AMENORTE 5 EUROPA 4", "AMESUR 0 EUROPA 7", "ASIA 0 AMESUR 2", "EUROPA 0 ASIA 4 AMESUR 2", "AMENORTE 0 ASIA 4 OCEANIA 2",
			"OCEANIA 2 AFRICA 2 AMESUR 2 EUROPA 3 AMENORTE 4 ASIA 3", "OCEANIA 0 AMENORTE 0 EUROPA 2", "AMESUR 0 AFRICA 0 ASIA 4", "OCEANIA 0 AFRICA 0 AMENORTE 5",
		};

		private readonly Board board;
		private readonly bool objectiveGame;
		private readonly Dictionary<int, int> troops = new Dictionary<int, int>();
		private readonly Dictionary<int, MatchPlayer> owners = new Dictionary<int, MatchPlayer>();
		private readonly Dictionary<int, int> received = new Dictionary<int, int>();
		// The deck in its order, each card in the keys of Card.SaveState.
		private List<Dictionary<string, object>> deck;
		private int currentCardIndex;
		private int turn;
		private int roundNumber;
		private int roundStart;
		private int roundType;
		private MatchPlayer lastLost;

		public Match(string id, Dictionary<string, object> opening, Board board)
		{
			Id = id;
			Opening = opening;
			this.board = board;
			objectiveGame = Json.Int(opening["gameType"]) == 1;
			foreach (Dictionary<string, object> playerHt in ((List<object>)opening["players"]).Cast<Dictionary<string, object>>())
			{
				MatchPlayer player = new MatchPlayer
				{
					Id = playerHt["playerId"].ToString(),
					Bot = Json.Int(playerHt["playerType"]) == 1,
					Color = Json.Int(playerHt["colorId"]),
					Objective = playerHt.ContainsKey("objectiveId") ? Json.Int(playerHt["objectiveId"]) : 0,
					State = new Dictionary<string, object>(playerHt),
				};
				Players.Add(player);
				foreach (object nationId in (List<object>)playerHt[OpeningState.NationsKey])
				{
					owners[Json.Int(nationId)] = player;
				}
			}
			// The map's list is in nation id order.
			List<object> nations = (List<object>)((Dictionary<string, object>)opening["map"])["nations"];
			int i = 0;
			foreach (int nationId in owners.Keys.OrderBy(n => n))
			{
				troops[nationId] = Json.Int(((Dictionary<string, object>)nations[i++])["troops"]);
				received[nationId] = 0;
			}
			deck = ((List<object>)opening["cards"]).Select(card => new Dictionary<string, object>((Dictionary<string, object>)card)).ToList();
			currentCardIndex = Json.Int(opening["currentCardIndex"]);
			turn = Json.Int(opening["playersTurnIndex"]);
			roundNumber = Json.Int(opening["roundNumber"]);
			roundStart = Json.Int(opening["roundStartPlayerIndex"]);
			roundType = Json.Int(opening["roundType"]);
		}

		public MatchPlayer Active
		{
			get
			{
				return Players[turn];
			}
		}

		public MatchPlayer Player(string id)
		{
			return Players.Find(p => p.Id == id);
		}

		/// <summary>The match as it stands, in the keys Game.SaveState, Player.SaveState, the map and the cards write.</summary>
		public Dictionary<string, object> State()
		{
			Dictionary<string, object> state = new Dictionary<string, object>(Opening);
			state["map"] = new Dictionary<string, object> { { "nations", troops.Keys.OrderBy(n => n).Select(n => (object)new Dictionary<string, object>
				{
					{ "troops", troops[n] },
					{ "troopsReceivedThisRound", received[n] },
				}).ToList() } };
			state["cards"] = deck;
			state["players"] = Players.Select(player =>
			{
				Dictionary<string, object> playerHt = new Dictionary<string, object>(player.State);
				playerHt[OpeningState.NationsKey] = owners.Keys.Where(n => owners[n] == player).OrderBy(n => n).ToList();
				playerHt["cards"] = player.Cards;
				playerHt["lost"] = player.Lost;
				if (player.Killer != null)
				{
					playerHt["killerColorId"] = player.Killer.Color;
				}
				return (object)playerHt;
			}).ToList();
			state["playersTurnIndex"] = turn;
			state["roundNumber"] = roundNumber;
			state["roundType"] = roundType;
			state["roundStartPlayerIndex"] = roundStart;
			state["currentCardIndex"] = currentCardIndex;
			state["lastActionId"] = Actions;
			if (lastLost != null)
			{
				state["lastPlayerThatLost"] = lastLost.Id;
			}
			return state;
		}

		/// <summary>Applies one relayed action; true when it ended a turn.</summary>
		public bool Apply(Dictionary<string, object> action)
		{
			MatchPlayer player = Player(action["FromUserId"].ToString());
			switch (action["ActionType"].ToString())
			{
				case "PLACE_TROOP_ACTION":
					List<object> nationIds = (List<object>)action["NationIds"];
					List<object> counts = (List<object>)action["Troops"];
					for (int i = 0; i < nationIds.Count; i++)
					{
						troops[Json.Int(nationIds[i])] += Json.Int(counts[i]);
						player.Add("reinforcements", -Json.Int(counts[i]));
					}
					break;
				case "MOVE_TROOPS_ACTION":
					troops[Json.Int(action["ToNationId"])] += Json.Int(action["Troops"]);
					troops[Json.Int(action["FromNationId"])] -= Json.Int(action["Troops"]);
					if (player.Int("phase") == FortifyPhase)
					{
						received[Json.Int(action["ToNationId"])] += Json.Int(action["Troops"]);
					}
					break;
				case "SINGLE_NATION_REINFORCEMENT_ACTION":
					troops[Json.Int(action["CardNationId"])] += 3;
					Card(action["CardNationId"])["alreadyUsed"] = true;
					player.Add("points", 1);
					break;
				case "GIVE_CARD_ACTION":
					// The game that draws the card marks it received this turn; the action carries the deck and its index.
					int cardNation = Json.Int(action["CardNationId"]);
					player.Cards.Add(cardNation);
					player.State["pickedCard"] = true;
					player.State["hasReceivedCardThisTurn"] = true;
					Card(cardNation)["heldByPlayer"] = true;
					deck = ((List<object>)action["CardNationIds"]).Select(Card).ToList();
					currentCardIndex = Json.Int(action["DeckIndex"]);
					// A card naming a nation its player holds is spent at once for 3 troops there.
					if (owners[cardNation] == player)
					{
						troops[cardNation] += 3;
						Card(cardNation)["alreadyUsed"] = true;
					}
					break;
				case "REINFORCE_AND_DELETE_CARDS_ACTION":
					player.Add("exchangesMade", 1);
					player.Add("reinforcements", Json.Int(action["Troops"]));
					foreach (object nationId in (List<object>)action["CardNationIds"])
					{
						Card(nationId)["heldByPlayer"] = false;
						player.Cards.Remove(Json.Int(nationId));
					}
					player.Add("points", 1);
					break;
				case "SET_PLAYER_PHASE_ACTION":
					player.State["phase"] = Json.Int(action["Phase"]);
					break;
				case "ATTACK_ACTION":
					Attack(player, Json.Int(action["AttackingNationId"]), Json.Int(action["DefendingNationId"]),
						Json.Int(action["AttackingLosses"]), Json.Int(action["DefendingLosses"]));
					break;
				case "END_TURN_ACTION":
					player.State["conqueredNationsInTurn"] = 0;
					player.State["phase"] = 0;
					EndTurn();
					return true;
			}
			return false;
		}

		/// <summary>A player who quit loses; as Player.SetPlayerLost does, the turn passes on when it was theirs. True when it did.</summary>
		public bool Drop(MatchPlayer player)
		{
			Lose(player, LostByDisconnect);
			if (Finished || Active != player)
			{
				return false;
			}
			EndTurn();
			return true;
		}

		private Dictionary<string, object> Card(object nationId)
		{
			return deck.Find(card => Json.Int(card["nationId"]) == Json.Int(nationId));
		}

		/// <summary>Player.SetPlayerLost: the player's cards go back to the deck.</summary>
		private void Lose(MatchPlayer player, int reason)
		{
			player.Lost = true;
			player.State["lostReason"] = reason;
			lastLost = player;
			player.Cards.ForEach(nationId => Card(nationId)["heldByPlayer"] = false);
			player.Cards.Clear();
			if (Players.Count(p => !p.Lost) <= 1)
			{
				Finished = true;
			}
		}

		/// <summary>AttackAction.ExecuteWithoutCompleting: the players' flags and counts, then the troops and the conquest.</summary>
		private void Attack(MatchPlayer attacker, int from, int to, int attackerLosses, int defenderLosses)
		{
			MatchPlayer defender = owners[to];
			owners[from].State["hasAttacked"] = true;
			defender.State["hasBeenAttacked"] = true;
			attacker.Add("troopsKilledInGame", defenderLosses);
			attacker.Add("troopsLostInGame", attackerLosses);
			attacker.State["lastAttackingNationId"] = from;
			defender.Add("troopsKilledInGame", attackerLosses);
			defender.Add("troopsLostInGame", defenderLosses);
			int attacking = troops[from];
			int defending = troops[to];
			if (attacking <= attackerLosses || defending < defenderLosses)
			{
				return;
			}
			if (defending == defenderLosses)
			{
				attacker.Add("conqueredNationsInGame", 1);
				attacker.Add("conqueredNationsInTurn", 1);
				attacker.State["lastConqueredNationId"] = to;
				defender.Add("nationsLostInGame", 1);
				troops[from] = attacking - attackerLosses - 1;
				troops[to] = 1;
				owners[to] = attacker;
				if (!owners.ContainsValue(defender))
				{
					Lose(defender, LostKilled);
					defender.Killer = attacker;
				}
				if (objectiveGame && !Finished && Achieved(attacker))
				{
					Finished = true;
					Players.Where(p => !p.Lost && p != attacker).ToList().ForEach(p => Lose(p, LostByObjective));
				}
			}
			else
			{
				troops[from] = attacking - attackerLosses;
				troops[to] = defending - defenderLosses;
			}
		}

		/// <summary>AttackAction.CheckObjectivesCompleted after a conquest: the player's objective, or 25 nations.</summary>
		private bool Achieved(MatchPlayer player)
		{
			List<BoardNation> held = board.Nations.Where(n => owners[n.NationId] == player).ToList();
			int objective = player.Objective;
			if (held.Count >= 25)
			{
				return true;
			}
			if (objective >= 10 && objective <= 15)
			{
				MatchPlayer enemy = Players.Find(p => p.Color == objective - 10);
				return enemy != null && enemy.Lost && enemy.Killer == player;
			}
			if (objective < 1 || objective > 9)
			{
				return false;
			}
			string[] goal = goals[objective - 1].Split(' ');
			for (int i = 0; i < goal.Length; i += 2)
			{
				int count = board.Nations.Count(n => n.Continent == goal[i]);
				int need = int.Parse(goal[i + 1]);
				int have = held.Count(n => n.Continent == goal[i]);
				if (need == 0 ? have != count : have < need)
				{
					return false;
				}
			}
			// Objective 2 also needs three nations outside its continents, each bordering the other two.
			List<BoardNation> outside = held.Where(n => n.Continent != "AMESUR" && n.Continent != "EUROPA").ToList();
			return objective != 2 || outside.Any(a => outside.Any(b => a.Neighbours.Contains(b.NationId)
				&& outside.Any(c => c != a && c != b && a.Neighbours.Contains(c.NationId) && b.Neighbours.Contains(c.NationId))));
		}

		/// <summary>Game.EndTurn's order of turns and rounds, skipping players who lost, and the next player's Player.StartTurn.</summary>
		private void EndTurn()
		{
			Active.State["phase"] = 0;
			// Game.CheckNeutralPlayer clears the attack flags on the last turn of a round.
			if ((turn + 1) % Players.Count == roundStart)
			{
				Players.ForEach(p => p.State["hasAttacked"] = p.State["hasBeenAttacked"] = false);
			}
			if (Finished)
			{
				return;
			}
			do
			{
				turn = (turn + 1) % Players.Count;
				if (turn == roundStart)
				{
					roundNumber = roundType == 0 ? 0 : roundNumber + 1;
					if (roundType < 3)
					{
						roundType++;
					}
					else if (Players.Count(p => !p.Lost) > 2)
					{
						do
						{
							turn = (turn + 1) % Players.Count;
						}
						while (Active.Lost);
					}
					roundStart = turn;
				}
			}
			while (Active.Lost);

			MatchPlayer player = Active;
			player.State["hasReceivedCardThisTurn"] = player.State["pickedCard"] = false;
			player.State["conqueredNationsInTurn"] = 0;
			player.State.Remove("lastAttackingNationId");
			player.State.Remove("lastConqueredNationId");
			foreach (int nationId in owners.Keys.Where(n => owners[n] == player))
			{
				received[nationId] = 0;
			}
			int owned = owners.Values.Count(p => p == player);
			player.State["reinforcements"] = roundType < 2 ? board.InitialReinforcementCount
				: roundType == 2 ? 0 : Math.Max(board.MinRoundReinforcementCount, owned / Math.Max(1, Json.Int(Opening["nationsPerReinforcementRatio"])));
			player.State["phase"] = roundType == 2 ? AttackPhase : ReinforcementsPhase;
		}
	}
}
