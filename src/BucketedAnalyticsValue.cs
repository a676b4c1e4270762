using System;
using System.Globalization;

/**
 * This class is mostly useful for wrapped analytics servies, such as Flurry, which
 * require all values to be strings.
 */
internal class BucketedAnalyticsValue : AnalyticsValue
{
	public double value;
	public Bucketer bucketer;

	internal BucketedAnalyticsValue(double value, Bucketer bucketer)
	{
		this.value = value;
		this.bucketer = bucketer;
	}

	/// <summary>
	/// The exact number, for services that accept raw values, with a decimal point in any locale;
	/// ToString gives the bucket label instead.
	/// </summary>
	public override String ToUnbucketedString()
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	public override String ToString()
	{
		return bucketer.GetBucket(value).ToString();
	}
}
