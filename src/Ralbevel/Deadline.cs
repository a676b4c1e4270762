/*
 * Fixes a UTC instant a given number of seconds after construction; HttpClient turns it into a
 * timeout.
 */
using System;

namespace Ralbevel
{
	public class Deadline
	{
		public readonly DateTime time;

		public Deadline(double seconds)
		{
			time = DateTime.UtcNow.AddSeconds(seconds);
		}
	}
}
