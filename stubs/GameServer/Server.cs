// Stand-in game server: HTTP on 127.0.0.1, the game API under /api and static storage files under /storage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MiniJSON;

namespace GameServer
{
	/// <summary>
	/// The server the client talks to. POST /api/PATH runs the [Api("PATH")] method and answers a
	/// JSON object: the handler's fields plus result_code, error_code, server_time ("yyyy-MM-dd
	/// HH:mm:ss"), game_status, version_update and, for session requests, session_id. GET
	/// /storage/PATH serves data/storage/PATH from the folder of this dll. Requests are served one at
	/// a time on a background thread, under Lock, which is also what a test holds to read the state.
	/// </summary>
	public partial class Server : MarshalByRefObject
	{
		public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

		public readonly object Lock = new object();

		/// <summary>The app version the server requires; an older client gets version_update.</summary>
		public string RequiredAppVersion = "1.0.0";

		/// <summary>The game_status of every reply: 0 while open, anything else is maintenance.</summary>
		public int GameStatus = 0;

		/// <summary>The server's clock; a test may replace it to move the date.</summary>
		public Func<DateTime> Now = () => DateTime.Now;

		/// <summary>Players by player id.</summary>
		public readonly Dictionary<string, PlayerState> Players = new Dictionary<string, PlayerState>();

		/// <summary>Player ids by session id.</summary>
		readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

		readonly Dictionary<string, MethodInfo> handlers = new Dictionary<string, MethodInfo>();
		HttpListener listener;
		Thread thread;

