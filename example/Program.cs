// The start: `dotnet run --project example -- [SESSION] [--prefs FILE] [--server URL | --no-server]`.
// Commands come from the SESSION file or standard input. Without --server the game's web service
// stand-in runs in this process on a free loopback port; the game's fixed hosts are mapped onto it.
using System;
using System.IO;
using UnityEngine;

namespace SolbeLix.Example
{
	public static class Program
	{
		/// <summary>The fixed hosts the game's code names: other games and the receipt check.</summary>
		public static readonly string[] GameHosts = { "games.example", "games.studio-games.example" };

		public static int Main(string[] args)
		{
			string session = null;
			string prefs = Environment.GetEnvironmentVariable("SOLBELIX_PREFS") ?? "solbelix.prefs";
			string server = Environment.GetEnvironmentVariable("SOLBELIX_SERVER");
			bool startServer = server == null;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--prefs": prefs = args[++i]; break;
					case "--server": server = args[++i]; startServer = false; break;
					case "--no-server": server = "http://server.invalid/"; startServer = false; break;
					default: session = args[i]; break;
				}
			}
			WebService.Server service = null;
			if (startServer)
			{
				service = new WebService.Server(otherGamesInfoPath: Path.Combine(AppContext.BaseDirectory, "Data", "OtherGamesInfo.txt"));
				service.Start(0);
				server = service.Url;
			}
			Settings settings = new Settings { ServerUrl = server };
			Start(prefs, settings);
			Runner runner = new Runner(Console.Out, settings);
			using (TextReader input = session != null ? new StreamReader(session) : Console.In)
			{
				runner.Run(input);
			}
			EngineHost.Shutdown();
			if (service != null)
				service.Stop();
			return 0;
		}

		/// <summary>Engine settings of a run: the prefs file and the hosts mapped onto the server.</summary>
		public static void Start(string prefsFile, Settings settings)
		{
			EngineHost.Reset();
			PlayerPrefs.FilePath = prefsFile;
			Uri root = new Uri(settings.ServerUrl);
			foreach (string host in GameHosts)
			{
				WWW.HostMap[host] = root.GetLeftPart(UriPartial.Authority);
			}
		}
	}
}
