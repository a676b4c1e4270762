/*
 * Tests how Bucketer sorts numbers into labelled ranges. The tests cover the factories OfDoubles,
 * OfInts and OfAllIntsInRange, the constructor's rule that the buckets must cover every double,
 * the handling of NaN, and the two strings a BucketedAnalyticsValue gives.
 */
using System;
using System.Globalization;
using Xunit;

public class BucketerTests
{
	[Fact]
	public void OfDoublesLabelsEachRangeByItsBreaks()
	{
		// Breaks at 1 and 5 make three buckets: below 1, from 1 up to but not including 5, and 5
		// upward. The checks at 1 and 5 show that each bucket includes its lower end.
		var bucketer = Bucketer.OfDoubles(new LabeledNumber(1, "a"), new LabeledNumber(5, "b"));
		Assert.Equal("<a", bucketer.GetBucket(0.99).ToString());
		Assert.Equal("a-b", bucketer.GetBucket(1).ToString());
		Assert.Equal("a-b", bucketer.GetBucket(4.99).ToString());
		Assert.Equal(">b", bucketer.GetBucket(5).ToString());
	}

	[Fact]
	public void OfIntsLabelsNameTheIntegersHeld()
	{
		var bucketer = Bucketer.OfInts(1, 2, 5);
		Assert.Equal("<1", bucketer.GetBucket(0).ToString());
		// Integer breaks make labels that name the integers held: [1, 2) holds only 1, so its
		// label is 1, and [2, 5) holds 2 to 4.
		Assert.Equal("1", bucketer.GetBucket(1).ToString());
		Assert.Equal("2-4", bucketer.GetBucket(2).ToString());
		Assert.Equal("2-4", bucketer.GetBucket(4).ToString());
		Assert.Equal(">=5", bucketer.GetBucket(5).ToString());
	}

	[Fact]
	public void OfAllIntsInRangeGivesOneBucketPerInteger()
	{
		var bucketer = Bucketer.OfAllIntsInRange(0, 2);
		Assert.Equal("<0", bucketer.GetBucket(-1).ToString());
		Assert.Equal("0", bucketer.GetBucket(0).ToString());
		// 1.5 lands in the bucket that starts at 1, so a fraction counts toward the integer below
		// it.
		Assert.Equal("1", bucketer.GetBucket(1.5).ToString());
		Assert.Equal(">=2", bucketer.GetBucket(2).ToString());
	}

	[Fact]
	public void ConstructorRefusesBucketsThatDontCoverEveryDouble()
	{
		var inf = Double.PositiveInfinity;
		// The messages are compared exactly, so any change to the constructor's wording breaks
		// this test.
		Assert.Equal("Need at least 1 bucket",
		             Assert.Throws<ArgumentException>(() => new Bucketer(new Bucket[0])).Message);
		Assert.Equal("Firsts bucket (the underflow bucket) must start with negative infinity",
		             Assert.Throws<ArgumentException>(() => new Bucketer(new[] { new Bucket(0, inf, "") })).Message);
		Assert.Equal("Last bucket (the overflow bucket) must end with positive infinity",
		             Assert.Throws<ArgumentException>(() => new Bucketer(new[] { new Bucket(-inf, 0, "") })).Message);
		// Adjacent buckets must share an edge. Here the first ends at 0 and the next starts at 1,
		// which leaves a gap.
		Assert.Equal("Bucket min/max don't match at 0",
		             Assert.Throws<ArgumentException>(() => new Bucketer(new[] { new Bucket(-inf, 0, ""), new Bucket(1, inf, "") })).Message);
		// Breaks given out of order are refused as well.
		Assert.Throws<ArgumentException>(() => Bucketer.OfInts(2, 1));
	}

	[Fact]
	public void NaNGoesToTheUnderflowBucketWithAnError()
	{
		var bucket = new Bucket();
		// NaN fits no range, yet GetBucket still returns the first bucket and logs an error
		// instead of throwing.
		var output = Output.Of(() => bucket = Bucketer.OfInts(1).GetBucket(Double.NaN));
		Assert.Equal("<1", bucket.ToString());
		Assert.Contains("Error: No bucket found for value NaN", output);
	}

	[Fact]
	public void BucketedValueGivesTheLabelAndTheRawNumber()
	{
		var value = new BucketedAnalyticsValue(3, Bucketer.OfInts(1, 2, 5));
		Assert.Equal("2-4", value.ToString());
		// ToString gives the bucket label, and ToUnbucketedString gives the raw number.
		Assert.Equal("3", value.ToUnbucketedString());

		// The raw number keeps a decimal point on a device that writes a comma.
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		var raw = new BucketedAnalyticsValue(2.5, Bucketer.OfInts(1, 2, 5)).ToUnbucketedString();
		CultureInfo.CurrentCulture = culture;
		Assert.Equal("2.5", raw);
	}
}
