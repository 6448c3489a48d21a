// Stand-in for the Unity engine's Time, Screen, SleepTimeout, Application, RuntimePlatform, Debug
// and Caching. Visible effects (a page opened, the quit, log lines) are printed.
using System;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>The frame's step; inside FixedUpdate the fixed step, as Unity.</summary>
		public static float deltaTime { get { return Runtime.inFixedUpdate ? fixedDeltaTime : Runtime.frameDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get { return (float)(Runtime.inFixedUpdate ? Runtime.fixedTime : Runtime.time); } }
		/// <summary>Seconds since the current scene was loaded.</summary>
		public static float timeSinceLevelLoad { get { return (float)(Runtime.time - Runtime.levelLoadTime); } }
	}

	public static class Screen
	{
		/// <summary>Pixels; the host sets the size (EngineHost.SetScreen), 1920 x 1080 by default.</summary>
		public static int width { get; internal set; } = 1920;
		public static int height { get; internal set; } = 1080;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		MetroPlayerX86 = 18,
		MetroPlayerX64 = 19,
		MetroPlayerARM = 20,
		WP8Player = 21
	}

	public static class Application
	{
		/// <summary>The game's version; the host may set it (default "1.2.1").</summary>
		public static string version { get; set; } = "1.2.1";
		/// <summary>The game runs as its Android build.</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static void OpenURL(string url)
		{
			Console.WriteLine("[OpenURL] " + url);
		}

		/// <summary>Prints "[Quit]"; the host reads EngineHost.QuitRequested and stops.</summary>
		public static void Quit()
		{
			Console.WriteLine("[Quit]");
			Runtime.quitRequested = true;
		}
	}

	/// <summary>Log lines go to standard output; errors to standard error and EngineHost.Errors.</summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine("[Log] " + message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("[Warning] " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("[Error] " + message);
			Runtime.errors.Add(Convert.ToString(message));
		}

		public static void LogException(Exception exception)
		{
			LogError(exception);
		}
	}

	public static class Caching
	{
		/// <summary>The download cache (WWW.LoadFromCacheOrDownload) is always ready.</summary>
		public static bool ready { get { return true; } }
	}
}
