/*
 * Tests each backend alone and through the composite, against console stubs, so each call can be
 * checked in the text that Output.Of returns. FB.IsInitialized and the current culture are
 * process-wide, and tests set them; the culture is put back before asserting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class BackendTests
{
	/// <summary>
	/// Accepts every call but throws from FlushAsync, so the test can show the composite carries on
	/// after one backend fails; its StartTimedEvent gives null.
	/// </summary>
	private class BrokenFlushBackend : AnalyticsBackend
	{
		public void LogEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
		{
		}

		public TimedAnalyticsEvent StartTimedEvent(String eventName,
		                                           Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
		{
			return null;
		}

		public void HandleLogMessage(String logString, String stackTrace, LogType type)
		{
		}

		public void FlushAsync()
		{
			throw new InvalidOperationException("flush broke");
		}
	}

	[Fact]
	public void CompositeReachesEveryBackendWhenOneThrows()
	{
		// With this false the Facebook backend prints nothing, as the Facebook test shows, so its
		// KeyNotFoundException would never happen.
		FB.IsInitialized = true;
		var composite = new CompositeAnalyticsBackend(new AnalyticsBackend[]
		{
			new FacebookAnalyticsBackend(), new BrokenFlushBackend(), new DebugLogAnalyticsBackend("")
		});
		var output = Output.Of(() =>
		{
			// Without a price, and without a level number at the level's end, Facebook throws.
			composite.LogEvent("iap_bought", Params.Of(Analytics.paramIAPName, "gems"));
			composite.StartTimedEvent("level", Params.Of("x", "1")).End(Params.Of(Analytics.paramEndReason, "level_won"));
			composite.FlushAsync();
		});
		// The debug-log backend comes after both throwing backends, so its four lines show that
		// each call reached it. The exceptions' text appearing in the output, while the calls
		// return normally, shows that the failures were logged and not thrown out of the
		// composite.
		Assert.Contains("Analytics event: iap_bought {\"iap_name\":\"gems\"}", output);
		Assert.Contains("Analytics event start: level {\"x\":\"1\"}", output);
		Assert.Contains("Analytics event end: level {\"end_reason\":\"level_won\"}", output);
		Assert.Contains("Analytics event flush", output);
		Assert.Contains("KeyNotFoundException", output);
		Assert.Contains("flush broke", output);
	}

	[Fact]
	public void DebugLogWritesEventsWithJsonParamsToTheUnityLog()
	{
		var logged = new List<String>();
		// Keeps only the message text. The handler is removed again right after, so it doesn't
		// collect later tests' messages.
		Application.LogCallback log = (condition, stackTrace, type) => logged.Add(condition);
		Application.logMessageReceived += log;
		Output.Of(() => new DebugLogAnalyticsBackend("[test] ").LogEvent("score",
			Params.Of("points", new BucketedAnalyticsValue(3, Bucketer.OfInts(1, 2, 5)))));
		Application.logMessageReceived -= log;
		// Exactly one message: the prefix, then the event name and its parameters as JSON, with
		// the bucketed value shown as its label. Here 3 falls in the 2-4 bucket of OfInts(1, 2,
		// 5).
		Assert.Equal(new[] { "[test] Analytics event: score {\"points\":\"2-4\"}" }, logged);
	}

	[Fact]
	public void FacebookLogsPurchasesAndLevelsOnceInitialized()
	{
		var facebook = new FacebookAnalyticsBackend();
		var purchase = new Dictionary<AnalyticsParameter, AnalyticsValue>
		{
			{ Analytics.paramIAPName, "gems" }, { Analytics.paramIAPPrice, "0.99" }, { Analytics.paramIAPCurrency, "USD" }
		};
		// Starts and ends a level event, which is how the Facebook backend comes to log a level.
		Action<int, String> playLevel = (number, endReason) => facebook
			.StartTimedEvent("level", Params.Of(Analytics.paramLevelNumber, "" + number))
			.End(Params.Of(Analytics.paramEndReason, endReason));

		FB.IsInitialized = false;
		var beforeInit = Output.Of(() =>
		{
			facebook.LogEvent("iap_bought", purchase);
			playLevel(0, "level_won");
		});
		// Before initialization, neither the purchase nor the level may print anything containing
		// FB.
		Assert.DoesNotContain("FB.", beforeInit);

		FB.IsInitialized = true;
		// The test expects the price and currency as separate fields, with the item name moved to
		// fb_content_id.
		Assert.Contains("FB.LogPurchase 0.99 USD {\"fb_content_id\":\"gems\"}",
		                Output.Of(() => facebook.LogEvent("iap_bought", purchase)));
		// On a device that writes a comma the price is still 0.99, which the stand-in prints as 0,99.
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		var commaDevice = Output.Of(() => facebook.LogEvent("iap_bought", purchase));
		// Restored before the assertion, so a failing assertion can't leave the German culture in
		// place for other tests.
		CultureInfo.CurrentCulture = culture;
		Assert.Contains("FB.LogPurchase 0,99 USD", commaDevice);
		var tutorial = Output.Of(() => playLevel(0, "level_won"));
		// Level's comment numbers the three tutorials -2 to 0, so level 0 is the last tutorial and
		// winning it also counts as completing the tutorial.
		Assert.Contains("FB.LogAppEvent fb_mobile_tutorial_completion", tutorial);
		// Level 0 is the third tutorial, hence the label Tutorial3, while absolute_level_num keeps
		// the raw 0; level_won gives fb_success 1.
		Assert.Contains("FB.LogAppEvent fb_mobile_level_achieved  {\"fb_level\":\"Tutorial3\",\"absolute_level_num\":0," +
		                "\"end_reason\":\"level_won\",\"fb_success\":\"1\"}", tutorial);
		var lost = Output.Of(() => playLevel(3, "level_lost"));
		Assert.DoesNotContain("tutorial_completion", lost);
		// Level 3, past the tutorials, is labelled PostTutorial3, and level_lost gives fb_success
		// 0 and no tutorial completion.
		Assert.Contains("\"fb_level\":\"PostTutorial3\"", lost);
		Assert.Contains("\"fb_success\":\"0\"", lost);
	}

	[Fact]
	public void FlurryGetsBucketedParamsWithoutHighCardinalityPlatformOrVersion()
	{
		// Of the four parameters, only points should reach Flurry, as its bucket label.
		// player_name is marked high-cardinality, and platform and app_version are expected to be
		// dropped too although they are not marked; the trailing False is isTimed.
		var output = Output.Of(() => new FlurryAnalyticsBackend("player").LogEvent("score",
			new Dictionary<AnalyticsParameter, AnalyticsValue>
			{
				{ "points", new BucketedAnalyticsValue(3, Bucketer.OfInts(1, 2, 5)) },
				{ new AnalyticsParameter("player_name", true), "Ann" },
				{ Analytics.paramPlatform, "LinuxPlayer" },
				{ Analytics.paramAppVersion, "1.0" }
			}));
		Assert.Contains("Flurry.LogEventWithParameters score {\"points\":\"2-4\"} False", output);
	}

	[Fact]
	public void FlurryEndsTheActiveTimedEventOfTheSameName()
	{
		var flurry = new FlurryAnalyticsBackend("player");
		var output = Output.Of(() =>
		{
			// The second start has the same name and comes while the first is still open.
			flurry.StartTimedEvent("level", Params.Of("try", "1"));
			flurry.StartTimedEvent("level", Params.Of("try", "2"));
		}).Split('\n');
		// The element at index 1 is not checked. The end of the first event, with empty
		// parameters, must come before the second start.
		Assert.StartsWith("Flurry.LogEventWithParameters level {\"try\":\"1\"} True", output[0]);
		Assert.StartsWith("Flurry.EndTimedEvent level {}", output[2]);
		Assert.StartsWith("Flurry.LogEventWithParameters level {\"try\":\"2\"} True", output[3]);
	}

	[Fact]
	public void FlurryReportsErrorLogMessagesAsAppError()
	{
		var flurry = new FlurryAnalyticsBackend("player");
		// The exact match means only the Error message becomes an app_error event, without its
		// text or trace, and the Log message prints nothing.
		Assert.Equal("Flurry.LogEvent app_error\n", Output.Of(() =>
		{
			flurry.HandleLogMessage("boom", "trace", LogType.Error);
			flurry.HandleLogMessage("fine", "trace", LogType.Log);
		}));
	}
}
