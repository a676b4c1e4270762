using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Does the game's part for one short session: logs through Analytics, with the events URL given
/// as the argument.
/// </summary>
public static class Program
{
	public static void Main(String[] args)
	{
		Analytics.Init("example-player", args[0]);
		Analytics.LogEvent("iap_bought", new Dictionary<AnalyticsParameter, AnalyticsValue>
		{
			{ Analytics.paramIAPName, "gems" }, { Analytics.paramIAPPrice, "0.99" }, { Analytics.paramIAPCurrency, "USD" }
		});
		var level = Analytics.StartTimedEvent("level",
			new Dictionary<AnalyticsParameter, AnalyticsValue> { { Analytics.paramLevelNumber, "0" } });
		level.End(new Dictionary<AnalyticsParameter, AnalyticsValue> { { Analytics.paramEndReason, "level_won" } });
		Analytics.LogEvent("score", new Dictionary<AnalyticsParameter, AnalyticsValue>
		{
			{ "points", new BucketedAnalyticsValue(42, Bucketer.OfInts(10, 50, 100)) }
		});
		UnityEngine.Debug.LogError("Example error");
		Analytics.Flush();
		// The upload runs in the background.
		Thread.Sleep(3000);
	}
}
