using System;
using System.Collections.Generic;

internal static class AnalyticsUtils
{
	/// <summary>
	/// Maps the name of each parameter that the predicate keeps to its value's ToString.
	/// </summary>
	public static Dictionary<String, String> SelectParamsAsBucketed(
		Dictionary<AnalyticsParameter, AnalyticsValue> eventParams, Func<AnalyticsParameter, AnalyticsValue, bool> predicate)
	{
		return SelectParams(eventParams, predicate, value => value.ToString());
	}

	/// <summary>
	/// Maps the name of each parameter that the predicate keeps to its value's ToUnbucketedString.
	/// </summary>
	public static Dictionary<String, String> SelectParamsAsUnbucketed(
		Dictionary<AnalyticsParameter, AnalyticsValue> eventParams, Func<AnalyticsParameter, AnalyticsValue, bool> predicate)
	{
		return SelectParams(eventParams, predicate, value => value.ToUnbucketedString());
	}

	private static Dictionary<String, String> SelectParams(Dictionary<AnalyticsParameter, AnalyticsValue> eventParams,
	                                                       Func<AnalyticsParameter, AnalyticsValue, bool> predicate,
	                                                       Func<AnalyticsValue, String> toString)
	{
		var selected = new Dictionary<String, String>();
		foreach (var entry in eventParams)
		{
			if (predicate(entry.Key, entry.Value))
			{
				selected.Add(entry.Key.name, toString(entry.Value));
			}
		}
		return selected;
	}
}
