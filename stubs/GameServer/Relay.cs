// Stand-in for the game's co-op/PvP relay server. Each text packet is JSON with its sender's token "f"
// ("room:user"), its target "t" and its type "c": REGISTER (1) and HEARTBEAT (4) to "room:" are for the
// relay itself (REGISTER makes the socket a member of the room), "room:@" goes to the other members,
// "room:user" to that member alone; ACKs travel the same way, an ACK to "room:" to the other members. When
// a member leaves, the others get a DISCONNECT (3) packet from it, its "token" the member's own (user) part.
// Binary (MsgPack) frames go to the other members.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		private const int REGISTER = 1, ACK = 2, DISCONNECT = 3;

		// member token ("room:user") -> socket
		private readonly ConcurrentDictionary<string, WebSocket> m_Members = new ConcurrentDictionary<string, WebSocket>();

		private async Task Relay(HttpListenerContext ctx)
		{
			var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
			string token = null;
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
					if (r.MessageType == WebSocketMessageType.Binary)
					{
						if (token != null) Forward(token, Room(token) + "@", ms.ToArray(), WebSocketMessageType.Binary);
						continue;
					}
					foreach (string packet in Encoding.UTF8.GetString(ms.ToArray()).Split('|'))
					{
						JsonObject json = JsonNode.Parse(packet) as JsonObject;
						string from = (string)json?["f"], to = (string)json?["t"] ?? "";
						if (from == null) continue;
						if ((int?)json["c"] == REGISTER)
						{
							token = from;
							m_Members[token] = ws;
							Log("relay: " + token + " joined");
						}
						// an ACK to "room:" answers another member's packet: it goes to the others, the acked packet's sender among them
						if ((int?)json["c"] == ACK && to == Room(from)) to = Room(from) + "@";
						Forward(from, to, Encoding.UTF8.GetBytes(packet), WebSocketMessageType.Text);
					}
				}
			}
			catch (Exception) { }
			if (token != null && m_Members.TryRemove(token, out _))
			{
				string bye = new JsonObject { ["f"] = token, ["t"] = Room(token) + "@", ["c"] = DISCONNECT, ["token"] = token.Substring(Room(token).Length) }.ToJsonString();
				Forward(token, Room(token) + "@", Encoding.UTF8.GetBytes(bye), WebSocketMessageType.Text);
				Log("relay: " + token + " left");
			}
			try { await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); } catch (Exception) { }
		}

		private static string Room(string token)
		{
			return token.Substring(0, token.IndexOf(':') + 1);
		}

		// "room:" is for the relay itself; "room:@" for every other member of the room; else that member.
		private void Forward(string from, string to, byte[] data, WebSocketMessageType type)
		{
			string room = Room(from);
			if (to == room) return;
			foreach (var member in m_Members)
			{
				bool target = to == room + "@" ? member.Key != from && member.Key.StartsWith(room) : member.Key == to;
				if (!target || member.Value.State != WebSocketState.Open) continue;
				lock (member.Value) member.Value.SendAsync(data, type, true, CancellationToken.None).Wait();
			}
		}
	}
}
