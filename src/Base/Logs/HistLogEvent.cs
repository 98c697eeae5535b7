using System;
using RALDARA.Utilities;

namespace LogUtils.Base.Logs
{
    /// <summary>
    /// Historical log event
    /// </summary>
    public class HistLogEvent : LogEvent
    {
        /// <summary>
        /// Loads a Log Event from an input object (should be a HistLogItem)
        /// </summary>
        /// <param name="data">HistLogItem containing description, timestamp, and data</param>
        /// <returns>1 if successful, otherwise error codes</returns>
        public override int Load(object data)
        {
            // This unboxes data. Anything other than a HistLogItem throws InvalidCastException,
            // and null throws NullReferenceException.
            HistLogItem item = (HistLogItem)data;
            _timestamp = item.timestamp;
            _desc = item.description;
            // The array reference is kept, so later changes to the caller's array show up in this
            // event.
            _data = item.data;
            // Success is always reported once the cast succeeds.
            return (int)ERROR_CODES.ERROR_GENERAL_SUCCESS;
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public HistLogEvent() { /* empty */ }

        /// <summary>
        /// Builds a HistLogEvent from the input parameters and immediately loads it
        /// </summary>
        /// <param name="description">The event description</param>
        /// <param name="timestamp">Event time</param>
        /// <param name="data">Extra data - will vary depending on description</param>
        public HistLogEvent(LogDescription description, DateTime timestamp, object[] data)
        {
            HistLogItem item = new HistLogItem(description, timestamp, data);
            // Load is virtual, so a subclass override runs here before that subclass's own
            // constructor body.
            Load(item);
        }

        /// <summary>
        /// Used to pass multiple values to this class.
        /// </summary>
        public struct HistLogItem
        {
            /// <summary>
            /// Description
            /// </summary>
            public LogDescription description;
            /// <summary>
            /// Timestamp
            /// </summary>
            public DateTime timestamp;
            /// <summary>
            /// Extra data - will vary depending on description
            /// </summary>
            public object[] data;
            /// <summary>
            /// Creates a HistLogItem using the input parameters
            /// </summary>
            /// <param name="desc">Description</param>
            /// <param name="time">Timestamp</param>
            /// <param name="data">Data</param>
            public HistLogItem(LogDescription desc, DateTime time, object[] data) { description = desc; timestamp = time; this.data = data; }
        }
    }
}
