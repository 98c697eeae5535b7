using System;
using LogUtils.Base;
using LogUtils.DataSource.Logs.Historical;
using LogUtils.DataSource.Logs.PQ;

namespace LogUtilsLib.Tests
{
    // job 8: event lists holding several event types
    public class LogEventListTests
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 14, 10, 0, 0);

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
            for (int m = 0; m < 5; m++)
                list.AddEvent(new HistLogEvent(m % 2 == 0 ? one : two, T0.AddMinutes(m), new object[] { (double)m }));
            list.AddEvent(new PQEvent(pq, T0.AddMinutes(5)));
            return list;
        }

        [Fact]
        public void GetItemsListKeepsTheEventsWhoseDescriptionHasTheItem()
        {
            LogEventList list = Mixed();

            LogEventList ones = list.GetItemsList(new[] { "DATAID.1" });
            Assert.Equal(new[] { "dataid.1" }, ones.EventTypes);
            Assert.Equal(new[] { 0.0, 2.0, 4.0 }, ones.GetValueList_Double("dataid.1", 0));
            Assert.Equal(3, ones.Count);
            Assert.Same(list.Settings, ones.Settings);

            LogEventList pq = list.GetItemsList(new[] { "EventDesc" });
            Assert.Equal(new[] { "pq" }, pq.EventTypes);
            Assert.Equal(1, pq.Count);
            Assert.IsType<PQEvent>(pq[0]);

            Assert.Equal(0, new LogEventList().GetItemsList(new[] { "dataid.1" }).Count);
        }
    }
}
