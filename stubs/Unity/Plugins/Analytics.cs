// Stand-in for the analytics plug-in (Analytics.gua): nothing is sent; each event or screen hit is
// recorded in Hits and printed as "[Analytics] ...".
using System;
using System.Collections.Generic;

namespace Analytics
{
#pragma warning disable CS8981 // the plug-in's own lower-case class name
	public static class gua
	{
		public static readonly List<string> Hits = new List<string>();

		public static void sendEventHit(string category, string action, string label, int value = -1)
		{
			Record("event " + category + " / " + action + " / " + label + (value >= 0 ? " / " + value : string.Empty));
		}

		public static void sendAppScreenHit(string screenName)
		{
			Record("screen " + screenName);
		}

		static void Record(string hit)
		{
			Hits.Add(hit);
			Console.WriteLine("[Analytics] " + hit);
		}
	}
#pragma warning restore CS8981
}
