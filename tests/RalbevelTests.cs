/*
 * Tests GentlePoller's timing with a stopwatch, and DiskCachedQueue's byte limit on a temporary
 * file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ralbevel;
using Xunit;

public class RalbevelTests
{
	[Fact]
	public void PollerBacksOffAfterFailuresAndResetsAfterASuccess()
	{
		var clock = Stopwatch.StartNew();
		var runs = new List<long>();
		var done = new ManualResetEventSlim();
		new GentlePoller(() =>
		{
			runs.Add(clock.ElapsedMilliseconds);
			if (runs.Count == 5)
			{
				done.Set();
			}
			// The first three polls fail and later ones succeed, and the fifth poll sets done.
			return runs.Count <= 3 ? CoroutineTask.FromException(new Exception("down")) : CoroutineTask.Successful();
		}, TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(300));
		Assert.True(done.Wait(10000));

		// 50 ms, then 100 and 200 after failures, 300 at the cap, and 50 again after the success.
		Assert.InRange(runs[0], 45, 1000);
		Assert.InRange(runs[1] - runs[0], 95, 1000);
		Assert.InRange(runs[2] - runs[1], 195, 1000);
		Assert.InRange(runs[3] - runs[2], 295, 1000);
		// The upper bound of 250 ms, below the 300 ms cap, shows that the wait went back to 50 ms
		// after the success.
		Assert.InRange(runs[4] - runs[3], 45, 250);
	}

	[Fact]
	public void QueueRefusesItemsPastItsByteLimit()
	{
		var path = Path.GetTempFileName();
		var queue = new DiskCachedQueue<String>(path, 20);
		Assert.True(queue.TryEnqueue("first"));
		// Each item is stored as its JSON plus a newline. "first" takes 8 bytes, "second item"
		// needs 14 more, making 22 > 20, so it is refused; "2nd" needs 6, bringing the file to 14.
		Assert.False(queue.TryEnqueue("second item"));
		Assert.True(queue.TryEnqueue("2nd"));
		Assert.Equal(new[] { "first", "2nd" }, queue.ToArray());
		File.Delete(path);
	}
}
