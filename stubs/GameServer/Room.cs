// Stand-in for the game's server: a lobby room ("matchLobby_N") of six seats waiting for its match.
using System;
using System.Collections.Generic;

namespace GameServer
{
	/// <summary>One seat. State: 0 open, 1 human, 2 cpu, 3 closed. Index is the seat's place, the player's colour.</summary>
	public class Seat
	{
		public const int Open = 0;
		public const int Human = 1;
		public const int Cpu = 2;
		public const int Closed = 3;

		public int Index;
		public int State;
		public string UserId;
		public string Username;
	}

	public class Room
	{
		public const int SeatCount = 6;

		public readonly string Id;
		public readonly int GameType;
		public readonly Seat[] Seats = new Seat[SeatCount];

		// Set while the members of a full room are asked to confirm (AutomatchFound).
		public DateTime? ConfirmBy;
		public readonly HashSet<string> Confirmed = new HashSet<string>();

		public Room(string id, int gameType)
		{
			Id = id;
			GameType = gameType;
			for (int i = 0; i < SeatCount; i++)
			{
				Seats[i] = new Seat { Index = i, State = Seat.Open };
			}
		}

		public IEnumerable<Seat> Humans
		{
			get
			{
				foreach (Seat seat in Seats)
				{
					if (seat.State == Seat.Human)
					{
						yield return seat;
					}
				}
			}
		}

		public Seat SeatOf(string userId)
		{
			foreach (Seat seat in Humans)
			{
				if (seat.UserId == userId)
				{
					return seat;
				}
			}
			return null;
		}

		public bool Full
		{
			get
			{
				return Array.TrueForAll(Seats, seat => seat.State != Seat.Open);
			}
		}

		/// <summary>The objective game (type 1) needs four seats taken, the others two, as LobbyRoom's begin button.</summary>
		public bool Startable
		{
			get
			{
				return Array.FindAll(Seats, seat => seat.State == Seat.Human || seat.State == Seat.Cpu).Length >= (GameType == 1 ? 4 : 2);
			}
		}

		/// <summary>The form LobbyRoom.UpdateMatchState reads: RoomId, GameType, Slots (SlotState, Username for a human).</summary>
		public Dictionary<string, object> State()
		{
			List<object> slots = new List<object>();
			foreach (Seat seat in Seats)
			{
				Dictionary<string, object> slot = new Dictionary<string, object> { { "SlotState", seat.State } };
				if (seat.State == Seat.Human)
				{
					slot["Username"] = seat.Username;
					slot["UserId"] = seat.UserId;
				}
				slots.Add(slot);
			}
			return new Dictionary<string, object> { { "RoomId", Id }, { "GameType", GameType }, { "Slots", slots } };
		}
	}
}
