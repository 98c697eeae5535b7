// Stand-in for the maker's utility library (RALDARA.Utilities and RALDARA.*): error codes,
// string, number and time helpers, the console error writer and timer lists that the library calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace RALDARA
{
    public static class AppUtil
    {
        public static string BuildAppVersionString(Assembly assembly, bool flag)
        {
            return assembly.GetName().Version.ToString();
        }
    }
}

namespace RALDARA.Console
{
    public static class ConsoleUtils
    {
        public static void WriteError(string text)
        {
            System.Console.Error.WriteLine(text);
        }
    }
}

namespace RALDARA.Conversion
{
    /// <summary>Only named as a field's type by the library.</summary>
    public class TimeZoneConverter
    {
    }
}

namespace RALDARA.Plugins
{
    public interface IPluginType
    {
        string Name { get; }
        string Description { get; }
        string Version { get; }
    }
}

namespace RALDARA.Utilities
{
    public enum ERROR_CODES
    {
        OK = 1,
        SUCCESS = 1,
        ERROR_GENERAL_SUCCESS = 1,
        GENERIC_ERROR = -1,
        FAILED = -2,
        CANNOT_CONVERT = -3,
        DATABASE_ERROR = -4,
        DATA_PROCESSING_FAIL = -5,
        DESC_VARNAME_ALREADY_EXISTS = -6,
        ELMT_NULL = -7,
        EMPTY_LIST = -8,
        E_DB_CONNECTION_FAILED = -9,
        E_FILTER_TOO_MANY_RECORDS = -10,
        E_HANDLER_UNKNOWN = -11,
        E_LOG_FAILED = -12,
        E_LOG_NO_DATA = -13,
        E_NOT_IMPLEMENTED = -14,
        INVALID_EVENT_TYPE = -15,
        INVALID_INDEX = -16,
        MULTIIMPORTER_START_ERROR = -17,
    }

    public delegate int FuncExec(object data);

    public static class util
    {
        /// <summary>The number at the start of the text, 0 when there is none.</summary>
        public static double Val(string text)
        {
            if (text == null) return 0;
            text = text.TrimStart();
            int end = 0;
            if (end < text.Length && (text[end] == '-' || text[end] == '+')) end++;
            while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.')) end++;
            double value = 0;
            while (end > 0 && !double.TryParse(text.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) end--;
            return value;
        }
    }

    public static class StringUtils
    {
        public static string[] SplitString(string text, string separator)
        {
            if (text == null) return null;
            return text.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public static class TypeReflector
    {
        public static object CreateInstanceOf(object o)
        {
            return Activator.CreateInstance(o.GetType());
        }
    }
}

namespace RALDARA.Utilities.Conversion
{
    public static class TimeConverter
    {
        public static DateTime FromStr(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        public static string ToDateTimeStr(DateTime t, bool with_ms)
        {
            return t.ToString(with_ms ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static DateTime AddMilliseconds(DateTime t, double ms)
        {
            return t.AddTicks((long)Math.Round(ms * TimeSpan.TicksPerMillisecond));
        }
    }
}

namespace RALDARA.Utilities.Diagnostic
{
    /// <summary>Start notes the time; Store appends the seconds since Start.</summary>
    public class TimerList
    {
        private readonly Stopwatch _watch = new Stopwatch();
        private readonly List<double> _times = new List<double>();

        public double last_time
        {
            get { return _times.Count > 0 ? _times[_times.Count - 1] : 0; }
        }

        public void Start()
        {
            _watch.Restart();
        }

        public void Store()
        {
            _times.Add(_watch.Elapsed.TotalSeconds);
        }

        public double[] ToArray()
        {
            return _times.ToArray();
        }
    }
}
