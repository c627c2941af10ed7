/*
 * Checks day, month and span counts between two times, with their sign, clamping and minimum
 * rules.
 */
using System;
using Xunit;

public class DateTimeUtilsTests
{
	[Fact]
	public void CountsMidnightsAndMonthChangesCrossed()
	{
		var monLate = new DateTime(2024, 12, 30, 23, 0, 0);
		var tueEarly = new DateTime(2024, 12, 31, 1, 0, 0);

		// Midnights are signed by direction, and 22 hours within one day count none.
		Assert.Equal(1, DateTimeUtils.GetMidnightsBetweenDates(monLate, tueEarly));
		Assert.Equal(-1, DateTimeUtils.GetMidnightsBetweenDates(tueEarly, monLate));
		Assert.Equal(0, DateTimeUtils.GetMidnightsBetweenDates(tueEarly, tueEarly.AddHours(22)));
		// Month changes count 1 in either direction.
		Assert.Equal(1, DateTimeUtils.GetMonthChangesBetweenDates(tueEarly, new DateTime(2025, 1, 1)));
		Assert.Equal(1, DateTimeUtils.GetMonthChangesBetweenDates(new DateTime(2025, 1, 1), tueEarly));
		Assert.Equal(30, DateTimeUtils.GetSecondsUntilMidnight(new DateTime(2024, 12, 31, 23, 59, 30)));
	}

	[Fact]
	public void ClampsSpansToIntAndToTheGivenMinimum()
	{
		var start = new DateTime(2024, 1, 1);

		// Thirty days is 2,592,000,000 ms, past int.MaxValue (2,147,483,647), so the result
		// clamps; the reverse span clamps to int.MinValue.
		Assert.Equal(int.MaxValue, DateTimeUtils.GetMillisBetweenDates(start, start.AddDays(30)));
		Assert.Equal(int.MinValue, DateTimeUtils.GetMillisBetweenDates(start.AddDays(30), start));
		Assert.Equal(90, DateTimeUtils.GetSecondsBetweenDates(start, start.AddSeconds(90)));
		// The third argument is a lower bound, so -90 seconds becomes 0.
		Assert.Equal(0, DateTimeUtils.GetSecondsBetweenDates(start.AddSeconds(90), start, 0));
		Assert.Equal(1500, DateTimeUtils.GetMillisBetweenDates(start, start.AddSeconds(1.5), 0));
	}
}
