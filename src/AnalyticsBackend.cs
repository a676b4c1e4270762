using System;
using System.Collections.Generic;

/// <summary>
/// One analytics service. Analytics sends every event, timed event and log message to each.
/// </summary>
public interface AnalyticsBackend
{
	void LogEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams);

	TimedAnalyticsEvent StartTimedEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams);

	void HandleLogMessage(String logString, String stackTrace, UnityEngine.LogType type);

	void FlushAsync();
}
