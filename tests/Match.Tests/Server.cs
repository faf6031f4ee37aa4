using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

namespace Match.Tests
{
	/// <summary>
	/// The game's servers stand-in (stubs/GameServer), started in this process on a free port before
	/// any test runs, so that MATCH_GAME_SERVER points the game at it from its start; its folder is
	/// empty until a test lays files in it. The sign-in service keeps its accounts beside it.
	/// </summary>
	public static class Server
	{
		public static string Folder { get; private set; }
		static string address;
		static GameServer.Server server;

		[ModuleInitializer]
		internal static void Start()
		{
			Folder = Path.Combine(Path.GetTempPath(), "match-server-" + Guid.NewGuid());
			Directory.CreateDirectory(Folder);
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = new GameServer.Server(Folder, address);
			Environment.SetEnvironmentVariable("MATCH_GAME_SERVER", address);
			Environment.SetEnvironmentVariable("MATCH_SIGN_IN_ACCOUNTS", Folder + "-accounts.txt");
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => {
				server.Dispose();
				Directory.Delete(Folder, true);
				File.Delete(Folder + "-accounts.txt");
			};
		}

		/// <summary>The server refuses connections until disposed; it then listens again, with no profiles kept.</summary>
		public static IDisposable Down()
		{
			server.Dispose();
			return new Restart();
		}

		/// <summary>A file in the server's folder (a path from the folder, e.g. under assets/) until disposed.</summary>
		public static IDisposable Put(string path, string text) => Put(path, Encoding.UTF8.GetBytes(text));

		public static IDisposable Put(string path, byte[] content)
		{
			var full = Path.Combine(Folder, path);
			Directory.CreateDirectory(Path.GetDirectoryName(full));
			File.WriteAllBytes(full, content);
			return new Removal(full);
		}

		/// <summary>A zip archive of these files (name in the archive, text).</summary>
		public static byte[] Zip(params (string Name, string Text)[] files)
		{
			var stream = new MemoryStream();
			using (var zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create)) {
				foreach (var file in files) {
					using (var writer = new StreamWriter(zip.CreateEntry(file.Name).Open())) {
						writer.Write(file.Text);
					}
				}
			}
			return stream.ToArray();
		}

		class Restart : IDisposable
		{
			public void Dispose() => server = new GameServer.Server(Folder, address);
		}

		class Removal : IDisposable
		{
			readonly string path;
			public Removal(string path) => this.path = path;
			public void Dispose() => File.Delete(path);
		}
	}
}
