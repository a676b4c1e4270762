// Stand-in for the game's eventdb server: listens on 127.0.0.1 at the port given on the command
// line, answers each POST with 200 and prints each event that it received, one a line.
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public static class EventdbServer
{
	public static void Main(String[] args)
	{
		Listen(int.Parse(args[0]), Console.WriteLine);
		Console.WriteLine("eventdb server stand-in listening on 127.0.0.1:" + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}

	/// <summary>
	/// Serves until the returned listener is stopped, handing each event of a POST's
	/// {"events":[...]} to onEvent as JSON before it answers.
	/// </summary>
	public static HttpListener Listen(int port, Action<String> onEvent)
	{
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		_ = Serve(listener, onEvent);
		return listener;
	}

	static async Task Serve(HttpListener listener, Action<String> onEvent)
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				// The listener was stopped.
				return;
			}
			using (var reader = new StreamReader(context.Request.InputStream))
			using (var body = JsonDocument.Parse(await reader.ReadToEndAsync()))
			{
				foreach (var ev in body.RootElement.GetProperty("events").EnumerateArray())
				{
					onEvent(ev.GetRawText());
				}
			}
			context.Response.StatusCode = 200;
			context.Response.Close();
		}
	}
}
