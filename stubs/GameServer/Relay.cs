// Stand-in for the game's co-op/PvP relay server: every member connected to the same path is one room;
// each message is passed on to the other members of the room.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;

namespace GameServer
{
	public partial class Server
	{
		private readonly ConcurrentDictionary<string, ConcurrentDictionary<WebSocket, byte>> m_Rooms =
			new ConcurrentDictionary<string, ConcurrentDictionary<WebSocket, byte>>();

		private async Task Relay(HttpListenerContext ctx)
		{
			var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
			var room = m_Rooms.GetOrAdd(ctx.Request.Url.AbsolutePath, _ => new ConcurrentDictionary<WebSocket, byte>());
			room[ws] = 0;
			Log("websocket open " + ctx.Request.Url.AbsolutePath);
			var buffer = new byte[64 * 1024];
			try
			{
				while (ws.State == WebSocketState.Open)
				{
					var ms = new MemoryStream();
					WebSocketReceiveResult r;
					do
					{
						r = await ws.ReceiveAsync(buffer, CancellationToken.None);
						ms.Write(buffer, 0, r.Count);
					} while (!r.EndOfMessage);
					if (r.MessageType == WebSocketMessageType.Close) break;
					foreach (var other in room.Keys)
					{
						if (other == ws || other.State != WebSocketState.Open) continue;
						lock (other) other.SendAsync(ms.ToArray(), r.MessageType, true, CancellationToken.None).Wait();
					}
				}
			}
			catch (Exception) { }
			room.TryRemove(ws, out _);
			try { await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); } catch (Exception) { }
		}
	}
}
