// Stand-in for the game's server (not the real one): answers the client's ajax/… requests from the
// JSON files in data/ and an in-memory record of the player for this run, serves blank images, and
// relays co-op/PvP WebSocket packets. Listens on 127.0.0.1 only.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public delegate JsonNode Endpoint(Request request);

	public class Request
	{
		public string Path;
		public Dictionary<string, string> Params = new Dictionary<string, string>();
		public Dictionary<string, string> Cookies = new Dictionary<string, string>();
		/// <summary>Set by an endpoint: the reply's Set-Cookie value ("name=value; path=/").</summary>
		public string SetCookie;

		public string Get(string key, string fallback = null)
		{
			return Params.TryGetValue(key, out var v) ? v : fallback;
		}

		public int GetInt(string key, int fallback = 0)
		{
			return int.TryParse(Get(key), out var v) ? v : fallback;
		}
	}

	public partial class Server : IDisposable
	{
		public static readonly byte[] BlankPng = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

		private static readonly System.Text.Json.JsonSerializerOptions s_Json =
			new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		private readonly HttpListener m_Listener = new HttpListener();
		private readonly Dictionary<string, Endpoint> m_Endpoints = new Dictionary<string, Endpoint>();
		public readonly string DataDir;
		public int Port { get; private set; }
		public string BaseUrl => "http://127.0.0.1:" + Port;
		public Action<string> Log = _ => { };
		/// <summary>The player of the request being answered (each known by its cookie; a new one is unknown).</summary>
		public Player Player { get; private set; }
		private readonly Dictionary<string, Player> m_Players = new Dictionary<string, Player>();

		public Server(string dataDir = null)
		{
			DataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
			Player = new Player(this);
			Register();
		}

		public JsonNode Data(string name)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, name + ".json")));
		}

		public void Handle(string path, Endpoint endpoint)
		{
			m_Endpoints[path] = endpoint;
		}

		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Start(int port = 0)
		{
			Port = port == 0 ? FreePort() : port;
			m_Listener.Prefixes.Add(BaseUrl + "/");
			m_Listener.Start();
			Task.Run(Loop);
		}

		private async Task Loop()
		{
			while (m_Listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await m_Listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(ctx));
			}
		}

		private async Task Serve(HttpListenerContext ctx)
		{
			var res = ctx.Response;
			try
			{
				if (ctx.Request.IsWebSocketRequest)
				{
					await Relay(ctx);
					return;
				}
				string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).Trim('/');
				var req = new Request { Path = path };
				foreach (string k in ctx.Request.QueryString.AllKeys)
				{
					if (k != null) req.Params[k] = ctx.Request.QueryString[k];
				}
				foreach (string pair in (ctx.Request.Headers["Cookie"] ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0) req.Cookies[pair.Substring(0, eq).Trim()] = WebUtility.UrlDecode(pair.Substring(eq + 1).Trim());
				}
				if (ctx.Request.HasEntityBody)
				{
					string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
					if ((ctx.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded") || body.Contains('='))
					{
						foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
						{
							int eq = pair.IndexOf('=');
							string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
							req.Params[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
						}
					}
				}
				byte[] bytes;
				int ajax = path.IndexOf("ajax/");
				string name = ajax >= 0 ? path.Substring(ajax + 5) : path;
				// "x/*" answers every path under x/ (bundle downloads)
				if (m_Endpoints.TryGetValue(name, out var endpoint) || m_Endpoints.TryGetValue(name.Split('/')[0] + "/*", out endpoint))
				{
					JsonNode reply;
					try
					{
						lock (m_Players)
						{
							Player = req.Cookies.TryGetValue(COOKIE, out var id) && m_Players.TryGetValue(id, out var known) ? known : new Player(this);
							reply = endpoint(req);
							if (Player.Registered) m_Players[Player.Id.ToString()] = Player;
						}
					}
					catch (Exception e)
					{
						Log("server error: " + name + ": " + e);
						reply = Error("server error: " + e.Message);
					}
					res.ContentType = "application/json";
					if (req.SetCookie != null) res.AddHeader("Set-Cookie", req.SetCookie);
					bytes = Encoding.UTF8.GetBytes(reply.ToJsonString(s_Json));
				}
				else if (path.EndsWith(".png") || path.EndsWith(".jpg") || path.StartsWith("img"))
				{
					res.ContentType = "image/png";
					bytes = BlankPng;
				}
				else if (ajax >= 0)
				{
					// ajax errors are replies, never HTTP error statuses
					Log("no endpoint: " + name);
					res.ContentType = "application/json";
					bytes = Encoding.UTF8.GetBytes(Error("unknown request: " + name).ToJsonString(s_Json));
				}
				else
				{
					res.StatusCode = 404;
					bytes = Encoding.UTF8.GetBytes("{\"error\":\"not found: " + name + "\"}");
				}
				Log(ctx.Request.HttpMethod + " /" + path + " " + res.StatusCode);
				await res.OutputStream.WriteAsync(bytes);
				res.Close();
			}
			catch (Exception e)
			{
				Log("server error: " + e.Message);
				try { res.StatusCode = 500; res.Close(); } catch (Exception) { }
			}
		}

		public static JsonObject Error(string message)
		{
			return new JsonObject { ["error"] = message, ["errorMessage"] = message };
		}

		public void Dispose()
		{
			try { m_Listener.Stop(); m_Listener.Close(); } catch (Exception) { }
		}
	}
}
