/*
 * Sends JSON by HTTP POST through one shared System.Net.Http client and wraps the pending send in
 * a Request that yields a CoroutineTask. The timeout is whatever time is left to the Deadline when
 * the send starts.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ralbevel
{
	public class HttpClient
	{
		private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

		/// <summary>
		/// POSTs the JSON to url; the request fails on a non-2xx answer, a network error or the
		/// deadline passing.
		/// </summary>
		public Request PostJsonString(String url, String json, Deadline deadline)
		{
			return new Request(Post(url, json, deadline));
		}

		private static async Task Post(String url, String json, Deadline deadline)
		{
			var timeLeft = deadline.time - DateTime.UtcNow;
			// The clamp matters: CancellationTokenSource rejects most negative spans, and exactly
			// -1 ms would mean no timeout, while zero cancels at once.
			using (var cancel = new CancellationTokenSource(timeLeft > TimeSpan.Zero ? timeLeft : TimeSpan.Zero))
			using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
			using (var response = await client.PostAsync(url, content, cancel.Token))
			{
				response.EnsureSuccessStatusCode();
			}
		}

		public class Request
		{
			private readonly Task task;

			internal Request(Task task)
			{
				this.task = task;
			}

			public CoroutineTask IgnoreBody()
			{
				return new CoroutineTask(task);
			}
		}
	}
}
