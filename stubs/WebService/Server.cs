// STAND-IN for the game's web service and its other fixed hosts, which can't be had here:
// - the CB backend that CBManager posts its forms to (<root>/users.php, leaderboards.php,
//   contacts.php, inventory.php, user_files.php, mail.php, achievements.php, news.php), answering
//   the JSON CBManager parses (the actions are in Service.cs);
// - the other-games files (/NewBundles/OtherGamesInfo.txt: the JSON file shipped with the game;
//   /NewBundles/Android/othergames: a few bytes, the asset bundle stand-in ignores them);
// - the Android receipt check (/checkAndroid.php): it always answers "KO", no purchase is let
//   through.
// A plain HttpListener on 127.0.0.1, state in memory, its own content (leaderboards, achievements,
// news) read from content.json beside it. Run it alone (`dotnet run --project stubs/WebService
// [port]`, or SOLBELIX_WS_PORT; default 5080) or start it in-process: new Server().Start(0).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace SolbeLix.WebService
{
	public partial class Server : IDisposable
	{
		public const int DefaultPort = 5080;

		static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly byte[] otherGamesBundle = Encoding.ASCII.GetBytes("othergames asset bundle stand-in");

		readonly object gate = new object();
		HttpListener listener;
		Thread thread;

		/// <summary>The content file (leaderboards, achievements, news) and the other-games info
		/// file; null takes content.json beside this assembly and looks for
		/// SolbeLix/Data/OtherGamesInfo.txt up from the current and the program's folder.</summary>
		public Server(string contentPath = null, string otherGamesInfoPath = null)
		{
			if (contentPath == null)
			{
				string dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
				contentPath = Path.Combine(string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir, "content.json");
			}
			LoadContent(contentPath);
			OtherGamesInfoPath = otherGamesInfoPath;
		}

		/// <summary>The port listened on, once started.</summary>
		public int Port { get; private set; }

		/// <summary>The url root to give CBManager (and the host mapping), e.g. http://127.0.0.1:5080/</summary>
		public string Url
		{
			get { return "http://127.0.0.1:" + Port + "/"; }
		}

		/// <summary>The other-games info file served at /NewBundles/OtherGamesInfo.txt (null: looked for).</summary>
		public string OtherGamesInfoPath { get; set; }

		/// <summary>The day the daily prize counts with; null is the server clock's day.</summary>
		public DateTime? Today { get; set; }

		/// <summary>One line per request is written here when set.</summary>
		public TextWriter Log { get; set; }

		/// <summary>Starts listening on 127.0.0.1:port; 0 chooses a free port (see Port/Url).</summary>
		public void Start(int port)
		{
			if (listener != null)
				throw new InvalidOperationException("The web service stand-in is already started.");
			for (int attempt = 0; ; attempt++)
			{
				int p = port != 0 ? port : FreePort();
				HttpListener l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try
				{
					l.Start();
				}
				catch (HttpListenerException)
				{
					l.Close();
					if (port != 0 || attempt >= 5)
						throw;
					continue;
				}
				listener = l;
				Port = p;
				break;
			}
			HttpListener current = listener;
			thread = new Thread(() => Loop(current)) { IsBackground = true, Name = "WebService" };
			thread.Start();
		}

		public void Stop()
		{
			HttpListener l = listener;
			if (l == null)
				return;
			listener = null;
			try { l.Stop(); l.Close(); } catch (Exception) {}
			thread.Join(2000);
			thread = null;
		}

		public void Dispose()
		{
			Stop();
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		void Loop(HttpListener l)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = l.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		class Reply
		{
			public int Status = 200;
			public string Type = "application/json; charset=utf-8";
			public byte[] Body;
		}

		static Reply Json(object answer)
		{
			return new Reply { Body = Encoding.UTF8.GetBytes(ToJson(answer)) };
		}

		static Reply Bytes(byte[] body, string type)
		{
			return new Reply { Body = body, Type = type };
		}

		static Reply NotFound()
		{
			return new Reply { Status = 404, Type = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes("Not found") };
		}

		static string ToJson(object value)
		{
			return JsonSerializer.Serialize(value, jsonOptions);
		}

		void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			string file = path.Substring(path.LastIndexOf('/') + 1);
			Form form = null;
			Reply reply;
			try
			{
				form = Form.Read(request);
				if (path.EndsWith("/NewBundles/OtherGamesInfo.txt", StringComparison.OrdinalIgnoreCase))
				{
					string info = OtherGamesInfoPath ?? FindOtherGamesInfo();
					reply = info != null && File.Exists(info) ? Bytes(File.ReadAllBytes(info), "text/plain; charset=utf-8") : NotFound();
				}
				else if (path.EndsWith("/NewBundles/Android/othergames", StringComparison.OrdinalIgnoreCase))
				{
					reply = Bytes(otherGamesBundle, "application/octet-stream");
				}
				else if (file.Equals("checkAndroid.php", StringComparison.OrdinalIgnoreCase))
				{
					// The purchase check: it stays in force, every receipt is refused.
					reply = Bytes(Encoding.ASCII.GetBytes("KO"), "text/plain; charset=utf-8");
				}
				else
				{
					lock (gate)
					{
						reply = Dispatch(file, form) ?? NotFound();
					}
				}
			}
			catch (Exception e)
			{
				reply = Json(Fail("Server error: " + e.Message));
				reply.Status = 500;
			}
			TextWriter log = Log;
			if (log != null)
			{
				lock (gate)
				{
					log.WriteLine("[web service] " + request.HttpMethod + " " + path + (form != null && form["action"] != string.Empty ? " action=" + form["action"] : string.Empty) + " -> " + reply.Status);
				}
			}
			try
			{
				HttpListenerResponse response = context.Response;
				response.StatusCode = reply.Status;
				response.ContentType = reply.Type;
				response.ContentLength64 = reply.Body.Length;
				response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
				response.Close();
			}
			catch (Exception)
			{
				// the client went away or the server stopped
			}
		}

		static string FindOtherGamesInfo()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "SolbeLix", "Data", "OtherGamesInfo.txt");
					if (File.Exists(candidate))
						return candidate;
				}
			}
			return null;
		}

		/// <summary>The fields of a posted form (application/x-www-form-urlencoded or
		/// multipart/form-data); file parts kept as bytes.</summary>
		class Form
		{
			readonly Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.Ordinal);
			readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.Ordinal);

			/// <summary>The field's text, or "" when absent.</summary>
			public string this[string name]
			{
				get
				{
					string value;
					return fields.TryGetValue(name, out value) ? value : string.Empty;
				}
			}

			/// <summary>The field as a number, or 0.</summary>
			public long Long(string name)
			{
				long value;
				return long.TryParse(this[name], out value) ? value : 0;
			}

			/// <summary>The uploaded bytes of a file part (or of a text field of that name).</summary>
			public byte[] Bytes(string name)
			{
				byte[] data;
				if (files.TryGetValue(name, out data))
					return data;
				return fields.ContainsKey(name) ? Encoding.UTF8.GetBytes(fields[name]) : null;
			}

			public static Form Read(HttpListenerRequest request)
			{
				Form form = new Form();
				byte[] body;
				using (MemoryStream buffer = new MemoryStream())
				{
					request.InputStream.CopyTo(buffer);
					body = buffer.ToArray();
				}
				string type = request.ContentType ?? string.Empty;
				if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				{
					Match boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
					if (boundary.Success)
						form.AddMultipart(body, boundary.Groups[1].Value);
				}
				else if (body.Length > 0)
				{
					form.AddEncoded(Encoding.UTF8.GetString(body));
				}
				return form;
			}

			void AddEncoded(string text)
			{
				foreach (string pair in text.Split('&'))
				{
					if (pair.Length == 0)
						continue;
					int eq = pair.IndexOf('=');
					string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
					fields[name] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}

			void AddMultipart(byte[] body, string boundary)
			{
				byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
				byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
				int pos = IndexOf(body, delimiter, 0);
				while (pos >= 0)
				{
					int start = pos + delimiter.Length;
					if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
						break; // closing delimiter
					if (start + 1 < body.Length && body[start] == '\r' && body[start + 1] == '\n')
						start += 2;
					int next = IndexOf(body, delimiter, start);
					if (next < 0)
						break;
					int end = next;
					if (end - 2 >= start && body[end - 2] == '\r' && body[end - 1] == '\n')
						end -= 2;
					int head = IndexOf(body, headEnd, start);
					if (head >= 0 && head + 4 <= end)
					{
						string headers = Encoding.UTF8.GetString(body, start, head - start);
						string name = Param(headers, "name");
						string fileName = Param(headers, "filename");
						Match partType = Regex.Match(headers, @"^Content-Type:\s*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
						byte[] data = new byte[end - head - 4];
						Array.Copy(body, head + 4, data, 0, data.Length);
						if (name != null)
						{
							if (fileName != null || (partType.Success && !partType.Groups[1].Value.StartsWith("text/", StringComparison.OrdinalIgnoreCase)))
								files[name] = data;
							else
								fields[name] = Encoding.UTF8.GetString(data);
						}
					}
					pos = next;
				}
			}

			static string Param(string headers, string name)
			{
				// Quoted or not (the client's multipart writer quotes only when it must).
				Match m = Regex.Match(headers, @"(?:^|[;\s])" + name + @"=(?:""([^""]*)""|([^;\s""]+))", RegexOptions.IgnoreCase);
				return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) : null;
			}

			static int IndexOf(byte[] data, byte[] pattern, int from)
			{
				for (int i = from; i <= data.Length - pattern.Length; i++)
				{
					int j = 0;
					while (j < pattern.Length && data[i + j] == pattern[j])
						j++;
					if (j == pattern.Length)
						return i;
				}
				return -1;
			}
		}

		/// <summary>Runs the stand-in alone: [port] [--content FILE] [--othergames FILE]; the port
		/// also from SOLBELIX_WS_PORT, default 5080. Stops on Ctrl+C.</summary>
		public static int Main(string[] args)
		{
			int port = DefaultPort;
			string content = null;
			string otherGames = Environment.GetEnvironmentVariable("SOLBELIX_OTHERGAMES");
			string env = Environment.GetEnvironmentVariable("SOLBELIX_WS_PORT");
			if (!string.IsNullOrEmpty(env) && !int.TryParse(env, out port))
			{
				Console.Error.WriteLine("SOLBELIX_WS_PORT is not a port number: " + env);
				return 2;
			}
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--content" && i + 1 < args.Length)
					content = args[++i];
				else if (args[i] == "--othergames" && i + 1 < args.Length)
					otherGames = args[++i];
				else if (!int.TryParse(args[i], out port) || port < 0 || port > 65535)
				{
					Console.Error.WriteLine("usage: WebService [port] [--content FILE] [--othergames FILE]");
					return 2;
				}
			}
			Server server = new Server(content, otherGames) { Log = Console.Out };
			try
			{
				server.Start(port);
			}
			catch (HttpListenerException e)
			{
				Console.Error.WriteLine("Cannot listen on port " + port + ": " + e.Message);
				return 1;
			}
			Console.WriteLine("Web service stand-in listening on " + server.Url + " (Ctrl+C stops it)");
			ManualResetEventSlim quit = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => quit.Set();
			quit.Wait();
			server.Stop();
			return 0;
		}
	}
}
