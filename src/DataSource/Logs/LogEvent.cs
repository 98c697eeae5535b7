/*
 * Adds to the base log event an abstract LogType, through which each concrete event states its
 * kind.
 */
using RALDARA.Utilities;

using LogUtils.Base;
namespace LogUtils.DataSource.Logs
{
    public abstract class LogEvent:Base.LogEvent
    {
        //
        // Types
        //
        public abstract LogEventType LogType { get; }
    
        //
        // Constructors
        //
        protected LogEvent() { }
    }
}
