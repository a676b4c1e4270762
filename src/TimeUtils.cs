/*
 * Gives the current UTC time as whole Unix seconds, with any fraction dropped.
 */
using System;

internal static class TimeUtils
{
	public static long GetCurrentUnixTimestampSeconds()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
