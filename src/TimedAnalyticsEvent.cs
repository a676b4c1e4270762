/*
 * A timed event returned by StartTimedEvent; End closes it and adds further parameters.
 */
using System;
using System.Collections.Generic;

public interface TimedAnalyticsEvent
{
	void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams);
}
