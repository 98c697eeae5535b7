/*
 * Exercises LogEventList holding historical and PQ events side by side. Mixed builds the shared
 * fixture: three descriptions, then five single-value historical events a minute apart alternating
 * between dataid.1 and dataid.2, then one PQ event, plus settings whose identity later checks
 * compare. The tests filter, split, copy, merge, search and scale that list, checking counts,
 * order, names and which objects are shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogUtils.Base;
using LogUtils.DataSource.Logs.Historical;
using LogUtils.DataSource.Logs.PQ;
using RALDARA.Utilities;

namespace LogUtilsLib.Tests
{
    // event lists holding several event types
    public class LogEventListTests
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 14, 10, 0, 0);

        /// <summary>
        /// Builds a description with one double item named like the description itself, so item
        /// lookups and event-type lookups can use the same string.
        /// </summary>
        public static LogDescription Hist(string name)
        {
            LogDescription desc = new LogDescription() { Name = name };
            desc.AddDescription(name, typeof(double));
            return desc;
        }

        /// <summary>dataid.1 at 0, 2 and 4 minutes, dataid.2 at 1 and 3, a PQ event at 5, with settings.</summary>
        public static LogEventList Mixed()
        {
            LogEventList list = new LogEventList() { Settings = new DeviceSettings() { SerialNumber = "A100" } };
            LogDescription one = Hist("dataid.1"), two = Hist("dataid.2");
            PQLogDescription pq = new PQLogDescription() { Name = "pq" };
            pq.AddDescription("EventDesc", typeof(PQEvent.PQLogItem));
            list.AddDescription(one.Name, one);
            list.AddDescription(two.Name, two);
            list.AddDescription(pq.Name, pq);
            // Even minutes go to dataid.1 and odd ones to dataid.2, and each event's value is its
            // minute: dataid.1 holds 0, 2 and 4, dataid.2 holds 1 and 3.
            for (int m = 0; m < 5; m++)
                list.AddEvent(new HistLogEvent(m % 2 == 0 ? one : two, T0.AddMinutes(m), new object[] { (double)m }));
            list.AddEvent(new PQEvent(pq, T0.AddMinutes(5)));
            return list;
        }

        [Fact]
        public void GetItemsListKeepsTheEventsWhoseDescriptionHasTheItem()
        {
            LogEventList list = Mixed();

            // Item names match regardless of case, but the result's event type keeps the
            // description's own spelling. Settings is the same object, not a copy.
            LogEventList ones = list.GetItemsList(new[] { "DATAID.1" });
            Assert.Equal(new[] { "dataid.1" }, ones.EventTypes);
            Assert.Equal(new[] { 0.0, 2.0, 4.0 }, ones.GetValueList_Double("dataid.1", 0));
            Assert.Equal(3, ones.Count);
            Assert.Same(list.Settings, ones.Settings);

            // An item of the PQ description selects the PQ event, so filtering by item works
            // across event kinds.
            LogEventList pq = list.GetItemsList(new[] { "EventDesc" });
            Assert.Equal(new[] { "pq" }, pq.EventTypes);
            Assert.Equal(1, pq.Count);
            Assert.IsType<PQEvent>(pq[0]);

            // An empty list gives an empty result rather than failing.
            Assert.Equal(0, new LogEventList().GetItemsList(new[] { "dataid.1" }).Count);
        }

        [Fact]
        public void ListMethodsWorkOnSeveralEventTypes()
        {
            LogEventList list = Mixed();

            // Unlike GetItemsList, GetEventsList keeps the spelling that was asked for as the
            // event type name.
            LogEventList twos = list.GetEventsList(new[] { "DATAID.2" });
            Assert.Equal(new[] { "DATAID.2" }, twos.EventTypes);
            Assert.Equal(new[] { T0.AddMinutes(1), T0.AddMinutes(3) }, new[] { twos[0].Timestamp, twos[1].Timestamp });
            Assert.Same(list.Settings, twos.Settings);

            // One list per description, in the order they were added: 3, 2 and 1 events. The
            // events are new objects carrying the same timestamps.
            List<LogEventList> split = list.SplitEventsLists();
            Assert.Equal(new long[] { 3, 2, 1 }, split.Select(l => l.Count));
            Assert.NotSame(list[0], split[0][0]);
            Assert.Equal(list[0].Timestamp, split[0][0].Timestamp);

            // Copy holds the very same event objects, not copies of them.
            LogEventList copy = list.Copy();
            Assert.Equal(6, copy.Count);
            Assert.Same(list[5], copy[5]);
            LogEventList descriptors = new LogEventList();
            // CopyDescriptors returns 1 after taking the descriptions, and ELMT_NULL when the
            // source has none.
            Assert.Equal(1, descriptors.CopyDescriptors(list));
            Assert.Equal(list.EventTypes, descriptors.EventTypes);
            Assert.Equal((int)ERROR_CODES.ELMT_NULL, descriptors.CopyDescriptors(new LogEventList()));
            // AddLog appends and returns the new count: 6 + 2 = 8.
            Assert.Equal(8, copy.AddLog(twos));

            // dataid.1 holds 0, 2 and 4: sum 6, average 2, max 4.
            Assert.Equal(6, list.SumItem("dataid.1", 0));
            Assert.Equal(2, list.AverageItem("dataid.1", 0));
            Assert.Equal(4, list.MaxItem("dataid.1", 0));
            Assert.Equal(1, list.MinItem("dataid.2", 0));
            // An unknown item gives -1 for the max rather than throwing.
            Assert.Equal(-1, list.MaxItem("dataid.9", 0));
            Assert.Equal(new[] { 1.0, 3.0 }, list.GetValueList_Double("dataid.2", 0));
            Assert.Equal(T0.AddMinutes(1), list.FirstTimeOf("dataid.2"));
            Assert.Equal(T0.AddMinutes(3), list.LastTimeOf("dataid.2"));
            Assert.Equal(DateTime.MaxValue, list.FirstTimeOf("dataid.9"));
            Assert.Equal(DateTime.MinValue, list.LastTimeOf("dataid.9"));

            // The time indexer needs an exact timestamp. Minute 2 finds the dataid.1 event, while
            // one second after T0 finds nothing and gives null.
            Assert.Equal(2.0, list[T0.AddMinutes(2)][0]);
            Assert.Null(list[T0.AddSeconds(1)]);
            // The string indexer looks descriptions up by name regardless of case.
            Assert.Equal("pq", list["PQ"].Name);
            // RemoveEvent returns 1, and FirstTime moves on to the next event. ClearEvents then
            // drops the events but keeps all three descriptions.
            Assert.Equal(1, list.RemoveEvent(0));
            Assert.Equal(T0.AddMinutes(1), list.FirstTime);
            Assert.Equal(1, list.ClearEvents());
            Assert.Equal(0, list.Count);
            Assert.Equal(3, list.EventTypes.Length);
        }

        [Fact]
        public void AddLogsMergesInTimeOrder()
        {
            LogEventList merged = new LogEventList();
            List<LogEventList> parts = Mixed().SplitEventsLists();
            // The parts become dataid.1, an empty list, dataid.2 with its Settings cleared, and
            // pq. Neither the empty list nor the null settings may stop the merge.
            parts.Insert(1, new LogEventList());
            parts[2].Settings = null;

            Assert.Equal(6, merged.AddLogs(parts));
            // Events from separate lists come out interleaved by time, minutes 0 to 5.
            Assert.Equal(Enumerable.Range(0, 6).Select(m => T0.AddMinutes(m)), Enumerable.Range(0, 6).Select(i => merged[i].Timestamp));
            Assert.Equal(new[] { "dataid.1", "dataid.2", "pq" }, merged.EventTypes);
            // The serial survives although one part has no settings.
            Assert.Equal("A100", merged.Settings.SerialNumber);
        }

        [Fact]
        public void GetIndexOfGivesTheLastEventAtOrBeforeTheTime()
        {
            // An empty list gives -1. A time before the first event clamps to 0, one between
            // minutes 2 and 3 gives 2, and one past the end gives the last index, 5.
            Assert.Equal(-1, new LogEventList().GetIndexOf(T0));
            LogEventList list = Mixed();
            Assert.Equal(0, list.GetIndexOf(T0.AddMinutes(-1)));
            Assert.Equal(2, list.GetIndexOf(T0.AddMinutes(2)));
            Assert.Equal(2, list.GetIndexOf(T0.AddMinutes(2.5)));
            Assert.Equal(5, list.GetIndexOf(T0.AddHours(1)));
        }

        [Fact]
        public void MultiplyItemsScalesLongAndDoubleSlots()
        {
            LogDescription desc = new LogDescription() { Name = "mixed" };
            desc.AddDescription("d", typeof(double));
            desc.AddDescription("l", typeof(long));
            desc.AddDescription("s", typeof(string));
            desc.AddDescription("n", typeof(double));
            LogEventList list = Mixed();
            // An empty list reports EMPTY_LIST.
            Assert.Equal((int)ERROR_CODES.EMPTY_LIST, new LogEventList().MultiplyItems("mixed", 2));
            list.AddDescription(desc.Name, desc);
            // The new event shares T0 with the first dataid.1 event and lands right after it, at
            // index 1.
            list.AddEvent(new HistLogEvent(desc, T0, new object[] { 3.0, 7L, "x", null }));

            // Only the one mixed event is scaled. 3.0 × 0.5 gives 1.5, while 7L × 0.5 stays a
            // long, 3, with the fraction dropped. The string and null slots are left alone.
            Assert.Equal(1, list.MultiplyItems("mixed", 0.5));
            Assert.Equal(new object[] { 1.5, 3L, "x", null }, new[] { list[1][0], list[1][1], list[1][2], list[1][3] });
            Assert.Equal(0, list.MultiplyItems("none", 2));
            // A null type scales every event, seven of them including the PQ one, so the dataid.1
            // value at minute 4 doubles to 8.
            Assert.Equal(7, list.MultiplyItems(null, 2));
            Assert.Equal(8.0, list[T0.AddMinutes(4)][0]);
        }
    }
}