		public Server()
		{
			foreach (var method in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				var api = (ApiAttribute)Attribute.GetCustomAttribute(method, typeof(ApiAttribute));
				if (api != null)
				{
					handlers.Add(api.Path, method);
				}
			}
			StorageRoot = Path.Combine(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data"), "storage");
		}

		public int Port { get; private set; }

		public string Url
		{
			get { return "http://127.0.0.1:" + Port; }
		}

		/// <summary>What AppInfo.APIServer gets.</summary>
		public string ApiUrl
		{
			get { return Url + "/api"; }
		}

		/// <summary>What AppInfo.S3Server gets.</summary>
		public string StorageUrl
		{
			get { return Url + "/storage"; }
		}

		public string StorageRoot { get; set; }

		/// <summary>Starts listening; port 0 picks a free one. Start(Port) after Stop() restarts on the same port.</summary>
		public void Start(int port = 0)
		{
			LoadState();
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener = new HttpListener();
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			var running = listener;
			thread = new Thread(() => Serve(running)) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		public void Stop()
		{
			if (listener == null)
			{
				return;
			}
			listener.Close();
			thread.Join();
			listener = null;
			thread = null;
		}

		void Serve(HttpListener running)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = running.GetContext();
				}
				catch (HttpListenerException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (InvalidOperationException)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("GameServer: " + context.Request.Url + ": " + ex);
					Write(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.ToString()));
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
			if (path.StartsWith("/api/") && context.Request.HttpMethod == "POST")
			{
				AnswerApi(context, path.Substring("/api".Length));
			}
			else if (path.StartsWith("/storage/") && context.Request.HttpMethod == "GET")
			{
				AnswerStorage(context, path.Substring("/storage/".Length));
			}
			else
			{
				Write(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
			}
		}

		void AnswerStorage(HttpListenerContext context, string path)
		{
			var file = Path.Combine(StorageRoot, path.Replace('/', Path.DirectorySeparatorChar));
			if (!File.Exists(file))
			{
				Write(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found: " + path));
				return;
			}
			var type = file.EndsWith(".html") ? "text/html; charset=utf-8"
				: file.EndsWith(".txt") ? "text/plain; charset=utf-8"
				: "application/octet-stream";
			Write(context.Response, 200, type, File.ReadAllBytes(file));
		}

		void AnswerApi(HttpListenerContext context, string path)
		{
			MethodInfo handler;
			if (!handlers.TryGetValue(path, out handler))
			{
				Write(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("no API " + path));
				return;
			}
			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			var request = new ApiRequest { Path = path, Form = ParseForm(body) };

			Dictionary<string, object> reply;
			lock (Lock)
			{
				reply = Run(handler, request);
				SaveState();
			}

			var json = Encoding.UTF8.GetBytes(Json.Serialize(reply));
			if (request.String("compress") == "1")
			{
				Write(context.Response, 200, "application/octet-stream", Deflate(json));
			}
			else
			{
				Write(context.Response, 200, "application/json; charset=utf-8", json);
			}
		}

		/// <summary>
		/// Runs the handler (none in maintenance) and adds the common fields. A handler's ApiError
		/// becomes a reply with result_code 1 and its error_code.
		/// </summary>
		Dictionary<string, object> Run(MethodInfo handler, ApiRequest request)
		{
			var api = (ApiAttribute)Attribute.GetCustomAttribute(handler, typeof(ApiAttribute));
			Dictionary<string, object> reply;
			var errorCode = 0;
			try
			{
				if (GameStatus != 0)
				{
					// In maintenance no request is carried out; the reply only reports the status.
					reply = new Dictionary<string, object>();
				}
				else
				{
					if (api.Session)
					{
						request.Player = PlayerOfSession(request.String("session_id"));
					}
					reply = (Dictionary<string, object>)handler.Invoke(this, new object[] { request }) ?? new Dictionary<string, object>();
				}
			}
			catch (TargetInvocationException ex) when (ex.InnerException is ApiError)
			{
				errorCode = ((ApiError)ex.InnerException).Code;
				reply = new Dictionary<string, object>();
			}
			catch (ApiError ex)
			{
				errorCode = ex.Code;
				reply = new Dictionary<string, object>();
			}

			reply["result_code"] = errorCode == 0 ? 0 : 1;
			reply["error_code"] = errorCode;
			reply["server_time"] = Now().ToString(DateFormat, CultureInfo.InvariantCulture);
			reply["game_status"] = GameStatus;
			if (!reply.ContainsKey("version_update"))
			{
				var version = request.String("app_version");
				reply["version_update"] = version != null && IsOlder(version, RequiredAppVersion);
			}
			if (api.Session && !reply.ContainsKey("session_id"))
			{
				reply["session_id"] = request.String("session_id");
			}
			return reply;
		}

		/// <summary>A new session for the player (its last login); the reply that starts it carries it as session_id.</summary>
		public string StartSession(PlayerState player)
		{
			var id = Guid.NewGuid().ToString("N");
			sessions[id] = player.PlayerId;
			player.LastLoginTime = Now();
			return id;
		}

		/// <summary>An unknown session is error 90004, which the client shows as a session timeout.</summary>
		PlayerState PlayerOfSession(string sessionId)
		{
			string playerId;
			PlayerState player;
			if (sessionId == null || !sessions.TryGetValue(sessionId, out playerId) || !Players.TryGetValue(playerId, out player))
			{
				throw new ApiError(90004, "unknown session");
			}
			return player;
		}

		/// <summary>Compares dotted versions number by number ("1.2" is older than "1.10").</summary>
		public static bool IsOlder(string version, string than)
		{
			var a = version.Split('.');
			var b = than.Split('.');
			for (var i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				int x, y;
				int.TryParse(i < a.Length ? a[i] : "0", out x);
				int.TryParse(i < b.Length ? b[i] : "0", out y);
				if (x != y)
				{
					return x < y;
				}
			}
			return false;
		}

		/// <summary>
		/// Parses an urlencoded form. Bracketed names nest as PHP does: "a[b][c]=1" gives
		/// {"a": {"b": {"c": "1"}}}, and "a[]=1&amp;a[]=2" gives {"a": ["1", "2"]}.
		/// </summary>
		public static Dictionary<string, object> ParseForm(string body)
		{
			var form = new Dictionary<string, object>();
			foreach (var pair in body.Split('&'))
			{
				if (pair.Length == 0)
				{
					continue;
				}
				var eq = pair.IndexOf('=');
				var name = Decode(eq < 0 ? pair : pair.Substring(0, eq));
				var value = eq < 0 ? string.Empty : Decode(pair.Substring(eq + 1));

				var open = name.IndexOf('[');
				var keys = new List<string>();
				keys.Add(open < 0 ? name : name.Substring(0, open));
				while (open >= 0)
				{
					var close = name.IndexOf(']', open);
					keys.Add(name.Substring(open + 1, close - open - 1));
					open = name.IndexOf('[', close);
				}

				var map = form;
				for (var i = 0; i < keys.Count - 1; i++)
				{
					if (keys[i + 1] == string.Empty)
					{
						object list;
						if (!map.TryGetValue(keys[i], out list) || !(list is List<object>))
						{
							map[keys[i]] = list = new List<object>();
						}
						((List<object>)list).Add(value);
						map = null;
						break;
					}
					object inner;
					if (!map.TryGetValue(keys[i], out inner) || !(inner is Dictionary<string, object>))
					{
						map[keys[i]] = inner = new Dictionary<string, object>();
					}
					map = (Dictionary<string, object>)inner;
				}
				if (map != null)
				{
					map[keys[keys.Count - 1]] = value;
				}
			}
			return form;
		}

		static string Decode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		static byte[] Deflate(byte[] bytes)
		{
			using (var output = new MemoryStream())
			{
				using (var deflate = new DeflateStream(output, CompressionMode.Compress))
				{
					deflate.Write(bytes, 0, bytes.Length);
				}
				return output.ToArray();
			}
		}

		static void Write(HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}
	}
}
