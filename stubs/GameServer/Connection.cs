// Stand-in for the game's server: one user's realtime web socket, sending its frames in order.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GameServer
{
	public class Connection
	{
		public readonly string UserId;
		private readonly WebSocket socket;
		private readonly Channel<string> outgoing = Channel.CreateUnbounded<string>();

		public Connection(string userId, WebSocket socket)
		{
			UserId = userId;
			this.socket = socket;
		}

		/// <summary>Queues one text frame; safe to call under the server's lock.</summary>
		public void Send(string text)
		{
			outgoing.Writer.TryWrite(text);
		}

		/// <summary>Ends the sending after the frames already queued, then closes the socket.</summary>
		public void Finish()
		{
			outgoing.Writer.TryComplete();
		}

		/// <summary>Returns each received text frame until the socket closes.</summary>
		public async Task Receive(Action<string> received)
		{
			byte[] buffer = new byte[8192];
			MemoryStream message = new MemoryStream();
			try
			{
				while (true)
				{
					WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						return;
					}
					message.Write(buffer, 0, result.Count);
					if (result.EndOfMessage)
					{
						received(Encoding.UTF8.GetString(message.ToArray()));
						message.SetLength(0);
					}
				}
			}
			catch (WebSocketException)
			{
			}
		}

		public async Task Pump()
		{
			try
			{
				await foreach (string text in outgoing.Reader.ReadAllAsync())
				{
					await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
				}
				if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
				{
					await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
				}
			}
			catch (WebSocketException)
			{
			}
		}
	}
}
