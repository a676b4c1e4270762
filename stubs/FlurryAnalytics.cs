// Stand-in for the Flurry analytics plug-in: it sends nothing and prints each call on one line.
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;

namespace KHD
{
	public class FlurryAnalytics
	{
		public static readonly FlurryAnalytics Instance = new FlurryAnalytics();

		public void SetAppVersion(String version)
		{
			Console.WriteLine("Flurry.SetAppVersion " + version);
		}

		public void SetDebugLogEnabled(bool enabled)
		{
			Console.WriteLine("Flurry.SetDebugLogEnabled " + enabled);
		}

		public void SetUserId(String userId)
		{
			Console.WriteLine("Flurry.SetUserId " + userId);
		}

		/// <summary>
		/// The real plug-in starts a Flurry session with these keys; this stub ignores both keys,
		/// starts nothing and prints only the flag.
		/// </summary>
		public void StartSession(String iosApiKey, String androidApiKey, bool sendErrorsToFlurry)
		{
			Console.WriteLine("Flurry.StartSession " + sendErrorsToFlurry);
		}

		public void LogEvent(String eventName)
		{
			Console.WriteLine("Flurry.LogEvent " + eventName);
		}

		public void LogEventWithParameters(String eventName, Dictionary<String, String> parameters, bool isTimed)
		{
			Console.WriteLine("Flurry.LogEventWithParameters " + eventName + " " + Json.Serialize(parameters) + " " + isTimed);
		}

		public void EndTimedEvent(String eventName, Dictionary<String, String> parameters)
		{
			Console.WriteLine("Flurry.EndTimedEvent " + eventName + " " + Json.Serialize(parameters));
		}
	}
}
