// Stand-in for the BestHTTP library: a text web socket over ClientWebSocket, its events raised on the main loop.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.WebSocket
{
	public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
	public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
	public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
	public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

	/// <summary>Sends go out one after another in call order; a failure to connect, send or receive raises OnError.</summary>
	public class WebSocket
	{
		public OnWebSocketOpenDelegate OnOpen;
		public OnWebSocketMessageDelegate OnMessage;
		public OnWebSocketClosedDelegate OnClosed;
		public OnWebSocketErrorDelegate OnError;

		private readonly Uri uri;
		private readonly ClientWebSocket socket = new ClientWebSocket();
		private Task sending = Task.CompletedTask;

		public WebSocket(Uri uri)
		{
			this.uri = uri;
		}

		public bool IsOpen
		{
			get
			{
				return socket.State == WebSocketState.Open;
			}
		}

		public void Open()
		{
			Task.Run(Receive);
		}

		public void Send(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			Queue(() => socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None));
		}

		public void Close()
		{
			if (IsOpen)
			{
				Queue(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None));
			}
			else
			{
				// A socket still connecting is given up, as the library aborts its request.
				socket.Abort();
			}
		}

		private void Queue(Func<Task> action)
		{
			lock (socket)
			{
				sending = sending.ContinueWith(_ => action()).Unwrap();
				sending.ContinueWith(t => Engine.Post(() => OnError?.Invoke(this, t.Exception.InnerException)), TaskContinuationOptions.OnlyOnFaulted);
			}
		}

		private async Task Receive()
		{
			try
			{
				await socket.ConnectAsync(uri, CancellationToken.None);
				Engine.Post(() => OnOpen?.Invoke(this));
				byte[] buffer = new byte[8192];
				MemoryStream message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						if (socket.State == WebSocketState.CloseReceived)
						{
							Queue(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None));
						}
						UInt16 code = (UInt16)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
						Engine.Post(() => OnClosed?.Invoke(this, code, result.CloseStatusDescription));
						return;
					}
					// Binary frames are also joined and decoded as UTF-8 text for OnMessage here,
					// while BestHTTP raises OnBinary for them.
					message.Write(buffer, 0, result.Count);
					if (result.EndOfMessage)
					{
						string text = Encoding.UTF8.GetString(message.ToArray());
						message.SetLength(0);
						Engine.Post(() => OnMessage?.Invoke(this, text));
					}
				}
			}
			catch (Exception e)
			{
				Engine.Post(() => OnError?.Invoke(this, e));
			}
		}
	}
}
