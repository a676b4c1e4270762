/*
 * Runs EventdbAnalyticsBackend against a local Server and checks what arrives: each record sent
 * once, unsent records kept on disk for a later flush, and error logs turned into events. The
 * tests share the queue file under persistentDataPath, so the constructor deletes it and Dispose
 * waits for it to empty before stopping the server. Each test uses its own player id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Ralbevel;
using UnityEngine;
using Xunit;

public class EventdbTests : IDisposable
{
	private static readonly String queuePath = Path.Combine(Application.persistentDataPath, "unsent_analytics_events");
	/// <summary>
	/// A new server is made for each test, since xUnit builds a new instance per test. A test
	/// starts it only when it wants uploads to succeed.
	/// </summary>
	private readonly Server server = new Server();

	public EventdbTests()
	{
		// Each test starts with no records left on disk.
		File.Delete(queuePath);
	}

	public void Dispose()
	{
		// Waits until the last upload has taken its records off the disk, so that it can't take
		// the next test's records instead.
		var unsent = new DiskCachedQueue<String>(queuePath, 0);
		// Gives up after 10 s, so a stuck upload delays the next test but doesn't hang the whole
		// run.
		SpinWait.SpinUntil(() => unsent.Count == 0, 10000);
		server.Dispose();
	}

	private static String[] Names(List<JsonElement> events)
	{
		// Each received event carries its name in its ev field.
		return events.Select(ev => ev.GetProperty("ev").GetString()).ToArray();
	}

	[Fact]
	public void FlushSendsEventsAndTimedEventsOnceEach()
	{
		server.Start();
		var eventdb = new EventdbAnalyticsBackend("player1", server.url);
		eventdb.LogEvent("iap_bought", Params.Of(Analytics.paramIAPName, "gems"));
		var level = eventdb.StartTimedEvent("level", Params.Of(Analytics.paramLevelNumber,
			new BucketedAnalyticsValue(3, Bucketer.OfInts(1, 5))));
		level.End(Params.Of(Analytics.paramEndReason, "level_won"));
		eventdb.FlushAsync();

		// Three events from one flush: the start and the end of the timed event arrive as separate
		// records. The flush has already happened, so the action passed is empty.
		var events = server.WaitForEvents("player1", 3, () => { });
		Assert.Equal(new[] { "iap_bought", "level_start", "level_end" }, Names(events));
		Assert.Equal("gems", events[0].GetProperty("iap_name").GetString());
		// The level number is sent raw, as 3, not as the label of its bucket [1, 5).
		Assert.Equal("3", events[1].GetProperty("level_num").GetString());
		// The start and end of one timed event share an eid that the purchase lacks, and records
		// from one backend share sess.
		Assert.Equal(events[1].GetProperty("eid").GetString(), events[2].GetProperty("eid").GetString());
		Assert.NotEqual(events[0].GetProperty("eid").GetString(), events[1].GetProperty("eid").GetString());
		Assert.Equal(events[0].GetProperty("sess").GetString(), events[2].GetProperty("sess").GetString());
		var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		// t holds Unix seconds from within the last minute.
		Assert.InRange(long.Parse(events[0].GetProperty("t").GetString()), now - 60, now);

		// Sent records are gone from the queue: the next upload holds only the new one.
		eventdb.LogEvent("second", new Dictionary<AnalyticsParameter, AnalyticsValue>());
		// The list must hold exactly these four names in order, so a record sent a second time
		// would show up as an extra entry.
		events = server.WaitForEvents("player1", 4, eventdb.FlushAsync);
		Assert.Equal(new[] { "iap_bought", "level_start", "level_end", "second" }, Names(events));
	}

	[Fact]
	public void UnsentRecordsStayForALaterFlush()
	{
		// The server is not started yet, so this first flush fails.
		var eventdb = new EventdbAnalyticsBackend("player2", server.url);
		eventdb.LogEvent("offline", new Dictionary<AnalyticsParameter, AnalyticsValue>());
		var failed = new ManualResetEventSlim();
		Application.LogCallback onLog = (condition, stackTrace, type) =>
		{
			// Matches the start of the error message logged when an upload fails.
			if (condition.StartsWith("Failed sending analytics records"))
			{
				failed.Set();
			}
		};
		Application.logMessageReceived += onLog;
		eventdb.FlushAsync();
		// Waits for the logged failure, for up to 10 s, instead of sleeping for a fixed time.
		Assert.True(failed.Wait(10000));
		Application.logMessageReceived -= onLog;

		server.Start();
		// Once the server runs, a later flush sends the record kept from the failed attempt.
		Assert.Equal(new[] { "offline" }, Names(server.WaitForEvents("player2", 1, eventdb.FlushAsync)));
	}

	[Fact]
	public void ErrorsAreReportedOncePerStackTrace()
	{
		server.Start();
		var eventdb = new EventdbAnalyticsBackend("player3", server.url);
		eventdb.HandleLogMessage("boom", "at A", LogType.Error);
		// This has the same stack trace as the first message, so it adds no event. The Log message
		// is not reported, but the Exception is, which gives two events in all.
		eventdb.HandleLogMessage("boom again", "at A", LogType.Error);
		eventdb.HandleLogMessage("note", "at B", LogType.Log);
		eventdb.HandleLogMessage("thrown", "at C", LogType.Exception);

		var events = server.WaitForEvents("player3", 2, eventdb.FlushAsync);
		Assert.Equal(new[] { "error", "error" }, Names(events));
		// The error event carries the log type's name, the message and the stack trace.
		Assert.Equal(new[] { "Error", "boom", "at A" },
		             new[] { "type", "msg", "backtrace" }.Select(key => events[0].GetProperty(key).GetString()));
		Assert.Equal("thrown", events[1].GetProperty("msg").GetString());
	}

	[Fact]
	public void ANewBackendSendsTheRecordsLeftOnDisk()
	{
		// Logged with no server running, so the record stays on disk.
		new EventdbAnalyticsBackend("player4", server.url).LogEvent("left", new Dictionary<AnalyticsParameter, AnalyticsValue>());
		server.Start();
		var next = new EventdbAnalyticsBackend("player5", server.url);
		// A second backend, for another player, uploads the record left by the first, and the
		// record keeps player4's id.
		Assert.Equal(new[] { "left" }, Names(server.WaitForEvents("player4", 1, next.FlushAsync)));
	}

	[Fact]
	public void TheStartSendsEventsWithPlatformAndVersionAndErrorLogs()
	{
		server.Start();
		Analytics.Init("player6", server.url);
		var output = Output.Of(() =>
		{
			Analytics.LogEvent("iap_bought", new Dictionary<AnalyticsParameter, AnalyticsValue>
			{
				{ Analytics.paramIAPName, "gems" }, { Analytics.paramIAPPrice, "0.99" }, { Analytics.paramIAPCurrency, "USD" }
			});
			UnityEngine.Debug.LogError("start failed");
			Analytics.Flush();
		});
		Assert.Contains("FB.LogPurchase 0.99 USD", output);
		// The error log reached Flurry through the handler that Init subscribed.
		Assert.Contains("Flurry.LogEvent app_error", output);

		var events = server.WaitForEvents("player6", 2, Analytics.Flush);
		Assert.Equal(new[] { "iap_bought", "error" }, Names(events));
		// Analytics added platform and app_version to the purchase, and the error event came from
		// Debug.LogError through the same log handler.
		Assert.Equal(Application.platform.ToString(), events[0].GetProperty("platform").GetString());
		Assert.Equal(Constants.gameVersion, events[0].GetProperty("app_version").GetString());
		Assert.Equal("start failed", events[1].GetProperty("msg").GetString());
	}
}
