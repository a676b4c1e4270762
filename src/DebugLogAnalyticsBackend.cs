/*
 * Writes every analytics event, timed-event start and end, and flush as a line to the Unity
 * console, each with logPrefix in front. Parameters are shown as a JSON object of their bucketed
 * labels, and log messages are ignored.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;

internal class DebugLogAnalyticsBackend : AnalyticsBackend
{
	private String logPrefix;

	public DebugLogAnalyticsBackend(String logPrefix)
	{
		this.logPrefix = logPrefix;
	}

	public void LogEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		UnityEngine.Debug.Log(logPrefix + "Analytics event: " + eventName + " " + ParamsToString(eventParams));
	}

	public TimedAnalyticsEvent StartTimedEvent(String eventName,
	                                           Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		UnityEngine.Debug.Log(logPrefix + "Analytics event start: " + eventName + " " + ParamsToString(eventParams));
		return new ActiveEvent(eventName, logPrefix);
	}

	static string ParamsToString(Dictionary<AnalyticsParameter, AnalyticsValue> paramDict)
	{
		// The predicate keeps every parameter, and values take their bucketed string form, so the
		// console shows bucket labels rather than raw numbers.
		var dict = AnalyticsUtils.SelectParamsAsBucketed(paramDict, (_, __) => true);
		return Json.Serialize(dict);
	}

	private class ActiveEvent : TimedAnalyticsEvent
	{
		private readonly String name;
		private readonly String logPrefix;

		public ActiveEvent(String name, String logPrefix)
		{
			this.name = name;
			this.logPrefix = logPrefix;
		}

		/// <summary>
		/// There is no ended flag, so each End call logs another end line.
		/// </summary>
		public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
		{
			UnityEngine.Debug.Log(logPrefix + "Analytics event end: " + name + " " + ParamsToString(additionalParams));
		}
	}

	public void HandleLogMessage(string logString, string stackTrace, UnityEngine.LogType type)
	{
		// No op
	}

	public void FlushAsync()
	{
		UnityEngine.Debug.Log(logPrefix + "Analytics event flush");
	}
}
