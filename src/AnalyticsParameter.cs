using System;

public class AnalyticsParameter
{
	public readonly String name;

	/// <summary>
	/// A parameter with many distinct values, which string-only services such as Flurry don't get.
	/// </summary>
	public readonly bool highCardinality;

	public AnalyticsParameter(String name, bool highCardinality = false)
	{
		this.name = name;
		this.highCardinality = highCardinality;
	}

	public static implicit operator AnalyticsParameter(String name)
	{
		return new AnalyticsParameter(name);
	}
}
