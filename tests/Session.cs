using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SolbeLix.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolbeLix.Tests
{
	/// <summary>
	/// One run of the start as the README gives it: a fresh prefs file, the web service stand-in
	/// on a free loopback port, and the example's scenes driven by its commands.
	/// </summary>
	public sealed class Session : IDisposable
	{
		public readonly string PrefsFile;
		public readonly WebService.Server Server;
		readonly StringWriter output = new StringWriter();
		readonly Runner runner;
		readonly bool ownServer, ownPrefs;

		public Session(string prefsFile = null, WebService.Server server = null, bool online = true)
		{
			ownPrefs = prefsFile == null;
			PrefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), "solbelix-" + Guid.NewGuid().ToString("N") + ".prefs");
			Settings settings = new Settings { ServerUrl = "http://server.invalid/" };
			if (online)
			{
				ownServer = server == null;
				Server = server ?? new WebService.Server(otherGamesInfoPath: Path.Combine(AppContext.BaseDirectory, "Data", "OtherGamesInfo.txt"));
				if (ownServer)
					Server.Start(0);
				settings.ServerUrl = Server.Url;
			}
			Program.Start(PrefsFile, settings);
			runner = new Runner(output, settings);
		}

		/// <summary>Runs commands, one a line, and returns what they printed.</summary>
		public string Do(string commands)
		{
			int start = output.GetStringBuilder().Length;
			foreach (string line in commands.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
				runner.Execute(line);
			return output.ToString().Substring(start);
		}

		/// <summary>Past the splash and, on a first start, the language screen.</summary>
		public void ToMainMenu()
		{
			Do("wait 7");
			if (MenuLogic.instance.gamepaused == false && Screen().Contains("MenuLanguages"))
				Do("press ReturnToMainMenu\nwait 1");
		}

		public string Screen()
		{
			return Do("show");
		}

		/// <summary>The screen positions of the gems in play.</summary>
		public Vector2[] Gems()
		{
			return Regex.Matches(Screen(), @"gem \S+ at (-?\d+) (-?\d+)")
				.Select(m => new Vector2(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value))).ToArray();
		}

		public void Dispose()
		{
			EngineHost.Shutdown();
			if (ownServer)
				Server.Stop();
			if (ownPrefs)
				File.Delete(PrefsFile);
		}
	}
}
