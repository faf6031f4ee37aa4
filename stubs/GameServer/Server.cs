// Stand-in for the game's servers (progress, time, configs and downloads, forced update, sandbox, statistics,
// promotions): a local HTTP server that serves files from a folder and keeps what the game uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	/// <summary>
	/// Listens where MATCH_GAME_SERVER points. Under each build's prefix (/php33 Production,
	/// /stage/php33 Stage, /qa/php331 QA) a GET is the file at that path in the folder (a Range
	/// gets 206 with that part), except the routes that are not files: time.php, get_profile.php,
	/// update_profile.php, sandbox.php (the folder's sandbox.json). Outside the prefixes:
	/// /bc_sandbox/register.php keeps the body, /redemption/v1/gameTokens/*/promotions/CODE/users/*
	/// is the folder's promotions/CODE.json. Profiles are kept while the server runs.
	/// </summary>
	public class Server : IDisposable
	{
		public const string DefaultAddress = "http://127.0.0.1:8490";
		static readonly string[] Prefixes = { "/qa/php331/", "/stage/php33/", "/php33/" };

		readonly string folder;
		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, string> profiles = new Dictionary<string, string>();

		/// <summary>The bodies posted to /bc_sandbox/register.php, oldest first.</summary>
		public readonly List<string> Registered = new List<string>();

		public Server(string folder, string address)
		{
			this.folder = Path.GetFullPath(folder);
			listener.Prefixes.Add(address.TrimEnd('/') + "/");
			listener.Start();
			Task.Run(Listen);
		}

		public static int Main(string[] args)
		{
			if (args.Length != 1 || !Directory.Exists(args[0])) {
				Console.Error.WriteLine("usage: GameServer FOLDER (listens at MATCH_GAME_SERVER, default " + DefaultAddress + ")");
				return 1;
			}
			var address = Environment.GetEnvironmentVariable("MATCH_GAME_SERVER") ?? DefaultAddress;
			using (new Server(args[0], address)) {
				Console.WriteLine("Serving {0} at {1}", Path.GetFullPath(args[0]), address);
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}

		async Task Listen()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = await listener.GetContextAsync();
				} catch (Exception) when (!listener.IsListening) {
					return;
				}
				_ = Task.Run(() => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			// Connections are not kept alive: a request sent again on one could go unanswered.
			response.KeepAlive = false;
			try {
				var path = request.Url.AbsolutePath;
				var segments = path.Split('/').Where(s => s.Length > 0).Select(Uri.UnescapeDataString).ToArray();
				string body = request.HasEntityBody ? new StreamReader(request.InputStream).ReadToEnd() : null;
				var prefix = Prefixes.FirstOrDefault(p => path.StartsWith(p, StringComparison.Ordinal));
				if (path == "/bc_sandbox/register.php" && body != null) {
					lock (Registered) {
						Registered.Add(body);
					}
					Send(response, "OK");
				} else if (segments.Length == 8 && segments[0] == "redemption" && segments[2] == "gameTokens" && segments[4] == "promotions") {
					SendFile(request, response, Path.Combine(folder, "promotions", segments[5] + ".json"));
				} else if (prefix == null) {
					response.StatusCode = 404;
				} else {
					var rest = segments.Skip(prefix.Count(c => c == '/') - 1).ToArray();
					var query = request.QueryString;
					switch (string.Join("/", rest)) {
						case "time.php":
							Send(response, DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
							break;
						case "update_profile.php":
							var form = System.Web.HttpUtility.ParseQueryString(body ?? "");
							lock (profiles) {
								profiles["user_id:" + query["user_id"]] = form["profile"];
								if (!string.IsNullOrEmpty(form["fb_id"])) {
									profiles["fb_id:" + form["fb_id"]] = form["profile"];
								}
							}
							Send(response, "OK");
							break;
						case "get_profile.php":
							string profile;
							lock (profiles) {
								var key = query["user_id"] != null ? "user_id:" + query["user_id"] : "fb_id:" + query["fb_id"];
								profile = profiles.TryGetValue(key, out var stored) ? stored : "NO_PROFILE";
							}
							Send(response, profile);
							break;
						case "sandbox.php":
							SendFile(request, response, Path.Combine(folder, "sandbox.json"));
							break;
						default:
							SendFile(request, response, Path.Combine(new[] { folder }.Concat(rest).ToArray()));
							break;
					}
				}
				Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.Url.PathAndQuery, response.StatusCode);
			} catch (Exception e) {
				Console.WriteLine("{0} {1}: {2}", request.HttpMethod, request.Url.PathAndQuery, e.Message);
				response.StatusCode = 500;
			} finally {
				response.Close();
			}
		}

		static void Send(HttpListenerResponse response, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			response.ContentType = "text/plain; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static void SendFile(HttpListenerRequest request, HttpListenerResponse response, string path)
		{
			if (!File.Exists(path)) {
				response.StatusCode = 404;
				return;
			}
			var bytes = File.ReadAllBytes(path);
			long from = 0, to = bytes.Length - 1;
			if (RangeHeaderValue.TryParse(request.Headers["Range"], out var range) && range.Ranges.Count == 1) {
				var r = range.Ranges.First();
				from = r.From ?? bytes.Length - r.To.Value;
				to = r.From == null || r.To == null ? to : Math.Min(r.To.Value, to);
				if (from < 0 || from >= bytes.Length) {
					response.StatusCode = 416;
					response.AddHeader("Content-Range", "bytes */" + bytes.Length);
					return;
				}
				response.StatusCode = 206;
				response.AddHeader("Content-Range", $"bytes {from}-{to}/{bytes.Length}");
			}
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = to - from + 1;
			response.OutputStream.Write(bytes, (int)from, (int)(to - from + 1));
		}

		public void Dispose()
		{
			listener.Stop();
			listener.Close();
		}
	}
}
