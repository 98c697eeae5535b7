/*
 * A waveform log event whose value array has two slots: the Samples at 0 and the EventPoints at 1.
 * Load fills both from a LogItem. Append joins a later chunk of samples and shifts its event
 * points by the current sample count, so they stay aligned with the combined samples.
 */
using System;

using RALDARA.Types;
using RALDARA.Utilities;

namespace LogUtils.DataSource.Logs.Waveform
{
    public class WaveformEvent : Logs.LogEvent
    {
        // Types
        public struct LogItem
        {
            public WaveformLogDescription description;
            public DateTime timestamp;
            public Samples samples;
            public EventPoints event_points;

            public LogItem(
                WaveformLogDescription desc,
                DateTime time,
                Samples samples,
                EventPoints event_points)
            {
                this.description = desc;
                this.timestamp = time;
                this.samples = samples;
                this.event_points = event_points;
            }
        }
        
        // Data
        public Samples samples
        {
            get
            {
                // The array is created on first use if it is null, so these accessors never index
                // a null array.
                if(_data == null) _init_data();
                return (Samples)_data[0];
            }
            set
            {
                if(_data == null) _init_data();
                _data[0] = value;
            }
        }
        public EventPoints event_points
        {
            get
            {
                if(_data == null) _init_data();
                return (EventPoints)_data[1];
            }
            set
            {
                if(_data == null) _init_data();
                _data[1] = value;
            }
        }
        
        // Properties
        public override LogEventType LogType
        {
            get { return LogEventType.WAVEFORM; }
        }

        // Methods
        public override int Load(object data)
        {
            // data must be a boxed LogItem, or the unboxing cast throws InvalidCastException. The
            // return value 1 counts the one item loaded.
            LogItem log = (LogItem)data;
            _timestamp = log.timestamp;
            _desc = log.description;
            this._data = new object[] { log.samples, log.event_points };
            return 1;
        }

        public int Append(Samples new_samples, EventPoints new_points)
        {
            // The offset is taken before Samples.Append, so new points move by the old count. With
            // 256 existing samples, a point at index 10 lands at 266.
            int offset = samples.sample_count;
            samples.Append(new_samples);
            event_points.Append(new_points, offset);

            return samples.sample_count;
        }

        protected void _init_data()
        {
            this._data = new object[] { new Samples(), new EventPoints() };
        }

        //
        // Constructor
        //
        public WaveformEvent()
        {
            _timestamp = new DateTime();
            _desc = null;
            _init_data();
        }
    }
}
