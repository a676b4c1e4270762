/*
 * Sends events to Flurry through KHD.FlurryAnalytics, starting a session for the given user in the
 * constructor. Parameters go as bucketed string labels, with high-cardinality, platform and
 * app-version parameters left out. Timed events are tracked by name in activeTimedEvents, so only
 * one per name is open at a time. Error-level log messages become a bare "app_error" event, and
 * flushing does nothing.
 */
using System;
using System.Collections.Generic;

class FlurryAnalyticsBackend : AnalyticsBackend
{
	private static readonly String iosApiKey = "YOUR_FLURRY_IOS_API_KEY";
	private static readonly String androidApiKey = "YOUR_FLURRY_ANDROID_API_KEY";

	private Dictionary<String, ActiveEvent> activeTimedEvents;

	public FlurryAnalyticsBackend(String userId)
	{
		activeTimedEvents = new Dictionary<string, ActiveEvent>();
		// App version, debug logging and user id are all set before StartSession is called.
		KHD.FlurryAnalytics.Instance.SetAppVersion(Constants.gameVersion);
		KHD.FlurryAnalytics.Instance.SetDebugLogEnabled(false);
		KHD.FlurryAnalytics.Instance.SetUserId(userId);
		KHD.FlurryAnalytics.Instance.StartSession(iosApiKey, androidApiKey, true);
	}

	public void LogEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		KHD.FlurryAnalytics.Instance.LogEventWithParameters(eventName, ToFlurryParams(eventParams), false);
	}

	public TimedAnalyticsEvent StartTimedEvent(String eventName,
	                                           Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		// Starting a name that is still open first ends the old event with no parameters, then
		// replaces its entry.
		if (activeTimedEvents.ContainsKey(eventName))
		{
			UnityEngine.Debug.LogWarning("Flurry timed event already active, ending old event: " + eventName);
			EndTimedEvent(eventName, new Dictionary<AnalyticsParameter, AnalyticsValue>());
		}

		// Passes true where LogEvent passes false; EndTimedEvent later closes the event under the
		// same name.
		KHD.FlurryAnalytics.Instance.LogEventWithParameters(eventName, ToFlurryParams(eventParams), true);
		ActiveEvent newEvent = new ActiveEvent(this, eventName);
		activeTimedEvents[eventName] = newEvent;
		return newEvent;
	}

	public void HandleLogMessage(String logString, String stackTrace, UnityEngine.LogType type)
	{
		if (type == UnityEngine.LogType.Assert || type == UnityEngine.LogType.Error || type == UnityEngine.LogType.Exception)
		{
			// Only the event name is sent; the message and stack trace are not.
			KHD.FlurryAnalytics.Instance.LogEvent("app_error");
		}
	}

	private void EndTimedEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
	{
		// Flurry ends timed events by name, so the map entry is removed and the end is sent under
		// that name.
		activeTimedEvents.Remove(eventName);
		KHD.FlurryAnalytics.Instance.EndTimedEvent(eventName, ToFlurryParams(additionalParams));
	}

	private static Dictionary<String, String> ToFlurryParams(Dictionary<AnalyticsParameter, AnalyticsValue> originalParams)
	{
		return AnalyticsUtils.SelectParamsAsBucketed(originalParams,
		                                             (param, _) =>
		                                             !param.highCardinality && param != Analytics.paramPlatform &&
		                                             param != Analytics.paramAppVersion);
	}

	private class ActiveEvent : TimedAnalyticsEvent
	{
		private FlurryAnalyticsBackend backend;
		public String name { get; private set; }
		private bool ended;
		public ActiveEvent(FlurryAnalyticsBackend backend, String name)
		{
			this.backend = backend;
			this.name = name;
			this.ended = false;
		}

		public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
		{
			if (!ended)
			{
				ended = true;
				backend.EndTimedEvent(name, additionalParams);
			}
			else
			{
				UnityEngine.Debug.LogWarning("Timed analytics event ended twice: " + name);
			}
		}
	}

	public void FlushAsync()
	{
	}
}
