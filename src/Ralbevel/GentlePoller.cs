using System;
using System.Threading.Tasks;

namespace Ralbevel
{
	/// <summary>
	/// Runs poll again and again, the first time one interval after it is made, never while the
	/// last run is going. After a failure it waits twice as long as before, up to maxInterval; a
	/// success brings the interval back.
	/// </summary>
	public class GentlePoller
	{
		private readonly Func<CoroutineTask> poll;
		private readonly TimeSpan interval;
		private readonly TimeSpan maxInterval;

		public GentlePoller(Func<CoroutineTask> poll, TimeSpan interval, TimeSpan maxInterval)
		{
			this.poll = poll;
			this.interval = interval;
			this.maxInterval = maxInterval;
			_ = Run();
		}

		private async Task Run()
		{
			var wait = interval;
			while (true)
			{
				await Task.Delay(wait);
				try
				{
					await poll().task;
					wait = interval;
				}
				catch (Exception)
				{
					// Waits longer before trying again.
					wait = wait * 2 < maxInterval ? wait * 2 : maxInterval;
				}
			}
		}
	}
}
