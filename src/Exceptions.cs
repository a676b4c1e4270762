using System;

internal static class Exceptions
{
	/// <summary>
	/// Runs the action; an exception that it throws is logged as an error and not rethrown.
	/// </summary>
	public static void LogAndSwallowExceptions(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("Swallowed exception: " + e);
		}
	}
}
