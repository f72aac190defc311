// Stand-in for the game's server: a running match, its messages and the little of its play the server follows.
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
	}

	/// <summary>
	/// Follows troops, owners and turns from the relayed actions as the game's Game, AttackAction and
	/// friends apply them, to know whose turn it is (a bot's needs HandleBot), who was knocked out and
	/// when the match was won.
	/// </summary>
	public class Match
	{
		public readonly string Id;
		public readonly Dictionary<string, object> Opening;
		public readonly List<MatchPlayer> Players = new List<MatchPlayer>();
		public readonly List<string> Messages = new List<string>();
		public int Timer;
		public bool Finished;
		// The controller and bot last sent HandleBot, this turn.
		public string HandedTo;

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
		private int turn;
		private int roundStart;
		private int roundType;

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
			}
			turn = Json.Int(opening["playersTurnIndex"]);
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

		/// <summary>Applies one relayed action; true when it ended a turn.</summary>
		public bool Apply(Dictionary<string, object> action)
		{
			switch (action["ActionType"].ToString())
			{
				case "PLACE_TROOP_ACTION":
					List<object> nationIds = (List<object>)action["NationIds"];
					List<object> counts = (List<object>)action["Troops"];
					for (int i = 0; i < nationIds.Count; i++)
					{
						troops[Json.Int(nationIds[i])] += Json.Int(counts[i]);
					}
					break;
				case "MOVE_TROOPS_ACTION":
					troops[Json.Int(action["ToNationId"])] += Json.Int(action["Troops"]);
					troops[Json.Int(action["FromNationId"])] -= Json.Int(action["Troops"]);
					break;
				case "SINGLE_NATION_REINFORCEMENT_ACTION":
					troops[Json.Int(action["CardNationId"])] += 3;
					break;
				case "GIVE_CARD_ACTION":
					// A card naming a nation its player holds is spent at once for 3 troops there.
					if (owners[Json.Int(action["CardNationId"])] == Player(action["FromUserId"].ToString()))
					{
						troops[Json.Int(action["CardNationId"])] += 3;
					}
					break;
				case "ATTACK_ACTION":
					Attack(Player(action["FromUserId"].ToString()), Json.Int(action["AttackingNationId"]), Json.Int(action["DefendingNationId"]),
						Json.Int(action["AttackingLosses"]), Json.Int(action["DefendingLosses"]));
					break;
				case "END_TURN_ACTION":
					EndTurn();
					return true;
			}
			return false;
		}

		/// <summary>A player who quit loses; as Player.SetPlayerLost does, the turn passes on when it was theirs. True when it did.</summary>
		public bool Drop(MatchPlayer player)
		{
			Lose(player);
			if (Finished || Active != player)
			{
				return false;
			}
			EndTurn();
			return true;
		}

		private void Lose(MatchPlayer player)
		{
			player.Lost = true;
			if (Players.Count(p => !p.Lost) <= 1)
			{
				Finished = true;
			}
		}

		private void Attack(MatchPlayer attacker, int from, int to, int attackerLosses, int defenderLosses)
		{
			int attacking = troops[from];
			int defending = troops[to];
			if (attacking <= attackerLosses || defending < defenderLosses)
			{
				return;
			}
			if (defending == defenderLosses)
			{
				troops[from] = attacking - attackerLosses - 1;
				troops[to] = 1;
				MatchPlayer defender = owners[to];
				owners[to] = attacker;
				if (!owners.ContainsValue(defender))
				{
					Lose(defender);
					defender.Killer = attacker;
				}
				if (objectiveGame && !Finished && Achieved(attacker))
				{
					Finished = true;
					Players.ForEach(p => p.Lost = p != attacker);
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

		/// <summary>Game.EndTurn's order of turns and rounds, skipping players who lost.</summary>
		private void EndTurn()
		{
			if (Finished)
			{
				return;
			}
			do
			{
				turn = (turn + 1) % Players.Count;
				if (turn == roundStart)
				{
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
		}
	}
}
