/*
 * Sends every analytics call to an array of backends in array order, wrapping each backend's call
 * separately in Exceptions.LogAndSwallowExceptions. Timed events are started on each backend and
 * gathered into one composite handle, whose End goes to every backend handle that was set.
 */
using System;
using System.Collections.Generic;

/**
 * Allows for multiple analytics systems (e.g. Eventdb and Flurry). Events,
 * timed events and log messages are sent to all systems.
 */
internal class CompositeAnalyticsBackend : AnalyticsBackend
{
	/// <summary>
	/// The array is kept as passed in, not copied, and its order decides the call order.
	/// </summary>
	private readonly AnalyticsBackend[] backends;

	public CompositeAnalyticsBackend(AnalyticsBackend[] backends)
	{
		this.backends = backends;
	}

	public void LogEvent(String eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		foreach (var backend in backends)
		{
			Exceptions.LogAndSwallowExceptions(() => backend.LogEvent(eventName, eventParams));
		}
	}

	public TimedAnalyticsEvent StartTimedEvent(String eventName,
	                                           Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
	{
		// One slot per backend at the same index; a slot stays null if that backend's
		// StartTimedEvent call does not assign it.
		var events = new TimedAnalyticsEvent[backends.Length];
		for (var i = 0; i < backends.Length; i++)
		{
			Exceptions.LogAndSwallowExceptions(() => events[i] = backends[i].StartTimedEvent(eventName, eventParams));
		}
		return new CompositeTimedEvent(events);
	}

	public void HandleLogMessage(String logString, String stackTrace, UnityEngine.LogType type)
	{
		foreach (var backend in backends)
		{
			Exceptions.LogAndSwallowExceptions(() => backend.HandleLogMessage(logString, stackTrace, type));
		}
	}

	public void FlushAsync()
	{
		foreach (var backend in backends)
		{
			Exceptions.LogAndSwallowExceptions(backend.FlushAsync);
		}
	}

	private class CompositeTimedEvent : TimedAnalyticsEvent
	{
		private TimedAnalyticsEvent[] events;

		public CompositeTimedEvent(TimedAnalyticsEvent[] events)
		{
			this.events = events;
		}

		public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
		{
			foreach (var ev in events)
			{
				// Null slots are skipped, so a backend whose start produced no handle gets no End
				// call.
				if (ev != null)
				{
					Exceptions.LogAndSwallowExceptions(() => ev.End(additionalParams));
				}
			}
		}
	}
}
