using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Xunit;

// The stand-ins keep static state (the console, FB.IsInitialized, the Unity log), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Output
{
	/// <summary>
	/// What the action prints, through the stand-ins and the Unity log.
	/// </summary>
	public static String Of(Action action)
	{
		var writer = new StringWriter();
		var old = Console.Out;
		Console.SetOut(writer);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(old);
		}
		return writer.ToString();
	}
}

static class Params
{
	public static Dictionary<AnalyticsParameter, AnalyticsValue> Of(AnalyticsParameter param, AnalyticsValue value)
	{
		return new Dictionary<AnalyticsParameter, AnalyticsValue> { { param, value } };
	}
}

/// <summary>
/// The eventdb server stand-in on a free loopback port, keeping the events that it receives.
/// </summary>
class Server : IDisposable
{
	public readonly int port;
	private readonly List<JsonElement> received = new List<JsonElement>();
	private HttpListener listener;

	public Server()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		port = ((IPEndPoint) probe.LocalEndpoint).Port;
		probe.Stop();
	}

	public String url
	{
		get { return "http://127.0.0.1:" + port + "/events"; }
	}

	public Server Start()
	{
		listener = EventdbServer.Listen(port, ev =>
		{
			lock (received)
			{
				received.Add(JsonDocument.Parse(ev).RootElement.Clone());
			}
		});
		return this;
	}

	/// <summary>
	/// Flushes until at least count events of the player have arrived, or ten seconds pass; gives
	/// all of that player's events.
	/// </summary>
	public List<JsonElement> WaitForEvents(String playerId, int count, Action flush)
	{
		var deadline = DateTime.UtcNow.AddSeconds(10);
		while (true)
		{
			List<JsonElement> events;
			lock (received)
			{
				events = received.Where(ev => ev.GetProperty("dev").GetString() == playerId).ToList();
			}
			if (events.Count >= count || DateTime.UtcNow > deadline)
			{
				return events;
			}
			flush();
			Thread.Sleep(50);
		}
	}

	public void Dispose()
	{
		listener?.Close();
	}
}
