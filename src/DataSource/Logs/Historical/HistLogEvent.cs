/*
 * Wraps one historical sample as a LogEvent: a description, a timestamp and an array of raw
 * values, loaded from a HistLogItem. The constructor with arguments packs them into a HistLogItem
 * and passes it through Load, so both paths fill the same fields. Value reads the first raw value
 * as a double.
 */
using System;
using LogUtils.Base;

namespace LogUtils.DataSource.Logs.Historical
{
    public class HistLogEvent : LogEvent
    {

        public override int Load(object data)
        {
            // Unboxes the struct, so data must be a HistLogItem; null throws
            // NullReferenceException and any other type throws InvalidCastException.
            HistLogItem hist_data = (HistLogItem)data;
            _timestamp = hist_data.timestamp;
            _desc = hist_data.description;
            _data = hist_data.data;

            return 1;
        }

        public double Value
        {
            get { 
                double value = double.NaN;
                // NaN, not 0, marks a missing value or description; otherwise the first
                // description entry converts the first data element.
                if(_data!=null && _data.Length>0 && _desc!=null && _desc.Count>0){
                    value = _desc[0].ToDouble(_data[0]);
                }
                return value;
            }
        }

        public HistLogEvent() { }
        public HistLogEvent(LogDescription description, System.DateTime timestamp, Object[] data)
        {
            HistLogItem hist_data = new HistLogItem(description, timestamp, data);
            this.Load(hist_data);
        }


        public override LogEventType LogType
        {
            get
            {
                return LogEventType.HISTORICAL;
            }
        }

        public struct HistLogItem
        {
            public LogDescription description;
            public System.DateTime timestamp;
            public Object[] data;

            public HistLogItem(LogDescription desc, System.DateTime time, Object[] data)
            {
                this.description = desc;
                this.timestamp = time;
                this.data = data;
            }
        }

    }
}
