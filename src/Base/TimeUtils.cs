using System;

namespace LogUtils.Base
{
    /// <summary>
    /// Provides static utility methods for the manipulation of times.
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// Quickly compares two dates to see if the time portion 
        /// is within a certain number of milliseconds.
        /// </summary>
        /// <param name="time_1">First time</param>
        /// <param name="time_2">Second time</param>
        /// <param name="diff_apx_ms">The tolerance, in milliseconds, to which these two times can differ and still 
        /// be considered approximately equal.</param>
        /// <returns>Returns -1 if time_2 is after time_1, 1 if time_2 is before time_1, and 0 
        /// if time_2 is within diff_apx_ms of time_1.</returns>
        public static int CompareTimeApx(DateTime time_1, DateTime time_2, double diff_apx_ms)
        {
            // The sign comes from the raw span and the size from its absolute value. A difference
            // exactly equal to diff_apx_ms still counts as equal. For example, time_1 10:00:00.000
            // and time_2 10:00:00.300 with tolerance 250 give a span of -300 ms, so the result is
            // -1.
            TimeSpan span = time_1 - time_2;
            double tmp_span_ms = span.Duration().TotalMilliseconds;
            if (tmp_span_ms > diff_apx_ms)
            {
                if (span.TotalMilliseconds < 0)
                {
                    return -1;
                }
                else if (span.TotalMilliseconds > 0)
                {
                    return 1;
                }
            }

            return 0;
        }
        /// <summary>
        /// Rounds a time to an interval boundary counted from the start of its day.  If the time 
        /// is not on a boundary, round_prior determines whether to return the prior, or the next 
        /// interval boundary.  Intervals under one second return the time unchanged.
        /// </summary>
        /// <param name="time">The time to be rounded</param>
        /// <param name="interval">The Timespan interval.</param>
        /// <param name="round_prior">True to round to the prior boundary, false to round to the next boundary.</param>
        /// <returns></returns>
        public static DateTime RoundToInterval(DateTime time, TimeSpan interval, bool round_prior)
        {
            // Steps one interval at a time from midnight, so a one-second interval late in the day
            // takes tens of thousands of steps. For example, 10:07 with 15 minutes stops at 10:15,
            // and round_prior gives 10:00. Rounding up from 23:50 lands on midnight of the next
            // day.
            DateTime ref_date = new DateTime(time.Year, time.Month, time.Day);
            DateTime current_date = ref_date;
            if (interval >= TimeSpan.FromSeconds(1))
            {
                while (current_date < time)
                {
                    current_date += interval;
                }
                if (current_date != time)
                {
                    if (round_prior) current_date -= interval;
                }
            }
            else
            {
                current_date = time;
            }
            return current_date;
        }
    }
}
