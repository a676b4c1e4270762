/*
 * Forwards two kinds of events to the Facebook SDK: "iap_bought" events become purchases, and
 * ended "level" timed events become level-achieved app events, plus a tutorial-completion event
 * when level 0 is won. Other events, log messages and flushes are ignored, and nothing is sent
 * while FB.IsInitialized is false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Facebook.Unity;

public class FacebookAnalyticsBackend : AnalyticsBackend
{
	public void FlushAsync()
	{
	}

	public void HandleLogMessage(string logString, string stackTrace, UnityEngine.LogType type)
	{
	}

	public void LogEvent(string eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		// Any other plain event name is dropped.
		if (eventName == "iap_bought")
		{
			if (!CheckInitialized())
			{
				return;
			}
			var fbParams = new Dictionary<string, object>();
			fbParams["fb_content_id"] = eventParams[Analytics.paramIAPName].ToString();
			// The price goes through its string form, so its ToString must give a number with a
			// decimal point, as the other backends send it. A missing name, price or currency
			// parameter throws KeyNotFoundException.
			FB.LogPurchase(
				float.Parse(eventParams[Analytics.paramIAPPrice].ToString(), CultureInfo.InvariantCulture),
				eventParams[Analytics.paramIAPCurrency].ToString(),
				fbParams
			);
		}
	}

	public TimedAnalyticsEvent StartTimedEvent(string eventName,
	                                           Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		return new ActiveEvent(eventName, eventParams);
	}

	// Returns true if initialized
	private static bool CheckInitialized()
	{
		if (!FB.IsInitialized)
		{
			UnityEngine.Debug.LogWarning("FB analytics event ignored because FB API is not yet initialized.");
		}
		return FB.IsInitialized;
	}

	private class ActiveEvent : TimedAnalyticsEvent
	{
		public readonly String name;
		private bool ended;
		/// <summary>
		/// Kept from the start because the level number is read from the start parameters, while
		/// the end reason comes from the end parameters.
		/// </summary>
		private readonly Dictionary<AnalyticsParameter, AnalyticsValue> startParams;

		public ActiveEvent(String name, Dictionary<AnalyticsParameter, AnalyticsValue> startParams)
		{
			this.name = name;
			this.ended = false;
			this.startParams = startParams;
		}

		public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
		{
			if (ended)
			{
				UnityEngine.Debug.LogWarning("Timed analytics event ended twice: " + name);
				return;
			}
			// Set before the initialization check, so a level ended before the SDK is ready is
			// dropped for good, not retried.
			ended = true;

			if (name == "level")
			{
				if (!CheckInitialized())
				{
					return;
				}
				// Parsed from the raw value, not the bucket label; a string that is not an integer
				// makes int.Parse throw.
				var seqNum = int.Parse(startParams[Analytics.paramLevelNumber].ToUnbucketedString());
				var fbParams = new Dictionary<string, object>();
				if (seqNum <= 0)
				{
					// Levels numbered 0 or below are tutorials counted back from
					// numInitialTutorials: if it were 3, seqNum -2 would give "Tutorial1" and
					// seqNum 0 would give "Tutorial3".
					fbParams["fb_level"] = "Tutorial" + (Level.numInitialTutorials + seqNum);
					if (seqNum == 0 && additionalParams[Analytics.paramEndReason].ToString() == "level_won")
					{
						FB.LogAppEvent("fb_mobile_tutorial_completion");
					}
				}
				else
				{
					fbParams["fb_level"] = "PostTutorial" + seqNum;
				}
				fbParams["absolute_level_num"] = seqNum;
				fbParams[Analytics.paramEndReason.name] = additionalParams[Analytics.paramEndReason].ToString();
				// "1" only when the end reason is "level_won"; any other reason gives "0".
				fbParams["fb_success"] = additionalParams[Analytics.paramEndReason].ToString() == "level_won" ? "1" : "0";
				// Note: we don't know the score, but we can get that from eventdb.
				FB.LogAppEvent("fb_mobile_level_achieved", null, fbParams);
			}
		}
	}
}
