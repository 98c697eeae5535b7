/*
 * Checks single-event behaviour and the description types beneath it: copying and scaling, padding
 * copies, adding and removing data, the data-source HistLogEvent, description copies and text, and
 * LogItemDescription's number conversion. Two HistLogEvent classes are in play: the
 * LogUtils.Base.Logs one, used through LogEvent, and the one aliased SourceHistLogEvent.
 */
using System;
using LogUtils.Base;
using LogUtils.DataSource.Logs;
using LogEvent = LogUtils.Base.LogEvent;
using SourceHistLogEvent = LogUtils.DataSource.Logs.Historical.HistLogEvent;

namespace LogUtilsLib.Tests
{
    // events and their descriptions
    public class LogEventTests
    {
        [Fact]
        public void EventsCopyScaleAndChangeTheirData()
        {
            DateTime t0 = new DateTime(2026, 12, 14, 10, 0, 0);
            LogDescription desc = new LogDescription() { Name = "v" };
            desc.AddDescription("d", typeof(double));
            // The long item carries units W, which the description-copy check reads back later.
            desc.AddDescription("l", typeof(long), "long value", 1, "0", "W");
            LogEvent ev = new LogUtils.Base.Logs.HistLogEvent(desc, t0, new object[] { 2.0, 5L });

            // The copy keeps its concrete type and shares the description but has its own data.
            // Scaling it by 3 gives 6.0 and 15L while the original keeps 2.0.
            LogEvent copy = ev.Copy();
            Assert.IsType<LogUtils.Base.Logs.HistLogEvent>(copy);
            copy.Scale(3);
            Assert.Equal(new object[] { 6.0, 15L }, new[] { copy[0], copy[1] });
            Assert.Equal(2.0, ev[0]);
            Assert.Same(desc, copy.Description);

            // A padding copy takes the new time and leaves every slot null.
            LogEvent padding = ev.PaddingCopy(t0.AddMinutes(1));
            Assert.Equal(t0.AddMinutes(1), padding.Timestamp);
            Assert.Equal(new string[] { null, null }, padding.GetDataArrayStrings());

            // AddData appends and RemoveData(0) drops the first slot, leaving the long 5 and the
            // new x.
            ev.AddData("x");
            ev.RemoveData(0);
            Assert.Equal(new[] { "5", "x" }, ev.GetDataArrayStrings());

            SourceHistLogEvent hist = new SourceHistLogEvent(desc, t0, new object[] { 4.5f });
            Assert.Equal(LogEventType.HISTORICAL, hist.LogType);
            // The float 4.5f reads back as the double 4.5; with no data, Value is NaN.
            Assert.Equal(4.5, hist.Value);
            Assert.Equal(double.NaN, new SourceHistLogEvent().Value);

            // Removing an item from the copy leaves the original with both items, so the copy has
            // its own item list. The copy's first item is now l, with units W.
            LogDescription described = desc.Copy();
            described.RemoveDescription(0);
            Assert.Equal(2, desc.Count);
            // With no values each item prints as its name and a colon. With values the numbers
            // print in their shortest form, 2.0 as 2.
            Assert.Equal("d:, l:, ", desc.ToString());
            Assert.Equal("W", described[0].units);
            Assert.Equal("2, 5, ", desc.ToString(new object[] { 2.0, 5L }));

            LogItemDescription item = new LogItemDescription();
            // Numeric types of any width convert, 4000000000 included. A string such as "7" and
            // null both give 0 rather than being parsed.
            Assert.Equal(new[] { 1.5, -3, 65535, 4e9, 0, 0 }, new[] { item.ToDouble(1.5f), item.ToDouble((short)-3), item.ToDouble(ushort.MaxValue),
                item.ToDouble(4000000000UL), item.ToDouble("7"), item.ToDouble(null) });
            Assert.Equal("[unknown:System.Object]", item.ToString());
        }
    }
}
