// Stands in for BestHTTP's WebSocket (BestHTTP.WebSocket.WebSocket), over
// System.Net.WebSockets.ClientWebSocket. The address goes through UnityEngine.ServerRedirect (so
// GAME_SERVER points it at this machine); the callbacks run on the frame loop via Engine.Post.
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
	public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
	public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
	public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

	public class WebSocket
	{
		public OnWebSocketOpenDelegate OnOpen;
		public OnWebSocketMessageDelegate OnMessage;
		public OnWebSocketBinaryDelegate OnBinary;
		public OnWebSocketClosedDelegate OnClosed;
		public OnWebSocketErrorDelegate OnError;

		readonly Uri m_Uri;

		readonly ClientWebSocket m_Socket = new ClientWebSocket();
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		readonly object m_SendLock = new object();
		Task m_SendChain = Task.CompletedTask;
		int m_Finished;

		public WebSocket(Uri uri) { m_Uri = uri; }

		static Uri Redirect(Uri uri)
		{
			var url = uri.ToString();
			bool ws = url.StartsWith("ws://", StringComparison.OrdinalIgnoreCase), wss = url.StartsWith("wss://", StringComparison.OrdinalIgnoreCase);
			if (ws || wss) url = (wss ? "https" : "http") + url.Substring(url.IndexOf(':'));
			url = ServerRedirect.Resolve(url);
			if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = "ws" + url.Substring(4);
			return new Uri(url);
		}

		public void Open()
		{
			var target = Redirect(m_Uri);
			Debug.Log("WebSocket open " + target);
			Task.Run(async () =>
			{
				try
				{
					await m_Socket.ConnectAsync(target, m_Cancel.Token);
					Engine.Post(() => { if (OnOpen != null) OnOpen(this); });
					await ReceiveLoop();
				}
				catch (Exception ex) { Fail(ex); }
			});
		}

		async Task ReceiveLoop()
		{
			var buffer = new byte[16 * 1024];
			var message = new MemoryStream();
			while (true)
			{
				var seg = new ArraySegment<byte>(buffer);
				var r = await m_Socket.ReceiveAsync(seg, m_Cancel.Token);
				if (r.MessageType == WebSocketMessageType.Close)
				{
					if (m_Socket.State == WebSocketState.CloseReceived)
						await m_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
					Closed((UInt16)(r.CloseStatus ?? WebSocketCloseStatus.NormalClosure), r.CloseStatusDescription ?? string.Empty);
					return;
				}
				message.Write(buffer, 0, r.Count);
				if (!r.EndOfMessage) continue;
				var bytes = message.ToArray();
				message.SetLength(0);
				if (r.MessageType == WebSocketMessageType.Text)
				{
					var text = Encoding.UTF8.GetString(bytes);
					Engine.Post(() => { if (OnMessage != null) OnMessage(this, text); });
				}
				else Engine.Post(() => { if (OnBinary != null) OnBinary(this, bytes); });
			}
		}

		void Closed(UInt16 code, string reason)
		{
			if (Interlocked.Exchange(ref m_Finished, 1) != 0) return;
			Engine.Post(() => { if (OnClosed != null) OnClosed(this, code, reason); });
		}

		void Fail(Exception ex)
		{
			if (Interlocked.Exchange(ref m_Finished, 1) != 0) return;
			Engine.Post(() => { if (OnError != null) OnError(this, ex); });
		}

		public void Send(string message) { Enqueue(Encoding.UTF8.GetBytes(message ?? string.Empty), WebSocketMessageType.Text); }
		public void Send(byte[] data) { Enqueue(data ?? new byte[0], WebSocketMessageType.Binary); }

		// Sends go out one at a time, in call order (ClientWebSocket allows a single pending send).
		void Enqueue(byte[] data, WebSocketMessageType kind)
		{
			lock (m_SendLock)
			{
				m_SendChain = m_SendChain.ContinueWith(async _ =>
				{
					if (m_Socket.State != WebSocketState.Open) return;
					try { await m_Socket.SendAsync(new ArraySegment<byte>(data), kind, true, m_Cancel.Token); }
					catch (Exception ex) { Fail(ex); }
				}).Unwrap();
			}
		}

		public void Close()
		{
			Task.Run(async () =>
			{
				try
				{
					if (m_Socket.State == WebSocketState.Open)
					{
						await m_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Bye!", CancellationToken.None);
						return; // the receive loop reports the server's close reply
					}
				}
				catch (Exception) { }
				Closed((UInt16)WebSocketCloseStatus.NormalClosure, "Bye!");
				m_Cancel.Cancel();
			});
		}
	}
}
