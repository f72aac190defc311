// Stand-in for the game's server: the opening state of a match, in the form Game.UpdateState reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	/// <summary>The board facts the server needs: each nation's id, card type, continent and neighbours, and the map's reinforcement counts.</summary>
	public class Board
	{
		public List<BoardNation> Nations = new List<BoardNation>();
		public int InitialReinforcementCount;
		public int MinRoundReinforcementCount;

		/// <summary>The host's board, the one its Map scene builds.</summary>
		public static Board FromHost()
		{
			Board board = new Board { InitialReinforcementCount = GameHost.Board.InitialReinforcementCount, MinRoundReinforcementCount = GameHost.Board.MinRoundReinforcementCount };
			foreach (var nation in GameHost.Board.Facts)
			{
				board.Nations.Add(new BoardNation { NationId = nation.Id, CardType = (int)nation.Card, Continent = nation.Continent.ToString(), Neighbours = nation.Neighbours });
			}
			return board;
		}
	}

	public class BoardNation
	{
		public int NationId;
		public int CardType;
		public string Continent;
		public int[] Neighbours;
	}

	public static class OpeningState
	{
		public const string NationsKey = "nations";

		private const int HumanPlayer = 0;
		private const int CpuPlayer = 1;
		private const int ObjectiveGame = 1;
		private const int ReinforcementsPhase = 1;

		// The offline game's bot aggressiveness by seat (GameViewController.InitOffline).
		private static readonly float[] agressiveness = { 1.0f, 0.85f, 1.1f, 0.9f, 1.2f, 0.8f };

		private static readonly Random random = new Random();

		/// <summary>
		/// Deals the game as the offline start does (GameViewController.InitOffline, Game.StartGame): a
		/// random turn order, secret objectives in the objective game, the nations one by one from the
		/// last player in turn order with one troop each, a shuffled deck of one card per nation, and
		/// the first player's turn started in the first reinforcements round. A seat's index is its
		/// player's colour; a human's id is its user id. The room's creator (the first seat) stays
		/// first in the players list, as the game's record of the match reads it; the first turn is drawn.
		/// </summary>
		public static Dictionary<string, object> Build(List<Seat> seats, int gameType, Board board)
		{
			List<Seat> order = seats.Take(1).Concat(seats.Skip(1).OrderBy(seat => random.Next())).ToList();
			int first = random.Next(order.Count);

			// Objectives 10 to 15 destroy the colour id - 10: those of absent colours, and a player's own, are never dealt.
			List<int> taken = Enumerable.Range(0, 6).Where(color => !seats.Any(seat => seat.Index == color)).Select(color => 10 + color).ToList();
			List<List<object>> owned = order.Select(seat => new List<object>()).ToList();
			List<BoardNation> free = board.Nations.ToList();
			for (int i = (first + order.Count - 1) % order.Count; free.Count > 0; i = (i + order.Count - 1) % order.Count)
			{
				BoardNation nation = free[random.Next(free.Count)];
				free.Remove(nation);
				owned[i].Add(nation.NationId);
			}

			List<object> players = new List<object>();
			for (int i = 0; i < order.Count; i++)
			{
				Seat seat = order[i];
				bool human = seat.State == Seat.Human;
				Dictionary<string, object> player = new Dictionary<string, object>
				{
					{ "playerId", human ? seat.UserId : "cpu" + seat.Index },
					{ "playerName", human ? seat.Username : "CPU " + (seat.Index + 1) },
					{ "playerType", human ? HumanPlayer : CpuPlayer },
					{ "colorId", seat.Index },
					{ "phase", i == first ? ReinforcementsPhase : 0 },
					{ "reinforcements", i == first ? board.InitialReinforcementCount : 0 },
					{ NationsKey, owned[i] },
				};
				if (!human)
				{
					player["agressiveness"] = agressiveness[seat.Index];
				}
				if (gameType == ObjectiveGame)
				{
					int objective;
					do
					{
						objective = random.Next(1, 16);
					}
					while (taken.Contains(objective) || objective == 10 + seat.Index);
					taken.Add(objective);
					player["objectiveId"] = objective;
				}
				players.Add(player);
			}

			List<object> nations = new List<object>();
			foreach (BoardNation nation in board.Nations.OrderBy(n => n.NationId))
			{
				nations.Add(new Dictionary<string, object> { { "troops", 1 }, { "troopsReceivedThisRound", 0 } });
			}
			List<object> cards = new List<object>();
			foreach (BoardNation nation in board.Nations.OrderBy(n => random.Next()))
			{
				cards.Add(new Dictionary<string, object>
				{
					{ "nationId", nation.NationId },
					{ "cardType", nation.CardType },
					{ "heldByPlayer", false },
					{ "alreadyUsed", false },
				});
			}

			return new Dictionary<string, object>
			{
				{ "map", new Dictionary<string, object> { { "nations", nations } } },
				{ "cards", cards },
				{ "players", players },
				{ "gameType", gameType },
				{ "initialTroopCountPerNation", 1 },
				{ "playersTurnIndex", first },
				{ "roundNumber", 0 },
				{ "roundType", 0 },
				{ "roundStartPlayerIndex", first },
				{ "nationsPerReinforcementRatio", 2 },
				{ "currentCardIndex", 0 },
				{ "lastActionId", 0 },
			};
		}
	}
}
