using System;

public class Bucketer
{
	readonly Bucket[] sortedBuckets;

	/// <summary>
	/// Buckets must be contiguous and together cover every double: the first starts at negative
	/// infinity, the last ends at positive infinity, and each max equals the next min.
	/// </summary>
	public Bucketer(Bucket[] sortedBuckets)
	{
		this.sortedBuckets = sortedBuckets;

		if (sortedBuckets.Length == 0)
		{
			throw new ArgumentException("Need at least 1 bucket");
		}
		if (!Double.IsNegativeInfinity(sortedBuckets[0].minInclusive))
		{
			throw new ArgumentException("Firsts bucket (the underflow bucket) must start with negative infinity");
		}
		if (!Double.IsPositiveInfinity(sortedBuckets[sortedBuckets.Length - 1].maxExclusive))
		{
			throw new ArgumentException("Last bucket (the overflow bucket) must end with positive infinity");
		}
		for (var i = 0; i < sortedBuckets.Length - 1; i++)
		{
			if (sortedBuckets[i].maxExclusive != sortedBuckets[i + 1].minInclusive)
			{
				throw new ArgumentException("Bucket min/max don't match at " + i);
			}
		}
	}

	public Bucket GetBucket(double value)
	{
		// The buckets are in increasing order, so find the first entry whose max is bigger than our value: those
		// are mutually exclusive and cover all numbers.
		for (var i = 0; i < sortedBuckets.Length; i++)
		{
			// Buckets are contiguous and ascending, so the first max above the value gives the
			// only bucket that holds it; positive infinity goes to the last, overflow bucket.
			if (value < sortedBuckets[i].maxExclusive || Double.IsPositiveInfinity(value) && i == sortedBuckets.Length - 1)
			{
				return sortedBuckets[i];
			}
		}

		// This can happen if we have e.g. a NaN value, since NaNs are not comparable, and hence the above for-loop
		// cannot find it. Just log an error and return some bucket.
		UnityEngine.Debug.LogError("No bucket found for value " + value);
		// Only NaN gets here, since it fails every comparison; it is reported in the underflow
		// bucket.
		return sortedBuckets[0];
	}

	/// <summary>
	/// With breaks 1 "a" and 5 "b" this gives "&lt;a" below 1, "a-b" for 1 up to 5, and "&gt;b"
	/// from 5 up. Needs at least one break; equal breaks make an empty bucket, which Bucket
	/// rejects.
	/// </summary>
	public static Bucketer OfDoubles(params LabeledNumber[] breaks)
	{
		var buckets = new Bucket[breaks.Length + 1];

		var firstBreak = breaks[0];
		var lastBreak = breaks[breaks.Length - 1];

		var lastNum = new LabeledNumber(Double.NegativeInfinity, "...");
		for (var i = 0; i < breaks.Length; i++)
		{
			if (breaks[i].num < lastNum.num)
			{
				throw new ArgumentException("breaks must be in increasing order");
			}
			var label = i == 0 ? "<" + firstBreak.label : lastNum.label + "-" + breaks[i].label;

			buckets[i] = new Bucket(lastNum.num, breaks[i].num, label);
			lastNum = breaks[i];
		}
		buckets[buckets.Length - 1] = new Bucket(lastBreak.num, Double.PositiveInfinity, ">" + lastBreak.label);

		return new Bucketer(buckets);
	}

	/// <summary>
	/// With breaks 1, 2, 5 this gives "&lt;1", "1", "2-4" and "&gt;=5"; each label names the
	/// integers it holds. Needs at least one break.
	/// </summary>
	public static Bucketer OfInts(params int[] breaks)
	{
		var buckets = new Bucket[breaks.Length + 1];

		var lastNum = Double.NegativeInfinity;
		for (var i = 0; i < breaks.Length; i++)
		{
			if (breaks[i] < lastNum)
			{
				throw new ArgumentException("breaks must be in increasing order");
			}

			String label;
			if (i == 0)
			{
				label = "<" + breaks[0];
			}
			else if (breaks[i - 1] + 1 == breaks[i])
			{
				label = "" + breaks[i - 1];
			}
			else
			{
				label = breaks[i - 1] + "-" + (breaks[i] - 1);
			}

			buckets[i] = new Bucket(lastNum, breaks[i], label);
			lastNum = breaks[i];
		}

		var last = breaks[breaks.Length - 1];
		buckets[buckets.Length - 1] = new Bucket(last, Double.PositiveInfinity, ">=" + last);

		return new Bucketer(buckets);
	}

	/// <summary>
	/// Makes one bucket per integer from first to last, plus the underflow and "&gt;=last" buckets.
	/// Requires first &lt;= last.
	/// </summary>
	public static Bucketer OfAllIntsInRange(int first, int last)
	{
		var allInts = new int[last - first + 1];
		for (var i = first; i <= last; i++)
		{
			allInts[i - first] = i;
		}
		return OfInts(allInts);
	}
}

public struct Bucket
{
	public readonly double minInclusive;
	public readonly double maxExclusive;

	// e.g "[5, 15)" or "[6.5, 10.2)"
	public readonly String asString;

	public Bucket(double minInclusive, double maxExclusive, String asString)
	{
		if (minInclusive < maxExclusive)
		{
			this.minInclusive = minInclusive;
			this.maxExclusive = maxExclusive;
			this.asString = asString;
		}
		else
		{
			throw new ArgumentException("minInclusive must be strictly less than maxExclusive");
		}
	}

	public override string ToString()
	{
		return asString;
	}
}

public struct LabeledNumber
{
	public readonly double num;
	public readonly String label;

	public LabeledNumber(double num, String label)
	{
		this.num = num;
		this.label = label;
	}
}
