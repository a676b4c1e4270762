/*
 * Routes the game's analytics through one composite backend that Init builds. LogEvent and
 * StartTimedEvent add the platform and game version to a copy of the caller's parameters and pass
 * it on, and Flush starts an upload. Each Unity log message is handed to the backend's
 * HandleLogMessage. Init must run before any other call, because each method calls through the
 * backend field, which is null until Init sets it.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The game's entry to analytics: Init creates every backend, and the game logs through here.
/// </summary>
public static class Analytics
{
	public static readonly AnalyticsParameter paramIAPName = new AnalyticsParameter("iap_name");
	public static readonly AnalyticsParameter paramIAPPrice = new AnalyticsParameter("iap_price");
	public static readonly AnalyticsParameter paramIAPCurrency = new AnalyticsParameter("iap_currency");
	public static readonly AnalyticsParameter paramLevelNumber = new AnalyticsParameter("level_num");
	public static readonly AnalyticsParameter paramEndReason = new AnalyticsParameter("end_reason");
	public static readonly AnalyticsParameter paramPlatform = new AnalyticsParameter("platform");
	public static readonly AnalyticsParameter paramAppVersion = new AnalyticsParameter("app_version");

	private static AnalyticsBackend backend;

	/// <summary>
	/// Records are uploaded to eventsUrl; error log messages become analytics events from here on.
	/// </summary>
	public static void Init(String playerId, String eventsUrl)
	{
		FB.Init();
		backend = new CompositeAnalyticsBackend(new AnalyticsBackend[]
		{
			new EventdbAnalyticsBackend(playerId, eventsUrl),
			new FlurryAnalyticsBackend(playerId),
			new FacebookAnalyticsBackend(),
			new DebugLogAnalyticsBackend("")
		});
		// The delegate binds to the backend object assigned just above, so this line must follow
		// that assignment.
		Application.logMessageReceived += backend.HandleLogMessage;
	}

	public static void LogEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		backend.LogEvent(eventName, WithCommonParams(eventParams));
	}

	public static TimedAnalyticsEvent StartTimedEvent(String eventName,
	                                                  Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		return backend.StartTimedEvent(eventName, WithCommonParams(eventParams));
	}

	public static void Flush()
	{
		backend.FlushAsync();
	}

	private static Dictionary<AnalyticsParameter, AnalyticsValue> WithCommonParams(
		Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		// The copy leaves the caller's dictionary unchanged. Keys compare by reference, since
		// AnalyticsParameter defines no equality, so only the shared paramPlatform and
		// paramAppVersion objects get overwritten; a caller's own new
		// AnalyticsParameter("platform") stays as a separate entry. On Linux, {iap_name: gems}
		// becomes {iap_name: gems, platform: LinuxPlayer, app_version: 1.0}.
		var allParams = new Dictionary<AnalyticsParameter, AnalyticsValue>(eventParams);
		allParams[paramPlatform] = Application.platform.ToString();
		allParams[paramAppVersion] = Constants.gameVersion;
		return allParams;
	}
}
