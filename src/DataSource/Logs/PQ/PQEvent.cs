/*
 * Represents one power-quality event as a LogEvent whose data array holds a single PQLogItem with
 * the event's channel, type, duration and worst-case readings. Both constructors and Load set the
 * timestamp, the description and that item together, and EventDesc reads the item back.
 */
using System;
using LogUtils.Base;

namespace LogUtils.DataSource.Logs.PQ
{
    public class PQEvent : LogEvent
    {
        public PQLogItem EventDesc
        {
            // PQLogItem is a class, so setting fields on the returned item changes the one stored
            // in the event.
            get { return (PQLogItem)_data[0]; }
        }



        #region Public Methods
        public override LogEventType LogType
        {
            get { return LogEventType.PQ; }
        }
        public override int Load(object data)
        {
            PQLogItem pq_item = (PQLogItem)data;
            _timestamp = pq_item.timestamp;
            _desc = pq_item.description;
            _data = new object[] { pq_item };
            return 1;
        }
        #endregion

        public PQEvent()
        {
            _timestamp = new DateTime();
            _desc = null;
            // _desc is null here, so the item's description is null too; casting null succeeds.
            _data = new object[] { new PQLogItem((PQLogDescription)_desc, _timestamp) };
        }

        public PQEvent(PQLogDescription desc, DateTime time)
        {
            _timestamp = time;
            _desc = desc;
            _data = new object[] { new PQLogItem(desc, time) };
        }

        public class PQLogItem
        {
            public PQLogDescription description;
            public DateTime timestamp;
            public double duration;
            public string channel;
            public PQEventType event_type;
            public double worst_case_value;
            public double worst_case_percent;

            public PQLogItem(PQLogDescription desc, DateTime time)
            {
                description = desc;
                timestamp = time;
                duration = 0;
                channel = "";
                event_type = PQEventType.UNKNOWN;
                // NaN marks worst-case readings not yet set, unlike duration, which starts at 0.
                worst_case_value = Double.NaN;
                worst_case_percent = Double.NaN;
            }
        }
    }


}
