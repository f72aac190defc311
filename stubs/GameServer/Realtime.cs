// Stand-in for the game's server: the realtime protocol of lobbies and matches over the web socket.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	/// <summary>
	/// All state lives in memory behind one lock. A user is in "nomansland", in a lobby room
	/// ("matchLobby_N") or in a match ("match_N").
	/// </summary>
	public class Realtime
	{
		private const string NoRoom = "nomansland";
		private const int TurnSeconds = 60;
		private const int ConfirmSeconds = 20;
		// A player whose socket closed keeps the seat this long, so the game can reconnect and resynch.
		private const int ReconnectSeconds = 60;

		private readonly object sync = new object();
		private readonly Dictionary<string, Connection> connections = new Dictionary<string, Connection>();
		// New sockets of users whose socket is still open: answered, they take over once they speak or the open one closes.
		private readonly List<Connection> waiting = new List<Connection>();
		private readonly Dictionary<string, string> places = new Dictionary<string, string>();
		private readonly List<Room> rooms = new List<Room>();
		private readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();
		private readonly Board board;
		private int lastRoom;
		private int lastMatch;
		private Timer clock;

		public Realtime(Board board)
		{
			this.board = board;
		}

		public async Task Serve(string userId, WebSocket socket)
		{
			Connection connection = new Connection(userId, socket);
			Task pump = connection.Pump();
			lock (sync)
			{
				Opened(connection);
			}
			try
			{
				await connection.Receive(text =>
				{
					lock (sync)
					{
						Handle(connection, Json.Parse(text), text);
					}
				});
			}
			finally
			{
				lock (sync)
				{
					Closed(connection);
				}
				connection.Finish();
				await pump;
			}
		}

		/// <summary>Every second: turn timers, confirmation deadlines, players gone too long.</summary>
		public void StartClock()
		{
			clock = new Timer(_ =>
			{
				lock (sync)
				{
					Tick();
				}
			}, null, 1000, 1000);
		}

		/// <summary>
		/// A socket whose client is gone (an attempt given up while connecting) may still arrive here
		/// after the live one: a new socket never displaces an open one by arriving, only by speaking.
		/// </summary>
		private void Opened(Connection connection)
		{
			string userId = connection.UserId;
			if (connections.ContainsKey(userId))
			{
				waiting.Add(connection);
			}
			else
			{
				connections[userId] = connection;
			}

			string roomId = NoRoom;
			Match match = MatchOf(userId);
			if (match != null && !match.Finished)
			{
				match.Player(userId).Away = null;
				roomId = match.Id;
			}
			connection.Send(Json.Write(new Dictionary<string, object> { { "Command", "Connected" }, { "RoomId", roomId } }));
		}

		private void Closed(Connection connection)
		{
			string userId = connection.UserId;
			if (waiting.Remove(connection) || !connections.TryGetValue(userId, out Connection current) || current != connection)
			{
				return;
			}
			Connection next = waiting.FindLast(c => c.UserId == userId);
			if (next != null)
			{
				waiting.Remove(next);
				connections[userId] = next;
				return;
			}
			connections.Remove(userId);
			Match match = MatchOf(userId);
			if (match != null)
			{
				match.Player(userId).Away = DateTime.UtcNow;
				HandBots(match);
			}
			else
			{
				Leave(userId);
			}
		}

		private void Handle(Connection connection, Dictionary<string, object> message, string text)
		{
			string userId = connection.UserId;
			if (waiting.Remove(connection))
			{
				connections[userId].Finish();
				connections[userId] = connection;
			}
			switch (message["Command"].ToString())
			{
				case "JoinRoom":
					JoinRoom(userId, message["RoomId"].ToString(), message.GetValueOrDefault("Data") as Dictionary<string, object>);
					break;
				case "GetMatchLobbyList":
					Send(userId, new Dictionary<string, object>
					{
						{ "Command", "MatchLobbyList" },
						{ "List", rooms.Select(room => (object)room.State()).ToList() },
						{ "OpenMatchesCount", matches.Values.Count(match => !match.Finished) },
					});
					break;
				case "CreateMatchLobby":
					CreateMatchLobby(userId, message);
					break;
				case "ChangeSlotType":
					ChangeSlotType(userId, Json.Int(message["SlotIdx"]), Json.Int(message["SlotType"]));
					break;
				case "StartMatch":
					Room hosted = RoomOf(userId);
					if (hosted != null && hosted.Seats[0].UserId == userId && hosted.Startable)
					{
						Start(hosted);
					}
					break;
				case "ConfirmAutomatch":
					Room confirming = RoomOf(userId);
					if (confirming != null && confirming.ConfirmBy != null)
					{
						confirming.Confirmed.Add(userId);
						if (confirming.Humans.All(seat => confirming.Confirmed.Contains(seat.UserId)))
						{
							Start(confirming);
						}
					}
					break;
				case "GameMessage":
					GameMessage(userId, message, text);
					break;
				case "Ping":
					Send(userId, new Dictionary<string, object> { { "Command", "Pong" } });
					break;
				case "Resynch":
					Resynch(userId, message["MatchId"].ToString());
					break;
			}
			// "Pong" and "HandleBotOk" need no answer.
		}

		private void JoinRoom(string userId, string roomId, Dictionary<string, object> data)
		{
			if (roomId == NoRoom)
			{
				Leave(userId);
				Send(userId, new Dictionary<string, object> { { "Command", "JoinRoomSuccess" }, { "RoomId", NoRoom } });
				return;
			}
			Room room = rooms.Find(r => r.Id == roomId);
			int slot = data == null ? -1 : Json.Int(data["Slot"]);
			if (room == null || room.ConfirmBy != null || slot < 0 || slot >= Room.SeatCount || room.Seats[slot].State != Seat.Open || Place(userId) == roomId)
			{
				Send(userId, new Dictionary<string, object> { { "Command", "JoinRoomFailed" }, { "RoomId", roomId } });
				return;
			}
			Leave(userId);
			Seat seat = room.Seats[slot];
			seat.State = Seat.Human;
			seat.UserId = userId;
			seat.Username = data["Username"].ToString();
			places[userId] = room.Id;
			Send(userId, new Dictionary<string, object> { { "Command", "JoinRoomSuccess" }, { "RoomId", room.Id } });
			SendRoomState(room);
			if (room.Full && room.Startable)
			{
				// A full room asks every member to confirm; it starts when all have.
				room.ConfirmBy = DateTime.UtcNow.AddSeconds(ConfirmSeconds);
				room.Confirmed.Clear();
				SendToRoom(room, new Dictionary<string, object> { { "Command", "AutomatchFound" }, { "RoomId", room.Id } });
			}
		}

		private void CreateMatchLobby(string userId, Dictionary<string, object> message)
		{
			Leave(userId);
			Room room = new Room("matchLobby_" + (++lastRoom), Json.Int(message["GameType"]));
			List<object> slots = (List<object>)message["Slots"];
			for (int i = 1; i < Room.SeatCount && i < slots.Count; i++)
			{
				int state = Json.Int(((Dictionary<string, object>)slots[i])["SlotState"]);
				room.Seats[i].State = state == Seat.Cpu || state == Seat.Closed ? state : Seat.Open;
			}
			Dictionary<string, object> data = (Dictionary<string, object>)message["Data"];
			room.Seats[0].State = Seat.Human;
			room.Seats[0].UserId = userId;
			room.Seats[0].Username = data["Username"].ToString();
			rooms.Add(room);
			places[userId] = room.Id;
			Send(userId, new Dictionary<string, object> { { "Command", "JoinRoomSuccess" }, { "RoomId", room.Id } });
			SendRoomState(room);
		}

		/// <summary>Only the room's creator (seat 0) changes the other seats; a human put out of a seat leaves the room.</summary>
		private void ChangeSlotType(string userId, int index, int state)
		{
			Room room = RoomOf(userId);
			if (room == null || room.Seats[0].UserId != userId || index < 1 || index >= Room.SeatCount || state == Seat.Human)
			{
				return;
			}
			Seat seat = room.Seats[index];
			string kicked = seat.State == Seat.Human ? seat.UserId : null;
			seat.State = state;
			seat.UserId = null;
			seat.Username = null;
			CancelConfirmation(room);
			SendRoomState(room);
			if (kicked != null)
			{
				places[kicked] = NoRoom;
				Send(kicked, new Dictionary<string, object> { { "Command", "UpdateMatchState" }, { "MatchState", room.State() } });
			}
		}

		/// <summary>Takes the user out of the lobby room or match they are in.</summary>
		private void Leave(string userId)
		{
			string place = Place(userId);
			places[userId] = NoRoom;
			Room room = rooms.Find(r => r.Id == place);
			if (room != null)
			{
				Seat seat = room.SeatOf(userId);
				seat.State = Seat.Open;
				seat.UserId = null;
				seat.Username = null;
				CancelConfirmation(room);
				// Seat 0 open tells the others the room is closed; they leave by themselves.
				SendRoomState(room);
				if (seat.Index == 0 || !room.Humans.Any())
				{
					rooms.Remove(room);
					foreach (Seat other in room.Humans)
					{
						places[other.UserId] = NoRoom;
					}
				}
			}
			if (matches.TryGetValue(place, out Match match))
			{
				Quit(match, match.Player(userId));
			}
		}

		private void CancelConfirmation(Room room)
		{
			if (room.ConfirmBy == null)
			{
				return;
			}
			room.ConfirmBy = null;
			room.Confirmed.Clear();
			SendToRoom(room, new Dictionary<string, object> { { "Command", "AutomatchCanceled" }, { "KeepSearching", true } });
		}

		private void Start(Room room)
		{
			rooms.Remove(room);
			List<Seat> seats = room.Seats.Where(seat => seat.State == Seat.Human || seat.State == Seat.Cpu).ToList();
			Match match = new Match("match_" + (++lastMatch), OpeningState.Build(seats, room.GameType, board), board);
			match.Timer = TurnSeconds;
			matches[match.Id] = match;
			foreach (Seat seat in room.Humans)
			{
				places[seat.UserId] = match.Id;
			}
			SendToMatch(match, new Dictionary<string, object> { { "Command", "StartMatch" }, { "MatchId", match.Id }, { "Game", match.Opening } }, null);
			HandBots(match);
		}

		private void GameMessage(string userId, Dictionary<string, object> message, string text)
		{
			Match match = MatchOf(userId);
			// An action out of the match's order (a client acting on a state it has not caught up with) is dropped.
			if (match == null || match.Player(userId).Quit || Json.Int(((Dictionary<string, object>)message["ActionData"])["ActionId"]) != match.Actions)
			{
				return;
			}
			match.Actions++;
			SendToMatch(match, text, userId);
			if (match.Apply((Dictionary<string, object>)message["ActionData"]))
			{
				NextTurn(match);
			}
		}

		/// <summary>The match's current state alone, which the game applies in place of its own.</summary>
		private void Resynch(string userId, string matchId)
		{
			Match match = MatchOf(userId);
			if (match == null || match.Id != matchId)
			{
				return;
			}
			Send(userId, new Dictionary<string, object> { { "Command", "Resynch" }, { "MatchId", match.Id }, { "Game", match.State() } });
			// The resynched game has its bots off again: the controller is told once more.
			if (match.Controller == userId)
			{
				match.HandedTo = null;
			}
			HandBots(match);
		}

		private void NextTurn(Match match)
		{
			match.Timer = TurnSeconds;
			match.HandedTo = null;
			HandBots(match);
		}

		/// <summary>A player leaves the match: the others get PlayerQuit, or GameOver when one of them is left.</summary>
		private void Quit(Match match, MatchPlayer player)
		{
			player.Quit = true;
			places[player.Id] = NoRoom;
			if (!match.Finished && !player.Lost)
			{
				bool turnPassed = match.Drop(player);
				List<MatchPlayer> alive = match.Players.Where(p => !p.Lost).ToList();
				if (alive.Count == 1)
				{
					match.Finished = true;
					MatchPlayer winner = alive[0];
					SendToMatch(match, new Dictionary<string, object>
					{
						{ "Command", "GameOver" },
						{ "Winner", winner.Id },
						{ "Loser", player.Id },
						{ "LostReason", Match.LostByDisconnect },
						{ "GameOverPoints", new Dictionary<string, object> { { "PlayerPointsArray", match.Players.Select(p => (object)new Dictionary<string, object>
							{
								{ "playerId", p.Id },
								{ "pointsGained", p == winner ? 5 + match.Players.Count - 1 : 0 },
							}).ToList() } } },
					}, null);
				}
				else
				{
					SendToMatch(match, new Dictionary<string, object> { { "Command", "PlayerQuit" }, { "Player", player.Id } }, null);
					if (turnPassed)
					{
						NextTurn(match);
					}
					HandBots(match);
				}
			}
			if (match.Players.All(p => p.Bot || p.Quit))
			{
				matches.Remove(match.Id);
			}
		}

		/// <summary>
		/// When a bot is to play, its controller (the human who ran the bots so far, while still in the match
		/// and connected; else the first such human in turn order) is told to run it, once per turn and
		/// controller. A client runs one bot at a time, so this is said again at each bot's turn. The
		/// controller is kept, since a bot left on in a former controller's client would play too.
		/// </summary>
		private void HandBots(Match match)
		{
			if (match.Finished || !match.Active.Bot)
			{
				return;
			}
			List<MatchPlayer> controllers = match.Players.Where(p => !p.Bot && !p.Quit && connections.ContainsKey(p.Id)).ToList();
			MatchPlayer controller = controllers.Find(p => p.Id == match.Controller) ?? controllers.FirstOrDefault();
			if (controller != null && match.HandedTo != controller.Id + " " + match.Active.Id)
			{
				match.Controller = controller.Id;
				match.HandedTo = controller.Id + " " + match.Active.Id;
				Send(controller.Id, new Dictionary<string, object> { { "Command", "HandleBot" }, { "ControllerId", controller.Id }, { "BotId", match.Active.Id } });
			}
		}

		private void Tick()
		{
			DateTime now = DateTime.UtcNow;
			foreach (Match match in matches.Values.ToList())
			{
				foreach (MatchPlayer player in match.Players.Where(p => !p.Quit && p.Away != null && now - p.Away > TimeSpan.FromSeconds(ReconnectSeconds)).ToList())
				{
					Quit(match, player);
				}
				if (!match.Finished)
				{
					match.Timer = Math.Max(0, match.Timer - 1);
					SendToMatch(match, new Dictionary<string, object> { { "Command", "TimerTick" }, { "Seconds", match.Timer } }, null);
				}
			}
			foreach (Room room in rooms.Where(r => r.ConfirmBy != null && now > r.ConfirmBy).ToList())
			{
				// Those who confirmed keep searching in the room; the others are taken out of it.
				room.ConfirmBy = null;
				List<Seat> late = room.Humans.Where(seat => !room.Confirmed.Contains(seat.UserId)).ToList();
				foreach (Seat seat in room.Humans)
				{
					Send(seat.UserId, new Dictionary<string, object> { { "Command", "AutomatchCanceled" }, { "KeepSearching", room.Confirmed.Contains(seat.UserId) } });
				}
				room.Confirmed.Clear();
				foreach (Seat seat in late)
				{
					Leave(seat.UserId);
				}
			}
		}

		private string Place(string userId)
		{
			return places.GetValueOrDefault(userId, NoRoom);
		}

		private Room RoomOf(string userId)
		{
			string place = Place(userId);
			return rooms.Find(room => room.Id == place);
		}

		private Match MatchOf(string userId)
		{
			return matches.GetValueOrDefault(Place(userId));
		}

		private void SendRoomState(Room room)
		{
			SendToRoom(room, new Dictionary<string, object> { { "Command", "UpdateMatchState" }, { "MatchState", room.State() } });
		}

		private void SendToRoom(Room room, Dictionary<string, object> message)
		{
			string text = Json.Write(message);
			foreach (Seat seat in room.Humans)
			{
				Send(seat.UserId, text);
			}
		}

		/// <summary>To every human still in the match, except one.</summary>
		private void SendToMatch(Match match, object message, string except)
		{
			string text = message as string ?? Json.Write(message);
			foreach (MatchPlayer player in match.Players)
			{
				if (!player.Bot && !player.Quit && player.Id != except)
				{
					Send(player.Id, text);
				}
			}
		}

		private void Send(string userId, object message)
		{
			if (connections.TryGetValue(userId, out Connection connection))
			{
				connection.Send(message as string ?? Json.Write(message));
			}
		}
	}
}
