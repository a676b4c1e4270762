using System;

public abstract class AnalyticsValue
{
	public abstract override String ToString();

	/// <summary>
	/// The exact value, for services that accept raw values; a plain value gives its ToString.
	/// </summary>
	public virtual String ToUnbucketedString()
	{
		return ToString();
	}

	public static implicit operator AnalyticsValue(String value)
	{
		return new PlainValue(value);
	}

	private class PlainValue : AnalyticsValue
	{
		private readonly String value;

		public PlainValue(String value)
		{
			this.value = value;
		}

		public override String ToString()
		{
			return value;
		}
	}
}
