/*
 * Checks that historical values stored with LogDB_v3 come back out through DataSourceLoader, the
 * same path the host uses. Write fills a fresh TestDatabase file with fourteen value rows spread
 * over seven times. Each test then calls Import with an angle-bracket parameter string, and Values
 * flattens the resulting events into sorted (time, id, value) tuples for comparison. Import
 * attaches a recorder to the loader so progress and error posts can be inspected. Its return value
 * is either the event count or a negative ERROR_CODES value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LogUtils.Base;
using LogUtils.DataSource;
using LogUtils.DataSource.LogDB_v3;
using LogUtils.DataSource.Logs;
using RALDARA.Utilities;
using RALDARA.UI;
using RALDARA.Utilities.Collections;

namespace LogUtilsLib.Tests
{
    // historical records written by LogDB_v3 read back through the plug-in
    public class HistoricalLogTests
    {
        /// <summary>
        /// Fixed base day: every written time is an offset from its midnight, and the filter
        /// strings below spell the same day out as text.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 12, 14);

        /// <summary>Loads through DataSourceLoader around a LogDB_v3, as the host does.</summary>
        public static int Import(string parameters, out LogEventList events, List<string> posts = null, LogDB_v3 source = null)
        {
            DataSourceLoader loader = new DataSourceLoader(source ?? new LogDB_v3());
            // The recorder is assigned before Init and LoadFile so posts made while loading end up
            // in posts; with no list given they go to a list nobody reads.
            loader.events = TestDatabase.Recorder(posts ?? new List<string>());
            loader.Init(null);
            loader.LoadFile("", parameters);
            return loader.CreateLogEventList(out events);
        }

        /// <summary>(time, data id, value) of each imported event.</summary>
        public static List<(DateTime, string, double)> Values(LogEventList events)
        {
            List<(DateTime, string, double)> values = new List<(DateTime, string, double)>();
            for (int i = 0; i < events.Count; i++)
                values.Add((events[i].Timestamp, events[i].Description.Name, (double)events[i][0]));
            return values.OrderBy(v => v.Item1).ThenBy(v => v.Item2).ToList();
        }

        /// <summary>
        /// Writes two data ids at several times over two hours of a day, once the next day and once
        /// on the same day and hour of the month after.
        /// </summary>
        public static SortedList<DateTime, SortedList<int, double>> Write(string filename)
        {
            SortedList<DateTime, SortedList<int, double>> records = new SortedList<DateTime, SortedList<int, double>>();
            // Seven times with two ids each give 14 value rows: five times on the base day (three
            // in hour 10, two in hour 11), one the next day and one a month after that. The 250 ms
            // on 10:15 lets sub-second times be checked on the way back.
            foreach (DateTime t in new[] { Day.AddHours(10), Day.AddHours(10.25).AddMilliseconds(250), Day.AddHours(10.5),
                Day.AddHours(11), Day.AddHours(11.75), Day.AddDays(1).AddHours(3), Day.AddDays(1).AddMonths(1).AddHours(3) })
                records.Add(t, new SortedList<int, double>() { { 1, t.Minute + 0.5 }, { 2, t.Hour * 10 } });
            LogDB_v3 log = new LogDB_v3();
            log.Init(new StringBag("[filename=" + filename + "]"));
            // AddRecords returns 1 on success. The records are returned so callers can compare the
            // import against what was stored.
            Assert.Equal(1, log.AddRecords(records, new ProgressIndicator()));
            return records;
        }

        [Fact]
        public void WrittenRecordsAndEventsReadBackThroughTheLoader()
        {
            using (TestDatabase t = new TestDatabase())
            {
                SortedList<DateTime, SortedList<int, double>> records = Write(t.FileName);

                LogDescription desc = new LogDescription() { Name = "written" };
                desc.AddDescription("dataid.1", typeof(double));
                desc.AddDescription("dataid.2", typeof(double));
                LogEventList written = new LogEventList();
                written.AddDescription(desc.Name, desc);
                // The two afternoon events go through the event-list overload of AddRecords rather
                // than a record list. Adding them to records too lets one comparison cover both
                // ways of writing.
                foreach (DateTime time in new[] { Day.AddHours(15), Day.AddHours(15.5) })
                {
                    written.AddEvent(new LogUtils.Base.Logs.HistLogEvent(desc, time, new object[] { 7.5, 8.5 }));
                    records.Add(time, new SortedList<int, double>() { { 1, 7.5 }, { 2, 8.5 } });
                }
                LogDB_v3 log = new LogDB_v3();
                log.Init(new StringBag("[filename=" + t.FileName + "]"));
                Assert.Equal(1, log.AddRecords(written));

                LogEventList events;
                // The 14 rows from Write plus 2 events × 2 values make 18, and the unfiltered
                // import returns every one.
                Assert.Equal(18, Import("<filename=" + t.FileName + ">", out events));
                // records is sorted by time and each inner list by item, so flattening it gives
                // the same time-then-id order that Values produces.
                Assert.Equal(records.SelectMany(r => r.Value.Select(v => (r.Key, "dataid." + v.Key, v.Value))), Values(events));

                // Start 10:15 and end 11:00 with only dataid.2. The 10:15:00.250 row is after the
                // start, and 11:00 is kept because the end bound is inclusive. 11:45 and the later
                // times fall outside, which leaves three events.
                string range = "<filename=" + t.FileName + "><filter.time.start=2026-12-14 10:15:00>"
                    + "<filter.time.end=2026-12-14 11:00:00><filter.items=dataid.2>";
                Assert.Equal(3, Import(range, out events));
                Assert.Equal(new[] { (Day.AddHours(10.25).AddMilliseconds(250), "dataid.2", 100.0),
                    (Day.AddHours(10.5), "dataid.2", 100.0), (Day.AddHours(11), "dataid.2", 110.0) }, Values(events));
                // Running the same import inside TestDatabase.DayFirst must give the same three
                // events.
                Assert.Equal(3, TestDatabase.DayFirst(() => Import(range, out events)));

                // A start with no end leaves the range open. Only the 03:00 time a month after the
                // following day lies at or after that date, giving its two values 0.5 and 30.
                Assert.Equal(2, Import("<filename=" + t.FileName + "><filter.time.start=2027-01-15>", out events));
                Assert.Equal(new[] { (new DateTime(2027, 1, 15, 3, 0, 0), "dataid.1", 0.5),
                    (new DateTime(2027, 1, 15, 3, 0, 0), "dataid.2", 30.0) }, Values(events));
            }
        }

        [Fact]
        public void ImportPostsProgressToTheHost()
        {
            using (TestDatabase t = new TestDatabase())
            {
                Write(t.FileName);
                List<string> posts = new List<string>();
                LogEventList events;
                // From 11:00 on, the times 11:00, 11:45, next-day 03:00 and the later 03:00 give 4
                // × 2 = 8 events.
                Assert.Equal(8, Import("<filename=" + t.FileName + "><filter.time.start=2026-12-14 11:00>", out events, posts));

                // The load is bracketed by source.start and source.stop. The stop post ends in a
                // space, so nothing follows its name.
                Assert.Equal("source.start Loading Historical Events", posts.First());
                Assert.Contains("source.info 8 possible records found.", posts);
                Assert.Contains("source.value progress.max 8", posts);
                // progress.current reaches 7, one less than the max of 8.
                Assert.Contains("source.value progress.current 7", posts);
                // Only the prefix is checked because the remaining-time value depends on how fast
                // the load runs.
                Assert.Contains(posts, p => p.StartsWith("source.value time.remaining"));
                Assert.Equal("source.stop ", posts.Last());
            }
        }

        [Fact]
        public void FailedImportsGiveNegativeCodes()
        {
            using (TestDatabase t = new TestDatabase())
            {
                Write(t.FileName);
                LogEventList events;
                // The range ends before the first written time, so the load finds nothing and
                // reports E_LOG_NO_DATA instead of returning an empty list.
                Assert.Equal((int)ERROR_CODES.E_LOG_NO_DATA, Import("<filename=" + t.FileName + "><filter.time.start=2026-12-01>"
                    + "<filter.time.end=2026-12-13 23:00>", out events));
                Assert.Null(events);

                StringWriter errors = new StringWriter();
                TextWriter stderr = Console.Error;
                // Connection failures are written to Console.Error. Redirecting it to a
                // StringWriter lets those lines be counted, and the finally block restores the
                // real stream even when an assertion throws.
                Console.SetError(errors);
                try
                {
                    // Parameters with no filename fail to connect, and so does a filename in a
                    // folder that doesn't exist.
                    Assert.Equal((int)ERROR_CODES.E_DB_CONNECTION_FAILED, Import("<filter.time.start=2026-12-14>", out events));
                    Assert.Equal((int)ERROR_CODES.E_DB_CONNECTION_FAILED, Import("<filename=" + Path.Combine(t.Folder, "none", "log.db") + ">", out events));
                }
                finally
                {
                    Console.SetError(stderr);
                }
                // One message per failed connection: two failed imports give two lines.
                Assert.Equal(2, errors.ToString().Split('\n').Count(l => l.StartsWith("Failed to connect to LogDb_v3 database")));
            }
        }

        [Fact]
        public void HoursOverlappingTheRangeCountAsPossibleRecords()
        {
            using (TestDatabase t = new TestDatabase())
            {
                Write(t.FileName);
                // hour 10 holds 6 value rows, hour 11 holds 4
                foreach (var range in new[] { ("10:20", "10:40", 6), ("10:30", "11:00", 10), ("11:00", "11:30", 4), ("09:00", "10:00", 6), ("11:59:59", "13:00", 4) })
                {
                    List<string> posts = new List<string>();
                    LogEventList events;
                    Import("<filename=" + t.FileName + "><filter.time.start=2026-12-14 " + range.Item1 + "><filter.time.end=2026-12-14 " + range.Item2 + ">", out events, posts);
                    Assert.Contains("source.value progress.max " + range.Item3, posts);
                }
            }
        }

        [Fact]
        public void TooManyRecordsStopTheImportUnlessTheRangeIsUnderTwoHours()
        {
            using (TestDatabase t = new TestDatabase())
            {
                Write(t.FileName);
                string day = "<filename=" + t.FileName + "><filter.time.start=2026-12-14 10:00><filter.time.end=2026-12-14 ";
                LogEventList events;
                // 10:00 to 12:00 touches hours 10 and 11, giving 10 possible records. That is over
                // the cap of 9, so the import stops with E_FILTER_TOO_MANY_RECORDS.
                Assert.Equal((int)ERROR_CODES.E_FILTER_TOO_MANY_RECORDS, Import(day + "12:00>", out events, null, new LogDB_v3() { MAX_RECORDS_NO_CHANNELS = 9 }));
                // Ending one second earlier makes the range shorter than two hours. The same cap
                // then no longer stops it, and all 10 values come back.
                Assert.Equal(10, Import(day + "11:59:59>", out events, null, new LogDB_v3() { MAX_RECORDS_NO_CHANNELS = 9 }));
                // With UseMaxRecordsImport off, the full two-hour range imports despite the cap.
                Assert.Equal(10, Import(day + "12:00>", out events, null, new LogDB_v3() { MAX_RECORDS_NO_CHANNELS = 9, UseMaxRecordsImport = false }));
                // the cap is shared among the chosen items: 19 / 2 gives 9
                Assert.Equal((int)ERROR_CODES.E_FILTER_TOO_MANY_RECORDS, Import(day + "12:00><filter.items=dataid.1;dataid.2>", out events, null, new LogDB_v3() { MAX_RECORDS_IMPORT = 19 }));
                // 20 / 2 gives 10, which the 10 possible records don't exceed, so the import goes
                // ahead.
                Assert.Equal(10, Import(day + "12:00><filter.items=dataid.1;dataid.2>", out events, null, new LogDB_v3() { MAX_RECORDS_IMPORT = 20 }));
            }
        }

        [Fact]
        public void GetHistoricalEventsReportsTheTimings()
        {
            using (TestDatabase t = new TestDatabase())
            {
                Write(t.FileName);
                List<string> posts = new List<string>();
                // The recorder is used directly as the log's TraceEvents, with no loader, and
                // collects what GetHistoricalEvents posts.
                RALDARA.Events.Events trace = TestDatabase.Recorder(posts);
                // The statistics report arrives as source.info posts.
                trace.AddEvent("source.info", "info");
                LogDB_v3 log = new LogDB_v3();
                log.Init(new StringBag("[filename=" + t.FileName + "]"));
                log.TraceEvents = trace;

                // Ending at midnight after the base day keeps its five times, ten values; the
                // later records fall outside.
                Assert.Equal(10, log.GetHistoricalEvents(new LogEventFilter() { time_end = Day.AddDays(1) }).Count);

                // Everything from the Convert statistics heading onward is the report. report[0]
                // is that heading itself, which is why the heading check leaves it out.
                List<string> report = posts.SkipWhile(p => p != "source.info Convert statistics:").ToList();
                string[] headings = { "Process Day:", "Process Hour:", "Process Request:", "Query Table:", "Db Query:", "Db Query Build:", "Db Query Fill:" };
                // Headings are the lines ending in a colon, three spaces after source.info, in
                // this fixed order. Timing lines sit five spaces in and have exactly three
                // decimals.
                Assert.Equal(headings.Select(h => "source.info   " + h), report.Where(p => p.EndsWith(":") && p != report[0]));
                // one timing a day (2 days), an hour (2 hours) and a request
                for (int i = 0; i < 3; i++)
                {
                    int at = report.IndexOf("source.info   " + headings[i]);
                    // Counts the timing lines directly under each of the first three headings,
                    // stopping at the first line that isn't a timing.
                    Assert.Equal(new[] { 2, 2, 1 }[i], report.Skip(at + 1).TakeWhile(p => Regex.IsMatch(p, @"^source\.info     \d+\.\d{3}$")).Count());
                }
            }
        }
    }
}
