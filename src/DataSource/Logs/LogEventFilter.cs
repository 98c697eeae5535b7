using System;
using System.Collections.Generic;
using System.Linq;
using RALDARA.Utilities.Collections;
using RALDARA.Utilities.Conversion;
using RALDARA.Utilities;


namespace LogUtils.DataSource.Logs
{
    /// <summary>
    /// Defines a filter that can be used to filter the logs
    /// when a log DataSource is loaded
    /// </summary>
    public class LogEventFilter
    {
        /// <summary>
        /// Constructor defaults stay in force for any key FromBag does not read.
        /// </summary>
        public LogEventType log_type;

        public List<string> items_filter;

        public DateTime time_start;

        public DateTime time_end;

        public double nominal_frequency;


        /// <summary>
        /// Builds a filter from the values of a bag.
        /// </summary>
        /// <param name="bag"></param>
        /// <returns></returns>
        public static LogEventFilter FromBag(StringBag bag)
        {
            LogEventFilter filter = new LogEventFilter();

            // filter.items is split on ';', e.g. "Vrms;UNTY" gives two entries. nominal_frequency
            // is never read from the bag and stays 60.0.
            filter.log_type = ParseLogEventType_str(bag["filter.log.type"]);
            filter.items_filter = GetItemFilters(bag["filter.items"]);

            // Absent time keys leave the constructor's open range.
            if (bag.Contains("filter.time.start"))
            {
                filter.time_start = TimeConverter.FromStr(bag["filter.time.start"]);
            }

            if (bag.Contains("filter.time.end"))
            {
                filter.time_end = TimeConverter.FromStr(bag["filter.time.end"]);
            }

            return filter;
        }


        /// <summary>
        /// Parses the type of the log event.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns>LogEventType.</returns>
        public static LogEventType ParseLogEventType_str(string str)
        {
            LogEventType type = LogEventType.UNKNOWN;
            try
            {
                // Enum.Parse here is case-sensitive and also accepts numbers. "2" gives WAVEFORM,
                // and an undefined number such as "7" is returned without error. Null or an
                // unknown name throws, which leaves UNKNOWN.
                type = (LogEventType)Enum.Parse(typeof(LogEventType), str);
            }
            catch (Exception)
            {

            }
            return type;
        }


        /// <summary>
        /// Gets the item filters.
        /// </summary>
        /// <param name="bag">The bag.</param>
        /// <returns>List{System.String}.</returns>
        public static List<string> GetItemFilters(StringBag bag)
        {
            List<string> retlist = new List<string>();

            StringBag filters = bag.Filter("filter.type.");
            TagValuePair[] value_pairs = filters.ToArray();

            for (int i = 0; i < value_pairs.Length; i++)
			{
                // Only the values are kept; tags are dropped.
                retlist.Add(value_pairs[i].Value);
            }

            return retlist;
        }

        /// <summary>
        /// Gets the item filters.
        /// </summary>
        /// <param name="liststr">The liststr.</param>
        /// <returns>List{System.String}.</returns>
        public static List<string> GetItemFilters(string liststr)
        {
            List<string> retlist = new List<string>();

            string[] ss = StringUtils.SplitString(liststr, ";");
            if (ss != null)
            {
                retlist.AddRange(ss);
            }

            return retlist;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="LogEventFilter"/> class.
        /// </summary>
        public LogEventFilter()
        {
            log_type = LogEventType.UNKNOWN;
            items_filter = new List<string>();
            time_start = DateTime.MinValue;
            // This is year 8999, so adding up to 1000 years to the end time cannot overflow
            // DateTime.
            time_end = DateTime.MaxValue.AddYears(-1000);
            nominal_frequency = 60.0;
        }

	
    }
}
