/*
 * Queues each analytics event as a JSON record in a disk-backed queue capped at maxStorageBytes,
 * then posts the queued records in batches to eventsUrl. Events, timed-event starts and ends, and
 * first-seen errors all go through EnqueueEvent, which adds event name, id, device, session and
 * timestamp fields. StartSendingUnsentEvents is called by FlushAsync and by a GentlePoller. It
 * runs one request at a time and, in the post's continuation, removes only the records it sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.MiniJSON;
using Ralbevel;
using UnityEngine;

internal class EventdbAnalyticsBackend : AnalyticsBackend
{
	private const long maxStorageBytes = 4*1024*1024;
	private readonly String playerId;
	/// <summary>
	/// A new Guid for each backend instance, stamped on every record it queues.
	/// </summary>
	private readonly Guid sessionId;
	private readonly String eventsUrl;
	private HttpClient httpClient;
	/// <summary>
	/// Stack traces of errors already turned into events, so each distinct trace is sent once per
	/// instance.
	/// </summary>
	private HashSet<string> stackTracesAlreadyReported;
	/// <summary>
	/// Starts at 0 for each instance and goes up by one for each LogEvent or StartTimedEvent, error
	/// events included; an end record reuses its start's id.
	/// </summary>
	private int nextEventId;
	private DiskCachedQueue<String> unsentEvents;
	private GentlePoller sender;
	private CoroutineTask sendingTask;

	private static class CommonParamNames
	{
		public static readonly String eventName = "ev";
		public static readonly String eventId = "eid";
		public static readonly String deviceId = "dev";
		public static readonly String sessionId = "sess";
		public static readonly String timestamp = "t";
	}

	/// <summary>
	/// Records are kept on disk until they reach eventsUrl, sent on each flush and every 30 seconds.
	/// </summary>
	public EventdbAnalyticsBackend(String playerId, String eventsUrl)
	{
		this.playerId = playerId;
		sessionId = Guid.NewGuid();
		this.eventsUrl = eventsUrl;
		httpClient = new HttpClient();
		stackTracesAlreadyReported = new HashSet<string>();
		nextEventId = 0;
		unsentEvents = new DiskCachedQueue<String>(Path.Combine(Application.persistentDataPath, "unsent_analytics_events"),
		                                           maxStorageBytes);
		// Starts as an already completed task, so the first send is not refused as already in
		// progress.
		sendingTask = CoroutineTask.Successful();
		sender = new GentlePoller(StartSendingUnsentEvents, TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(10));
	}

	public void LogEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		int eventId = nextEventId++;
		EnqueueEvent(eventName, eventId, eventParams);
	}

	public TimedAnalyticsEvent StartTimedEvent(String eventName,
	                                           Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		int eventId = nextEventId++;
		EnqueueEvent(eventName + "_start", eventId, eventParams);
		return new ActiveEvent(this, eventName, eventId);
	}

	public void HandleLogMessage(String logString, String stackTrace, LogType type)
	{
		if (type == UnityEngine.LogType.Assert || type == UnityEngine.LogType.Error || type == UnityEngine.LogType.Exception)
		{
			// HashSet.Add returns false for a trace seen before, which skips repeats.
			if (stackTracesAlreadyReported.Add(stackTrace))
			{
				var errorParams = new Dictionary<AnalyticsParameter, AnalyticsValue>();
				errorParams.Add("type", type.ToString());
				errorParams.Add("msg", logString);
				errorParams.Add("backtrace", stackTrace);
				LogEvent("error", errorParams);
			}
		}
	}

	void EnqueueEvent(String eventName, int eventId, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		Dictionary<String, String> paramDict = AnalyticsUtils.SelectParamsAsUnbucketed(eventParams, (_, __) => true);

		// These keys are added after the caller's parameters; if one of those already uses a key
		// such as "ev" or "t", Dictionary.Add throws ArgumentException.
		paramDict.Add(CommonParamNames.eventName, eventName);
		paramDict.Add(CommonParamNames.eventId, eventId.ToString());
		paramDict.Add(CommonParamNames.deviceId, playerId.ToString());
		paramDict.Add(CommonParamNames.sessionId, sessionId.ToString());
		paramDict.Add(CommonParamNames.timestamp, TimeUtils.GetCurrentUnixTimestampSeconds().ToString());

		String record = Json.Serialize(paramDict);
		if (record != String.Empty)
		{
			unsentEvents.TryEnqueue(record);
		}
		else
		{
			Debug.LogError("Record of type " + eventName + " serialized to empty string. Discarding.");
		}
	}

	public void FlushAsync()
	{
		StartSendingUnsentEvents();
	}

	private CoroutineTask StartSendingUnsentEvents()
	{
		// Overlapping sends are refused with a failed task instead of waiting.
		if (!sendingTask.hasCompleted)
		{
			return CoroutineTask.FromException(new Exception("Already sending"));
		}

		if (unsentEvents.Count > 0)
		{
			String[] events;
			try
			{
				events = unsentEvents.ToArray();
			}
			catch (Exception e)
			{
				var msg = "Failed to read unsent events, so clearing queue: " + e;
				Debug.LogError(msg);
				// If the stored records can't be read, all of them are dropped, so later events
				// can still be queued and sent.
				unsentEvents.Clear();
				return CoroutineTask.FromException(new Exception(msg));
			}

			WorkAroundEmptyEvents(events);

			// Records are already JSON objects, so they are joined as array elements: {"ev":"a"}
			// and {"ev":"b"} become {"events":[{"ev":"a"},{"ev":"b"}]}.
			var json = "{\"events\":[" + String.Join(",", events) + "]}";
			// Counted before the post, so records queued while the request is in flight are not
			// removed by it.
			var numEventsToSend = events.Length;

			sendingTask = httpClient.PostJsonString(eventsUrl, json, new Deadline(15))
			                        .IgnoreBody()
			                        .LogAndRethrowException("sending analytics records")
			                        .AndThen(() =>
			                        {
				                        for (var i = 0; i < numEventsToSend; i++)
				                        {
					                        unsentEvents.TryDequeue();
				                        }
			                        });
			return sendingTask;
		}
		else
		{
			return CoroutineTask.Successful();
		}
	}

	private void WorkAroundEmptyEvents(String[] events)
	{
		// Empty strings in the middle of the events aren't handled correctly,
		// so we replace any empty strings with an empty JSON string. We log an
		// error locally, as this shouldn't happen often.
		for (int i = 0; i < events.Length; i++)
		{
			if (events[i] == String.Empty)
			{
				Debug.LogError("Dequeued an empty event from storage.");
				// For stored records {"ev":"a"}, an empty one and {"ev":"b"}, the array becomes
				// [{"ev":"a"},"",{"ev":"b"}].
				events[i] = "\"\"";
			}
		}
	}

	private class ActiveEvent : TimedAnalyticsEvent
	{
		private readonly EventdbAnalyticsBackend backend;
		private readonly String name;
		private readonly int eventId;
		private bool ended;

		public ActiveEvent(EventdbAnalyticsBackend backend, String name, int eventId)
		{
			this.backend = backend;
			this.name = name;
			this.eventId = eventId;
			this.ended = false;
		}

		public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
		{
			if (!ended)
			{
				ended = true;
				// Uses the same id as the start record, with an "_end" suffix, so start and end
				// can be paired.
				backend.EnqueueEvent(name + "_end", eventId, additionalParams);
			}
			else
			{
				Debug.LogWarning("Timed analytics event ended twice: " + name);
			}
		}
	}
}
