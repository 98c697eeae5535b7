using System;
using System.Collections.Generic;
using System.Linq;
using LogUtils.Base;
using LogUtils.DataSource;
using LogUtils.DataSource.LogDB_v3;
using RALDARA.UI;
using RALDARA.Utilities.Collections;

namespace LogUtilsLib.Tests
{
    // jobs 5 and 1: historical records written by LogDB_v3 read back through the plug-in
    public class HistoricalLogTests
    {
        static readonly DateTime Day = new DateTime(2026, 12, 14);

        /// <summary>Loads through DataSourceLoader around a LogDB_v3, as the host does.</summary>
        public static int Import(string parameters, out LogEventList events, RALDARA.Events.Events trace = null)
        {
            DataSourceLoader loader = new DataSourceLoader(new LogDB_v3());
            loader.events = trace ?? new RALDARA.Events.Events();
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
            foreach (DateTime t in new[] { Day.AddHours(10), Day.AddHours(10.25).AddMilliseconds(250), Day.AddHours(10.5),
                Day.AddHours(11), Day.AddHours(11.75), Day.AddDays(1).AddHours(3), Day.AddDays(1).AddMonths(1).AddHours(3) })
                records.Add(t, new SortedList<int, double>() { { 1, t.Minute + 0.5 }, { 2, t.Hour * 10 } });
            LogDB_v3 log = new LogDB_v3();
            log.Init(new StringBag("[filename=" + filename + "]"));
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
                foreach (DateTime time in new[] { Day.AddHours(15), Day.AddHours(15.5) })
                {
                    written.AddEvent(new LogUtils.Base.Logs.HistLogEvent(desc, time, new object[] { 7.5, 8.5 }));
                    records.Add(time, new SortedList<int, double>() { { 1, 7.5 }, { 2, 8.5 } });
                }
                LogDB_v3 log = new LogDB_v3();
                log.Init(new StringBag("[filename=" + t.FileName + "]"));
                Assert.Equal(1, log.AddRecords(written));

                LogEventList events;
                Assert.Equal(18, Import("<filename=" + t.FileName + ">", out events));
                Assert.Equal(records.SelectMany(r => r.Value.Select(v => (r.Key, "dataid." + v.Key, v.Value))), Values(events));

                Assert.Equal(3, Import("<filename=" + t.FileName + "><filter.time.start=2026-12-14 10:15:00>"
                    + "<filter.time.end=2026-12-14 11:00:00><filter.items=dataid.2>", out events));
                Assert.Equal(new[] { (Day.AddHours(10.25).AddMilliseconds(250), "dataid.2", 100.0),
                    (Day.AddHours(10.5), "dataid.2", 100.0), (Day.AddHours(11), "dataid.2", 110.0) }, Values(events));

                Assert.Equal(2, Import("<filename=" + t.FileName + "><filter.time.start=2027-01-15>", out events));
                Assert.Equal(new[] { (new DateTime(2027, 1, 15, 3, 0, 0), "dataid.1", 0.5),
                    (new DateTime(2027, 1, 15, 3, 0, 0), "dataid.2", 30.0) }, Values(events));
            }
        }
    }
}
