/*
 * Checks that LogEventFilter reads the log type, items and start and end times from a tag/value
 * bag, keeps defaults for missing tags and throws on an unreadable date, and that TimeUtils
 * compares times within a tolerance and rounds them to intervals.
 */
using System;
using LogUtils.Base;
using LogUtils.DataSource.Logs;
using RALDARA.Utilities.Collections;

namespace LogUtilsLib.Tests
{
    // the filter read from parameters, and the time utilities
    public class FilterAndTimeTests
    {
        [Fact]
        public void FilterReadsTypeItemsAndTimesFromABag()
        {
            StringBag bag = new StringBag("", '<', '>');
            // The items value has an empty piece between its two semicolons, and the expected list
            // of two shows that piece is dropped; the start time keeps its half second.
            bag.FromString("<filter.log.type=PQ><filter.items=dataid.1;;dataid.2><filter.time.start=2026-12-14 10:00:00.5>"
                + "<filter.type.a=Vrms><filter.type.b=UNTY>");
            LogEventFilter filter = LogEventFilter.FromBag(bag);
            Assert.Equal(LogEventType.PQ, filter.log_type);
            Assert.Equal(new[] { "dataid.1", "dataid.2" }, filter.items_filter);
            Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0, 500), filter.time_start);
            // The bag has no filter.time.end, so the end must match a filter built with no
            // arguments; no frequency tag is given either, and 60 is expected.
            Assert.Equal(new LogEventFilter().time_end, filter.time_end);
            Assert.Equal(60.0, filter.nominal_frequency);
            Assert.Equal(new[] { "Vrms", "UNTY" }, LogEventFilter.GetItemFilters(bag));

            filter = LogEventFilter.FromBag(new StringBag("[filter.time.end=2026-12-15]"));
            Assert.Equal(LogEventType.UNKNOWN, filter.log_type);
            Assert.Empty(filter.items_filter);
            Assert.Equal(DateTime.MinValue, filter.time_start);
            Assert.Equal(new DateTime(2026, 12, 15), filter.time_end);
            // An unparsable date throws rather than leaving the default.
            Assert.Throws<FormatException>(() => LogEventFilter.FromBag(new StringBag("[filter.time.end=someday]")));

            Assert.Equal(LogEventType.WAVEFORM, LogEventFilter.ParseLogEventType_str("2"));
            Assert.Equal(LogEventType.UNKNOWN, LogEventFilter.ParseLogEventType_str("historical"));
            Assert.Equal(LogEventType.UNKNOWN, LogEventFilter.ParseLogEventType_str(null));
        }

        [Fact]
        public void TimesCompareWithinAToleranceAndRoundToIntervals()
        {
            DateTime t = new DateTime(2026, 12, 14, 10, 0, 0);
            Assert.Equal(-1, TimeUtils.CompareTimeApx(t, t.AddMilliseconds(300), 250));
            Assert.Equal(1, TimeUtils.CompareTimeApx(t.AddMilliseconds(300), t, 250));
            // With a 250 ms tolerance, times 300 ms apart are ordered, while times exactly 250 ms
            // apart count as equal.
            Assert.Equal(0, TimeUtils.CompareTimeApx(t, t.AddMilliseconds(250), 250));

            TimeSpan quarter = TimeSpan.FromMinutes(15);
            // Rounding 10:07 to quarter hours gives 10:15 with false and 10:00 with true. An
            // aligned 10:15 stays, and 23:50 with false passes midnight into the next day.
            Assert.Equal(t.AddMinutes(15), TimeUtils.RoundToInterval(t.AddMinutes(7), quarter, false));
            Assert.Equal(t, TimeUtils.RoundToInterval(t.AddMinutes(7), quarter, true));
            Assert.Equal(t.AddMinutes(15), TimeUtils.RoundToInterval(t.AddMinutes(15), quarter, true));
            Assert.Equal(t.Date.AddDays(1), TimeUtils.RoundToInterval(t.Date.AddHours(23).AddMinutes(50), quarter, false));
            Assert.Equal(t.AddMilliseconds(7), TimeUtils.RoundToInterval(t.AddMilliseconds(7), TimeSpan.FromMilliseconds(500), true));
        }
    }
}
