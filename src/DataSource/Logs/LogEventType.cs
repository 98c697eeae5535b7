using System;
using RALDARA.Utilities;

namespace LogUtils.DataSource.Logs
{
    /// <summary>
    ///  Log Event Type: Describes what type of event this log is
    /// </summary>
    public enum LogEventType
    {
        /// <summary>
        /// Device not loaded
        /// </summary>
        UNKNOWN = 0,
        /// <summary>
        /// Historical Log
        /// </summary>
        HISTORICAL = 1,
        /// <summary>
        /// Waveform Log
        /// </summary>
        WAVEFORM = 2,
        /// <summary>
        /// PQLog
        /// </summary>
        PQ = 3
    }
}
