/*
 * Reads and writes an Access 97 log database through one DatabaseWrapper, turning its historical,
 * waveform and PQ tables into LogEvent lists and writing historical values back. Reads start at
 * _FillEventsList, which checks the connection and then picks a loader by filter.log_type. Each
 * loader finds the days that match in an index table and totals their record counts for progress.
 * It then queries each day's tables (for historical data, each hour's tables) and passes the rows
 * to an adder that creates or reuses descriptions in the event list. Writes go through the
 * AddRecord overloads, which find or create the day's AllHistoricalLogs row and the hour's time
 * index and value tables, then insert time rows and value rows that point at them by Index. The
 * stats field and update_num are shared by all of these: loaders reset and size them, adders
 * advance them, and _OnLogTimes prints the timers.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Data.OleDb;

using RALDARA;
using RALDARA.Console;
using RALDARA.Plugins;
using RALDARA.Types.Database;
using RALDARA.UI;
using RALDARA.Utilities;
using RALDARA.Utilities.Collections;
using RALDARA.Utilities.Conversion;
using RALDARA.Utilities.Diagnostic;

using LogUtils.Base;
using LogUtils.DataSource.Logs;
using LogUtils.DataSource.Logs.Waveform;
using LogUtils.DataSource.Logs.Historical;
using LogUtils.DataSource.Logs.PQ;
using LogUtils.DataSource.LogDB_v3.Tables;

namespace LogUtils.DataSource
{
    namespace LogDB_v3
    {
        /// <summary>
        /// Plugin data source over one database connection. Either construct it with a
        /// DatabaseWrapper, or call Init(StringBag) with a "filename" entry before any query so
        /// that _EnsureConnected can open the file on first use. Results are ints: the checks here
        /// treat anything at or below zero as a failure and pass it up cast to ERROR_CODES.
        /// </summary>
        public class LogDB_v3
            : LogDataSource, IPluginType
        {
            // ======================================================================
            // - Members
            public Statistics stats = new Statistics();

            /// <summary>
            /// Null until Init(DatabaseWrapper) or the first _EnsureConnected call. Once set, it is
            /// reused for every query and write, and its own timers are printed by _OnLogTimes.
            /// </summary>
            protected DatabaseWrapper _database = null;
            /// <summary>
            /// Set by Init(StringBag). Only its "filename" entry is read, and only when
            /// _EnsureConnected has no database yet.
            /// </summary>
            protected StringBag _params = null;

            // ======================================================================
            // - Properties
            public int MAX_RECORDS_IMPORT = 1000000;
            /// <summary>
            /// Import caps used by the historical loader when UseMaxRecordsImport is true. With no
            /// channel filter the cap is this value. With N filtered channels it is
            /// MAX_RECORDS_IMPORT / N, so 4 channels allow 1000000 / 4 = 250000 possible records.
            /// </summary>
            public int MAX_RECORDS_NO_CHANNELS = 200000;
            /// <summary>
            /// When false, the historical loader sets its cap to one more than the matching count,
            /// so the too-many-records check can never trip.
            /// </summary>
            public bool UseMaxRecordsImport = true;

            /// <summary>
            /// Use the Real Column Name Flag
            /// </summary>
            public static bool USE_REAL_COL_NAMES
            {
                // Write-only. Assigning copies the flag into the static USE_REAL_COL_NAMES of the
                // three historical table classes. Because those fields are static, the value
                // applies to every instance of those classes, not just the ones this object
                // creates.
                set
                {
                    Tables.AllHistoricalLogs.USE_REAL_COL_NAMES = value;
                    Tables.HistLog.USE_REAL_COL_NAMES = value;
                    Tables.HistLogTimeIndex.USE_REAL_COL_NAMES = value;
                }
            }

            // ======================================================================
            // - Methods
            public int QueryItemsList(List<int> items_list)
            {
                // Appends the DataID of each DataPoints row to the caller's list without clearing
                // it first, so calling twice on one list repeats the ids. Returns SUCCESS, the
                // table query's code, or E_DB_CONNECTION_FAILED.
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                // _EnsureConnected returns the wrapper's status; only a value above zero counts as
                // connected here.
                if (_EnsureConnected() > 0)
                {

                    DataPoints _datapoints = new DataPoints(_database);
                    _err = _datapoints.QueryTable();
                    // QueryTable returns a row count or an error code. Zero rows is passed back as
                    // the result code too, not reported as SUCCESS with nothing appended.
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES) _err;
                    }
                    else
                    {
                        for (int i = 0; i < _datapoints.Records.Count; i++)
                        {
                            items_list.Add(_datapoints.Records.Values[i].DataID);
                        }
                        result = ERROR_CODES.SUCCESS;
                    }
                }
                else
                {
                    result = ERROR_CODES.E_DB_CONNECTION_FAILED;
                }

                return (int)result;
            }

            public int QuerySerialNumber(out string serial_number)
            {
                // The out value starts empty so it is defined on every failure path.
                serial_number = "";
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                if (_EnsureConnected() > 0)
                {

                    DeviceInformation _device_info = new DeviceInformation(_database);
                    _err = _device_info.QueryTable();
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                    }
                    else
                    {
                        // When there are several DeviceInformation rows, the last one in the
                        // record list supplies the serial number.
                        serial_number = _device_info.Records.Values[_device_info.Records.Count - 1].SerialNumber;
                        result = ERROR_CODES.SUCCESS;
                    }
                }
                else
                {
                    result = ERROR_CODES.E_DB_CONNECTION_FAILED;
                }

                return (int)result;
            }

            /// <summary>
            /// Computes a counter's rollover from the current profile's scaled format: ten to the
            /// power of (integer digits + unit exponent - decimals). Data ids above 200000 take
            /// this path. All others return E_HANDLER_UNKNOWN with rollover left at 0.
            /// </summary>
            public int GetRollover(int dataid, out ulong rollover)
            {
                rollover = 0;
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                if (_EnsureConnected() > 0)
                {

                    ScaledFormats _sf = new ScaledFormats(_database);
                    _err = _sf.QueryTable_CurrentProfile();
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                    }
                    else
                    {
                        // Only the first row returned by the current-profile query is used.
                        ScaledFormats.Record _r = _sf.Records.Values[0];                        
                        if (dataid > 200000)
                        {
                            // do voltage and current
                            int integer = 5;
                            int units = 1;
                            int decimals = 0;

                            // Digits 0 to 3 map to 5 to 8 integer digits; any other value keeps
                            // the starting 5.
                            switch (_r.Digits)
                            {
                                case 0: integer = 5; break;
                                case 1: integer = 6; break;
                                case 2: integer = 7; break;
                                case 3: integer = 8; break;
                            }

                            // Units give a power-of-ten exponent of 0, 3 or 6. Any other value
                            // leaves units at its starting value of 1.
                            switch (_r.Units)
                            {
                                case 0: units = 0; break;   // Native
                                case 1: units = 3; break;   // Kilo
                                case 2: units = 6; break;   // Mega
                            }

                            // A Decimals value outside 0 to 6 counts as 0.
                            if (_r.Decimals >= 0 && _r.Decimals < 7)
                                decimals = _r.Decimals;

                            // Example: Digits 1, Units 1 and Decimals 2 give 6 + 3 - 2 = 7, so
                            // rollover is 10^7 = 10000000. Math.Pow works in double, and the
                            // result is cast to ulong.
                            int mantissa_digits = integer + units - decimals;
                            rollover = (ulong)Math.Pow(10, mantissa_digits);

                            result = ERROR_CODES.SUCCESS;
                        }
                        else
                        {
                            // do energy
                            result = ERROR_CODES.E_HANDLER_UNKNOWN;
                        }
                    }
                }
                else
                {
                    result = ERROR_CODES.E_DB_CONNECTION_FAILED;
                }

                return (int)result;
            }

            public int QueryMeterType(out string meter_type)
            {
                meter_type = "";
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                if (_EnsureConnected() > 0)
                {

                    DeviceInformation _device_info = new DeviceInformation(_database);
                    _err = _device_info.QueryTable();
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                    }
                    else
                    {
                        // As in QuerySerialNumber, the last DeviceInformation row supplies the
                        // value.
                        meter_type = _device_info.Records.Values[_device_info.Records.Count - 1].HardwareTypeName;
                        result = ERROR_CODES.SUCCESS;
                    }
                }
                else
                {
                    result = ERROR_CODES.E_DB_CONNECTION_FAILED;
                }

                return (int)result;
            }

            /// <summary>
            /// Entry point for reads: it connects, then hands off by log type, timing the whole
            /// hand-off as one process_request entry. A log type other than the three handled
            /// leaves E_NOT_IMPLEMENTED. On success the result is the loader's processed count cast
            /// to ERROR_CODES, not SUCCESS.
            /// </summary>
            protected override int _FillEventsList(LogEventList event_list, LogEventFilter filter)
            {
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                
                // ensure connected
                _err = _EnsureConnected();
                if (_err <= 0)
                {
                    result = (ERROR_CODES)_err;
                }
                else
                {
                    stats.times.process_request.Start();

                    // Which log type are we looking for?
                    switch (filter.log_type)
                    {
                        // Each loader returns its processed count or an error code, and that value
                        // is passed straight through as the result.
                        case LogEventType.HISTORICAL:
                            result = (ERROR_CODES) _FillEventsList_Historical(event_list, filter);
                            break;
                        case LogEventType.WAVEFORM:
                            result = (ERROR_CODES) _FillEventsList_Waveform(event_list, filter);
                            break;
                        case LogEventType.PQ:
                            result = (ERROR_CODES) _FillEventsList_PQ(event_list, filter);
                            break;
                    }

                    // Closes the timer started above for every log type, handled or not. It is
                    // skipped only when connecting fails.
                    stats.times.process_request.Store();
                }

                return (int)result;
            }

            /// <summary>
            /// Loads historical values in three stages. First it finds the days that overlap the
            /// filter. Next it totals the records in overlapping hours to decide whether the load
            /// is allowed. Finally it queries each overlapping hour and adds its rows. Every exit
            /// passes through _DONE, so the progress display is always stopped, including after an
            /// error or a refused import.
            /// </summary>
            private int _FillEventsList_Historical(LogEventList event_list, LogEventFilter filter)
            {
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;

                // =====
                #region Progress Display: Opening
                _progress.Progress_Start("Loading Historical Events");
                _progress.Progress_Info("Scanning for records between " + TimeConverter.ToDateTimeStr(filter.time_start, false)
                    + " and " + TimeConverter.ToDateTimeStr(filter.time_end, false));
                // Starts the "import" step. Its estimate is set once the record count is known and
                // is refreshed by _add_histlog_entries as rows are processed.
                _progress.TimeRem_StartStep("import");

                #endregion

                // =====
                #region Find Historical Logs
                AllHistoricalLogs historical_tables = new AllHistoricalLogs(_database);
                stats.times.query_table.Start();
                // The result is the number of day rows whose hours meet the filter, zero when none
                // match, or a negative error code.
                _err = historical_tables.QueryTable(filter.time_start, filter.time_end);
                stats.times.query_table.Store();

                if (_err < 0) // error
                {
                    _progress.Progress_Error("Failed to read log database"); 
                    result = (ERROR_CODES)_err;
                }
                else if (_err == 0) // none matching
                {
                    _progress.Progress_Warning("No matching data found"); 
                    result = ERROR_CODES.E_LOG_NO_DATA;
                }
                else
                {
                    // found matching hours
                    stats.counts.total.days = historical_tables.Records.Count;

                    // count how many records
                    int _records_matching_count = 0;

                    // depends on filter
                    for (int i = 0; i < historical_tables.Records.Count; i++)
                    {
                        // The count covers only hours that overlap the filter, using the same test
                        // as the load loop below, so it matches the hours that will actually be
                        // queried.
                        for (int hour = 0; hour < 24; hour++)
                        {
                            if (_check_range_contains_hour(filter.time_start, filter.time_end, historical_tables.Records.Values[i].Timestamp, hour))
                            {
                                // Recs holds the number of value rows for that hour across all
                                // data ids, before any channel or per-row time check. The total is
                                // therefore an upper bound on what gets added, hence "possible
                                // records".
                                _records_matching_count += historical_tables.Records.Values[i].Recs[hour];
                            }
                        }
                    }

                    stats.counts.total.items = _records_matching_count;

                    int _max_records_import = 0;
                    if (UseMaxRecordsImport)
                    {
                        if (filter.items_filter.Count == 0)
                        {
                            _max_records_import = MAX_RECORDS_NO_CHANNELS;
                        }
                        else
                        {
                            // Integer division, so 3 filtered channels give 1000000 / 3 = 333333.
                            _max_records_import = MAX_RECORDS_IMPORT / filter.items_filter.Count;
                        }
                    }
                    else
                    {
                        _max_records_import = _records_matching_count + 1;
                    }

                    if (_records_matching_count > _max_records_import)
                    {
                        // Above the cap, a filter spanning under two hours still loads; for
                        // example, 90 minutes gives TotalHours 1.5 and only an info message is
                        // shown. Wider filters stop with E_FILTER_TOO_MANY_RECORDS before any hour
                        // is queried.
                        if ((filter.time_end - filter.time_start).TotalHours < 2)
                        {
                            _progress.Progress_Info("Minimum date range reached (1 hour)");
                        }
                        else
                        {
                            _progress.Progress_Message(_records_matching_count + " possible records found.  Too many to load.");
                            result = ERROR_CODES.E_FILTER_TOO_MANY_RECORDS;
                            goto _DONE;
                        }
                    }
                    else
                    {
                        _progress.Progress_Message(_records_matching_count + " possible records found.");
                    }

                    // =====
                    #region Load All Days which exist between and process them
                    stats.counts.processed = 0;
                    // update_num spaces progress updates to roughly one per thousandth of the
                    // total. For example, 250000 records give 250, so Progress_Set runs at
                    // processed 0, 250, 500 and so on. Totals under 1000 are clamped to 1, so the
                    // modulo in the adders never divides by zero.
                    update_num = _records_matching_count / 1000;
                    if (update_num < 1) update_num = 1;
                    _progress.Progress_Init(_records_matching_count);
                    // The initial estimate uses a per-record time of 0.1. _add_histlog_entries
                    // replaces it with the last measured add time as it goes.
                    _progress.TimeRem_SetEstimate("import", 0.1, _records_matching_count);

                    for (int day = 0; day < historical_tables.Records.Count; day++)
                    {
                        stats.counts.day.day_index = day;
                        stats.times.process_day.Start();

                        // Both tables are created once per day and cleared before each hour. A
                        // skipped hour therefore leaves them empty rather than holding the
                        // previous hour's rows.
                        HistLogTimeIndex time_table = new HistLogTimeIndex(_database);
                        HistLog value_table = new HistLog(_database);

                        // pull the current day out for reference
                        AllHistoricalLogs.Record current_day = historical_tables.Records.Values[day];
                        stats.counts.day.day_timestamp = current_day.Timestamp;

                        // =====
                        #region Iterate for each hour
                        for (int hour = 0; hour < 24; hour++)
                        {
                            stats.counts.day.hour_index = hour;

                            time_table.Clear();
                            value_table.Clear();

                            // An hour is queried only if the day row marks it present, counts rows
                            // for it, and overlaps the filter.
                            if (current_day.Hour[hour] && current_day.Recs[hour] > 0
                                && _check_range_contains_hour(filter.time_start, filter.time_end, historical_tables.Records.Values[day].Timestamp, hour))
                            {
                                stats.times.process_hour.Start();

                                // query the log
                                stats.times.query_table.Start();
                                // Both queries take the day's LogTablesIndex and the hour, the
                                // same pair AddRecord uses to create that hour's tables. Each
                                // query is timed as its own query_table entry.
                                time_table.QueryTable(current_day.LogTablesIndex, hour);
                                stats.times.query_table.Store();
                                stats.times.query_table.Start();
                                value_table.QueryTable(current_day.LogTablesIndex, hour);
                                stats.times.query_table.Store();

                                // process the log
                                try
                                {
                                    // The time table is passed along because value rows carry only
                                    // an Index into it; timestamps are read from there.
                                    _add_histlog_entries(filter, event_list,
                                        time_table, value_table);
                                }
                                catch (Exception e)
                                {
                                    _progress.Progress_Error("Error loading items: " + e.Message);
                                    // failure
                                    if (stats.counts.processed > 0)
                                    {
                                        // A failure mid-load ends the whole request. If rows were
                                        // already processed, the result is that positive count,
                                        // and event_list keeps the events added so far.
                                        result = (ERROR_CODES)stats.counts.processed;
                                    }
                                    else
                                    {
                                        result = ERROR_CODES.E_LOG_FAILED;
                                    }
                                    goto _DONE;
                                }

                                stats.times.process_hour.Store();
                            }
                        }
                        #endregion

                        // stats.counts.processed now counts every value row examined in the
                        // queried hours, including rows the channel or time checks dropped, and it
                        // becomes the result.
                        stats.times.process_day.Store();
                    }
                    #endregion

                    // finished successfully
                    result = (ERROR_CODES)stats.counts.processed;
                }
                #endregion

            // Both early exits and normal completion land here.
            _DONE:
                // =====
                #region Progress Display: Closing
                _progress.Progress_Stop();
                #endregion

                return (int)result;
            }

            /// <summary>
            /// Returns true when the hour window [day_time + hour, day_time + hour + 1 h - 1 ms]
            /// and the closed filter range overlap; the four tests check each end of either range
            /// against the other. Example: a filter from 10:30 to 10:45 and hour 10 give a window
            /// of 10:00 to 10:59:59.999. Neither window end lies in the filter, but the filter
            /// start lies in the window, so the result is true.
            /// </summary>
            private bool _check_range_contains_hour(DateTime filter_start, DateTime filter_end, DateTime day_time, int hour)
            {
                bool result = false;

                DateTime nstart = day_time.AddHours(hour);
                // Subtracting a millisecond keeps the window from touching the next hour. A filter
                // starting exactly at 11:00 fails all four tests for hour 10.
                DateTime nend = day_time.AddHours(hour + 1).AddMilliseconds(-1);

                if (nstart >= filter_start && nstart <= filter_end)
                    result = true;
                if (nend >= filter_start && nend <= filter_end)
                    result = true;
                if (filter_start >= nstart && filter_start <= nend)
                    result = true;
                if (filter_end >= nstart && filter_end <= nend)
                    result = true;

                return result;
            }

            /// <summary>
            /// Follows the same steps as the historical loader, with three differences: there is no
            /// import cap, no progress start or stop, and there is one query per day bounded by the
            /// filter times instead of one per hour.
            /// </summary>
            private int _FillEventsList_Waveform(LogEventList event_list, LogEventFilter filter)
            {
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;


                // =====
                #region Find Waveform Logs
                AllWaveformLogs waveform_tables = new AllWaveformLogs(_database);
                stats.times.query_table.Start();
                _err = waveform_tables.QueryTable(filter.time_start, filter.time_end);
                stats.times.query_table.Store();

                if (_err < 0) // error
                {
                    result = (ERROR_CODES)_err;
                }
                else if (_err == 0) // none matching
                {
                    result = ERROR_CODES.E_LOG_NO_DATA;
                }
                else
                {
                    // found days with waveform data
                    stats.counts.total.days = waveform_tables.Records.Count;

                    // count how many records
                    int _records_count = 0;

                    for (int i = 0; i < waveform_tables.Records.Count; i++)
                    {
                        // Recs here is a single count per day, unlike the per-hour array in the
                        // historical index.
                        _records_count += waveform_tables.Records.Values[i].Recs;
                    }
                    stats.counts.total.items = _records_count;

                    // common settings info
                    FullScales scales = new FullScales(_database);
                    PQWaveLogDataItem waveform_settings = new PQWaveLogDataItem(_database);
                    DeviceInformation device_info = new DeviceInformation(_database);

                    // The settings tables are read once per request and shared by every day of the
                    // load.
                    stats.times.query_table.Start();
                    scales.QueryTable();
                    stats.times.query_table.Store();
                    stats.times.query_table.Start();
                    waveform_settings.QueryTable();
                    stats.times.query_table.Store();
                    stats.times.query_table.Start();
                    device_info.QueryTable();
                    stats.times.query_table.Store();

                    // common device settings
                    event_list.Settings = new Base.DeviceSettings();
                    // The first DeviceInformation row fills the event list's device settings here,
                    // whereas QuerySerialNumber and QueryMeterType read the last row.
                    event_list.Settings.MeterDesignation = device_info.Records.Values[0].MeterDesignation;
                    event_list.Settings.SerialNumber = device_info.Records.Values[0].SerialNumber;
                    event_list.Settings.MeterType = device_info.Records.Values[0].HardwareTypeName;

                    #region Load All Days which exist between and process them
                    stats.counts.processed = 0;
                    // update_num is set as in the historical loader, counted here in waveform
                    // records.
                    update_num = _records_count / 1000;
                    if (update_num < 1)
                        update_num = 1;
                    _progress.Progress_Init(_records_count);

                    // Handed to the adder with each day. It is replaced every day, even when that
                    // day had no data and its table was never queried.
                    WaveformLog prev_day_table = null;

                    for (int day = 0; day < waveform_tables.Records.Count; day++)
                    {
                        stats.counts.day.day_index = day;
                        stats.times.process_day.Start();
                        
                        WaveformLog day_table = new WaveformLog(_database);

                        // pull the current day out for reference
                        AllWaveformLogs.Record current_day = waveform_tables.Records.Values[day];
                        stats.counts.day.day_timestamp = current_day.Timestamp;

                        // =====
                        #region Iterate for each hour
                        if (current_day.HTable && current_day.Recs > 0)
                        {
                            // query the log
                            stats.times.query_table.Start();
                            // Only rows between the filter's start and end come back. The adder
                            // does no time check of its own, so this range is the only time filter
                            // for waveforms.
                            day_table.QueryTable(current_day.LogTablesIndex, filter.time_start, filter.time_end);
                            stats.times.query_table.Store();

                            // process the log
                            _add_waveform_entries(event_list, filter,
                                day_table, prev_day_table,
                                device_info, waveform_settings);
                        }
                        #endregion

                        prev_day_table = day_table;

                        stats.times.process_day.Store();
                    }
                    #endregion

                    // finished successfully
                    result = (ERROR_CODES)stats.counts.processed;
                }
                #endregion

                return (int) result;
            }

            /// <summary>
            /// Follows the same steps as the waveform loader, but reads PQ day tables and passes
            /// their rows to _add_pq_entries.
            /// </summary>
            private int _FillEventsList_PQ(LogEventList event_list, LogEventFilter filter)
            {
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;


                // =====
                #region Find PQ Logs
                AllPQLogs pq_tables = new AllPQLogs(_database);
                stats.times.query_table.Start();
                _err = pq_tables.QueryTable(filter.time_start, filter.time_end);
                stats.times.query_table.Store();

                if (_err < 0) // error
                {
                    result = (ERROR_CODES)_err;
                }
                else if (_err == 0) // none matching
                {
                    result = ERROR_CODES.E_LOG_NO_DATA;
                }
                else
                {
                    // found days with PQ data
                    stats.counts.total.days = pq_tables.Records.Count;

                    // count how many records
                    int _records_count = 0;

                    for (int i = 0; i < pq_tables.Records.Count; i++)
                    {
                        _records_count += pq_tables.Records.Values[i].Recs;
                    }
                    stats.counts.total.items = _records_count;

                    // common settings info
                    FullScales scales = new FullScales(_database);
                    // The waveform settings and device info are read here too, and each day's rows
                    // are passed to the adder together with them.
                    PQWaveLogDataItem waveform_settings = new PQWaveLogDataItem(_database);
                    DeviceInformation device_info = new DeviceInformation(_database);

                    stats.times.query_table.Start();
                    scales.QueryTable();
                    stats.times.query_table.Store();
                    stats.times.query_table.Start();
                    waveform_settings.QueryTable();
                    stats.times.query_table.Store();
                    stats.times.query_table.Start();
                    device_info.QueryTable();
                    stats.times.query_table.Store();

                    // common device settings
                    event_list.Settings = new Base.DeviceSettings();
                    // As for waveforms, the first DeviceInformation row fills the device settings.
                    event_list.Settings.MeterDesignation = device_info.Records.Values[0].MeterDesignation;
                    event_list.Settings.SerialNumber = device_info.Records.Values[0].SerialNumber;
                    event_list.Settings.MeterType = device_info.Records.Values[0].HardwareTypeName;

                    #region Load All Days which exist between and process them
                    stats.counts.processed = 0;
                    update_num = _records_count / 1000;
                    if (update_num < 1)
                        update_num = 1;
                    _progress.Progress_Init(_records_count);

                    PQLog prev_day_table = null;

                    for (int day = 0; day < pq_tables.Records.Count; day++)
                    {
                        stats.counts.day.day_index = day;
                        stats.times.process_day.Start();
                        
                        PQLog day_table = new PQLog(_database);

                        // pull the current day out for reference
                        AllPQLogs.Record current_day = pq_tables.Records.Values[day];
                        stats.counts.day.day_timestamp = current_day.Timestamp;

                        // =====
                        #region Iterate for each hour
                        if (current_day.HTable && current_day.Recs > 0)
                        {
                            // query the log
                            stats.times.query_table.Start();
                            // As with waveforms, the day query carries the filter times and is the
                            // only time filter applied.
                            day_table.QueryTable(current_day.LogTablesIndex, filter.time_start, filter.time_end);
                            stats.times.query_table.Store();

                            // process the log
                            _add_pq_entries(event_list, filter,
                                day_table, prev_day_table,
                                device_info, waveform_settings);
                        }
                        #endregion

                        prev_day_table = day_table;

                        stats.times.process_day.Store();
                    }
                    #endregion

                    // finished successfully
                    result = (ERROR_CODES)stats.counts.processed;
                }
                #endregion

                return (int) result;
            }

            // ======================================================================
            #region Event Adders
            protected
                int _add_histlog_entries(LogEventFilter filter,
                LogEventList event_list,
                HistLogTimeIndex time_table, HistLog value_table)
            {
                // Turns one hour's value rows into HistLogEvents, one event per row that passes
                // the channel filter and falls inside the filter range. Returns how many events
                // were added. stats.counts.processed advances for every row, whether it was added
                // or not.
                int added_count = 0;

                // create lookup table for DataIDs to LogDescription
                SortedList<int, Base.LogDescription> _items_lookup = new SortedList<int, Base.LogDescription>();

                // build list of already existing descriptions
                if (event_list.Descriptions != null)
                {
                    // Seeds the lookup from descriptions already in the list. Later hours and days
                    // then reuse one description per data id instead of adding another.
                    for (int i = 0; i < event_list.Descriptions.Count; i++)
                    {
                        int _did = 0;
                        Base.LogDescription _ldes = event_list.Descriptions.Values[i];
                        if (_ldes.Name.StartsWith("dataid."))
                        {
                            // Only names with the "dataid." prefix are looked up by their data id.
                            _did = (int)util.Val(_ldes.Name.Substring("dataid.".Length));
                            // A name of "dataid.1234" is filed under key 1234.
                            _items_lookup.Add(_did, _ldes);
                        }
                    }
                }

                // =====
                stats.counts.day.current_hour.Reset();
                // The current_hour counters are reset on each call, so they describe only the hour
                // being processed.
                stats.counts.day.current_hour.total_records = value_table.Records.Count;
                for (int i = 0; i < value_table.Records.Count; i++)
                {
                    stats.counts.day.current_hour.index++;

                    // An empty items_filter accepts every row. Otherwise the filter must hold the
                    // row's name in "dataid.<id>" form, such as "dataid.42".
                    Base.LogDescription _item_desc = null;

                    // check filter
                    if ( filter.items_filter.Count == 0
                        || filter.items_filter.Contains("dataid." + value_table.Records[i].DataID) )
                    {
                        // store unique DataIDs
                        int _cindex = value_table.Records[i].Index;
                        // A value row's Index is the key of its time row, and the time table's
                        // indexer resolves it to the row holding the timestamp.
                        HistLogTimeIndex.Record _crec = time_table[_cindex];

                        // Make sure it is within the date range
                        if (_crec.Timestamp >= filter.time_start
                            && _crec.Timestamp <= filter.time_end)
                        {

                            // check to see if one already exists
                            if (_items_lookup.ContainsKey(value_table.Records[i].DataID))
                            {
                                _item_desc = _items_lookup[value_table.Records[i].DataID];
                            }
                            else
                            {
                                // A new data id gets its description created once, then stored
                                // both in the local lookup and in the event list under the same
                                // name.
                                _item_desc = _create_hist_item_desc(value_table.Records[i].DataID);
                                _items_lookup.Add(value_table.Records[i].DataID, _item_desc);
                                event_list.AddDescription(_item_desc.Name, _item_desc);
                            }

                            // Add the value
                            if (_crec != null)
                            {
                                stats.times.add_item.Start();
                                // Each event carries one value, so several data ids recorded at
                                // the same time become separate events sharing a timestamp.
                                event_list.AddEvent(new HistLogEvent(_item_desc, _crec.Timestamp, new object[] { value_table.Records[i].Value }));
                                added_count++;
                                stats.times.add_item.Store();
                            }
                        }
                    }

                    // write to console every update_num points
                    if (stats.counts.processed % update_num == 0)
                    {
                        // The check runs before the increment, so the first row always updates the
                        // display. The remaining-time estimate uses the last measured add time.
                        _progress.Progress_Set(stats.counts.processed);
                        _progress.TimeRem_SetEstimate("import", stats.times.add_item.last_time, stats.counts.total.items, stats.counts.processed);
                    }
                    stats.counts.processed++;
                }

                return added_count;
            }

            // Create a log description for historical data item ids
            protected LogUtils.Base.LogDescription _create_hist_item_desc(int data_id)
            {
                // The description's name and its single double-typed field are both "dataid.<id>".
                // That is the form the lookup above and AddRecord(LogEvent) parse back.
                Base.LogDescription desc = new Base.LogDescription();
                desc.Name = "dataid." + data_id;
                desc.AddDescription("dataid." + data_id, typeof(double));

                return desc;
            }

            /// <summary>
            /// Splits each waveform record into per-channel Samples and appends them to per-channel
            /// WaveformEvents, creating a "wave.&lt;name&gt;" description the first time a channel
            /// appears. Returns the number of records handled, not samples. stats.counts.processed
            /// also advances once per record.
            /// </summary>
            private int _add_waveform_entries(LogEventList event_list, LogEventFilter filter,
                WaveformLog day_table, WaveformLog previous_day_table,
                DeviceInformation device_info, PQWaveLogDataItem wave_settings)
            {
                int added_count = 0;

                for (int i = 0; i < day_table.Records.Count; i++)
                {
                    stats.times.add_item.Start();
                    WaveformLog.Record _wave_rec = day_table.Records.Values[i];

                    // The record's Index selects its row of waveform settings, and the first
                    // DeviceInformation row is passed for every record.
                    List<Samples> _samples = _wave_rec.GetAllSamples(device_info.Records[0], wave_settings.Records[_wave_rec.Index]);
                    for (int j = 0; j < _samples.Count; j++)
                    {
                        Base.LogDescription item_desc = null;

                        // compute the name of the channel for this sample
                        string channel_comp = _samples[j].name;

                        // see if one already exists
                        if (event_list["wave." + channel_comp] != null)
                        {
                            // Both the lookup and the creation go through the same "wave." prefix,
                            // so the two must stay in step.
                            item_desc = event_list["wave." + channel_comp];
                        }
                        else
                        {
                            // create a new waveform log
                            item_desc = _create_wave_item_desc(channel_comp);

                            event_list.AddDescription(item_desc.Name, item_desc);
                        }

                        // create the samples point
                        EventPoints item_points = new EventPoints();

                        // add the trigger (timing) point
                        TriggerPoint trig = new TriggerPoint();
                        // Each appended block carries one trigger point, keyed by the record's
                        // TimingPT index.
                        trig.index = _wave_rec.TimingPT;
                        item_points.points.Add(trig.index, trig);

                        // find the last event in the current log
                        LogUtils.DataSource.Logs.Waveform.WaveformEvent prev_event = null;
                        // Contiguous records continue the latest event with the same description,
                        // found by a backward scan of the whole list. Otherwise, or when no such
                        // event exists, a new event starts.
                        if (_wave_rec.Contiguous)
                        {
                            //try to find the previous event
                            prev_event = _get_prev_event(event_list, item_desc);
                        }

                        if (prev_event == null)
                        {
                            // create a new event, if one wasn't found or contiguous is not set
                            prev_event = new LogUtils.DataSource.Logs.Waveform.WaveformEvent();
                            // A new event's timestamp is the trigger time plus Trigger_ms, and its
                            // first-sample time is Start_Time plus Start_ms. Labels and sample
                            // settings are copied from this first Samples block only.
                            prev_event.Description = item_desc;

                            // time the trigger occurred
                            prev_event.Timestamp = _wave_rec.Trigger_Time.AddMilliseconds(_wave_rec.Trigger_ms);

                            // copy over the basic settings
                            prev_event.samples.channel_label = _samples[j].channel_label;
                            prev_event.samples.phase_label = _samples[j].phase_label;
                            prev_event.samples.sample_length = _samples[j].sample_length;
                            prev_event.samples.name = _samples[j].name;
                            prev_event.samples.rms_recorded = _samples[j].rms_recorded;
                            prev_event.samples.frequency_recorded = _samples[j].frequency_recorded;
                            prev_event.samples.time_first_sample = _wave_rec.Start_Time.AddMilliseconds(_wave_rec.Start_ms);
                            prev_event.samples.nominal_frequency = filter.nominal_frequency;
                            // Samples per second is the settings' SampleRate times the filter's
                            // nominal frequency, cast to int; for example, a SampleRate of 128 at
                            // 60 gives 7680.
                            prev_event.samples.samples_per_second = (int)(wave_settings.Records[_wave_rec.Index].SampleRate * prev_event.samples.nominal_frequency);
                            prev_event.samples.sample_type = _samples[j].sample_type;

                            prev_event.samples.settings_set = true;

                            // The event enters the list before any samples are appended. Append
                            // below fills it through the same reference for both new and continued
                            // events.
                            event_list.AddEvent(prev_event);
                        }


                        // append it to the last event
                        prev_event.Append(_samples[j], item_points);

                    }

                    added_count++;
                    stats.times.add_item.Store();

                    // write to console every update_num points
                    if (stats.counts.processed % update_num == 0)
                        _progress.Progress_Set(stats.counts.processed);
                    stats.counts.processed++;
                }

                return added_count;
            }

            /// <summary>
            /// Adds one PQEvent per PQ row. All of them share a single "pq" description, created on
            /// the first call and reused afterwards.
            /// </summary>
            private int _add_pq_entries(LogEventList event_list, LogEventFilter filter,
                PQLog day_table, PQLog previous_day_table,
                DeviceInformation device_info, PQWaveLogDataItem wave_settings)
            {
                int added_count = 0;


                // create the log descriptions
                PQLogDescription item_desc = new PQLogDescription();

                if (event_list["pq"] != null)
                {
                    // The stored description is cast back to PQLogDescription, so any other
                    // description type registered under "pq" would throw InvalidCastException
                    // here.
                    item_desc = (PQLogDescription)event_list["pq"];
                }
                else
                {
                    item_desc.Name = "pq";
                    item_desc.AddDescription("EventDesc", typeof(PQEvent.PQLogItem));
                    event_list.AddDescription(item_desc.Name, item_desc);
                }

                for (int i = 0; i < day_table.Records.Count; i++)
                {
                    stats.times.add_item.Start();
                    PQLog.Record _pq_rec = day_table.Records.Values[i];

                    // add an entry for this PQLog
                    PQEvent _pqevent = new PQEvent(item_desc, _pq_rec.StartTimeComputed);
                    // The event time is the row's StartTimeComputed, and the event type comes from
                    // GetEventType, not from a raw column.
                    _pqevent.EventDesc.channel = _pq_rec.ChannelName;
                    _pqevent.EventDesc.duration = _pq_rec.Duration;
                    _pqevent.EventDesc.event_type = _pq_rec.GetEventType();
                    _pqevent.EventDesc.worst_case_percent = _pq_rec.PQPercent;
                    _pqevent.EventDesc.worst_case_value = _pq_rec.PQValue;

                    event_list.AddEvent(_pqevent);

                    added_count++;
                    stats.times.add_item.Store();

                    // write to console every update_num points
                    if (stats.counts.processed % update_num == 0)
                        _progress.Progress_Set(stats.counts.processed);
                    stats.counts.processed++;
                }

                return added_count;
            }

            /// <summary>
            /// Scans from the newest event backward and returns the first whose description name
            /// matches, so the most recent event for that channel wins. The cast assumes every
            /// event under a "wave." name is a WaveformEvent. Each call can walk the whole list.
            /// </summary>
            private WaveformEvent _get_prev_event(LogEventList list, Base.LogDescription item_desc)
            {
                // find the last event in the list with the matching name
                for (int i = (int)list.Count - 1; i >= 0; i--)
                {
                    if (list[i].Description.Name == item_desc.Name)
                        return (WaveformEvent)list[i];
                }

                return null;
            }

                // Create a log description for waveform log events
                protected Base.LogDescription _create_wave_item_desc(string channel)
                {
                    // Waveform descriptions hold two fields: the Samples blocks and the
                    // EventPoints that mark triggers.
                    WaveformLogDescription desc = new WaveformLogDescription();
                    desc.Name = "wave." + channel;
                    desc.AddDescription("Samples", typeof(Samples));
                    desc.AddDescription("EventPoints", typeof(EventPoints));

                    return desc;
                }
            #endregion

            // ======================================================================
            #region Log Adding
            public int AddRecords(LogEventList records)
            {
                // Writes each event through AddRecord(LogEvent), in list order. It stops at the
                // first failure and returns that code; events written before it stay written. An
                // empty list returns SUCCESS.
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                
                // ensure connected
                _err = _EnsureConnected();
                if (_err <= 0)
                {
                    ConsoleUtils.WriteError("Failed to connect, unable to AddRecords: " + (ERROR_CODES)_err);
                    result = (ERROR_CODES)_err;
                }
                else
                {
                    for (int i = 0; i < records.Count; i++)
                    {
                        Base.LogEvent item = records[i];

                        _err = AddRecord(item);
                        if (_err <= 0)
                        {
                            result = (ERROR_CODES)_err;
                            goto _DONE;
                        }
                    }

                    result = ERROR_CODES.SUCCESS;
                }

            _DONE:
                return (int)result;
            }

            /// <summary>
            /// Writes a time-sorted map from timestamps to data-id/value sets. Entries with the
            /// same date and hour are bundled into one AddRecord call, so each hour's tables are
            /// looked up once per bundle.
            /// </summary>
            public int AddRecords(SortedList<DateTime, SortedList<int, double>> records,
                ProgressIndicator pi)
            {
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                
                // ensure connected
                _err = _EnsureConnected();
                if (_err <= 0)
                {
                    ConsoleUtils.WriteError("Failed to connect, unable to AddRecords: " + (ERROR_CODES)_err);
                    result = (ERROR_CODES)_err;
                }
                else
                {
                    // Progress counts input timestamps, not bundles.
                    pi.Progress_Init(records.Count);
                    for (int i = 0; i < records.Count; i++)
                    {
                        // bundle all records with identical day/hour records together
                        List<DateTime> hour_dates = new List<DateTime>();
                        List<SortedList<int, double>> hour_recs = new List<SortedList<int, double>>();

                        DateTime _time = records.Keys[i];

                        // Grouping compares the Hour and the Date, so one bundle is one hour of one
                        // day. The key at i always matches itself, so each pass takes at least one
                        // record and the outer loop always advances.
                        while (i < records.Count &&
                            records.Keys[i].Hour == _time.Hour && records.Keys[i].Date == _time.Date)
                        {
                            hour_recs.Add(records.Values[i]);
                            hour_dates.Add(records.Keys[i]);
                            i++;
                        }

                        // just in case nothing was bundled
                        if (hour_recs.Count > 0)
                        {
                            _err = AddRecord(hour_dates, hour_recs);
                            if (_err <= 0)
                            {
                                result = (ERROR_CODES)_err;
                                goto _DONE;
                            }
                        }

                        // Example: keys 10:05, 10:40 and 11:02 on one date. The first pass takes
                        // indexes 0 and 1 and leaves i at 2, so progress shows 2. The i-- then
                        // makes it 1, and the for loop's increment brings it back to 2 for the
                        // 11:02 bundle.
                        pi.Progress_Set(i);

                        // step back so the first record of the next hour is not skipped
                        i--;
                    }

                    result = ERROR_CODES.SUCCESS;
                }

            _DONE:
                return (int)result;
            }

            // assumes that the hour_dates and hour_recs are all in the same hour
            private int AddRecord(List<DateTime> hour_dates, List<SortedList<int, double>> hour_recs)
            {
                // Writes one hour's bundle in five steps. It finds or creates the day row and hour
                // tables, then inserts one time row per timestamp. It reads each time row back to
                // learn its Index and inserts all value rows in one call. Finally it marks the
                // hour and adds the value count to the day row. hour_dates must hold at least one
                // entry, because the day and hour come from the first.
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                int table_id = 0;

                // get the hour from the first record
                int _hour = hour_dates[0].TimeOfDay.Hours;

                // ===
                // See if the matching AllHistLogs table exists, create it otherwise
                AllHistoricalLogs alllogs = new AllHistoricalLogs(_database);
                // The day row is looked up by the bundle's first timestamp.
                AllHistoricalLogs.Record allrec = alllogs.QueryRecord(hour_dates[0]);
                if (allrec == null)
                {
                    // Try to insert a new AllLogs table
                    allrec = new AllHistoricalLogs.Record(hour_dates[0]);
                    try
                    {
                        // If the insert raises OleDbException, the catch checks across all dates
                        // that the index table really holds no rows before creating it and
                        // retrying. If the table has rows, _err stays 0 and the failure branch
                        // below reports it.
                        _err = AllHistoricalLogs.InsertRecord(_database, allrec);
                    }
                    catch (OleDbException)
                    {
                        // likely the table doesn't exist, create it

                        int _test = alllogs.QueryTable(DateTime.MinValue, new DateTime(3000, 1, 1));
                        if (_test == 0)
                        {
                            // really doesn't exist
                            AllHistoricalLogs.CreateTable(_database, true);
                            _err = AllHistoricalLogs.InsertRecord(_database, allrec);
                        }
                    }

                    // A positive insert result is the new day row's id, which becomes table_id for
                    // the hour tables.
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create AllHistoricalLogs entry: " + _err);
                        goto _DONE;
                    }
                    // retrieve the table id
                    table_id = _err;

                    // create the new HistLogTimeIndex
                    _err = HistLogTimeIndex.CreateTable(_database, table_id, _hour, false);
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create HistLogTimeIndex table: " + _err);
                        goto _DONE;
                    }

                    // create the new HistLog
                    _err = HistLog.CreateTable(_database, table_id, _hour, false);
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create HistLog table: " + _err);
                        goto _DONE;
                    }
                }
                else
                {
                    // An existing day row supplies the table id. This hour's tables may still be
                    // missing, which the catch on the time-row insert handles.
                    table_id = allrec.LogTablesIndex;
                }

                // ===
                // now we have the right set of tables to insert w/ make a log
                // add the log
                List<HistLogTimeIndex.Record> hourrecs = new List<HistLogTimeIndex.Record>();
                // One time row per timestamp in the bundle, in the order given.
                for (int j = 0; j < hour_dates.Count; j++)
                {
                    hourrecs.Add(new HistLogTimeIndex.Record(hour_dates[j]));
                }
                try
                {
                    _err = HistLogTimeIndex.InsertRecords(_database, table_id, _hour, hourrecs);
                }
                catch (OleDbException)
                {
                    // likely the table hasn't been created, create it
                    HistLogTimeIndex hourtest = new HistLogTimeIndex(_database);
                    // The hour's tables are created only when a query of its time index returns no
                    // rows. For a day row that already existed, this catch is the only place a new
                    // hour gets its tables.
                    int _test = hourtest.QueryTable(table_id, _hour);
                    if (_test == 0)
                    {
                        // really doesn't exist
                        HistLogTimeIndex.CreateTable(_database, table_id, _hour, true);
                        HistLog.CreateTable(_database, table_id, _hour, false);

                        _err = HistLogTimeIndex.InsertRecords(_database, table_id, _hour, hourrecs);
                    }
                }

                if (_err <= 0)
                {
                    result = (ERROR_CODES)_err;
                    ConsoleUtils.WriteError("Failed to create HistLogTimeIndex entry: " + _err);
                    goto _DONE;
                }
                
                // Each value row takes the Index of its own time's row in the time index table.
                HistLogTimeIndex time_index = new HistLogTimeIndex(_database);
                List<HistLog.Record> histlogrecs = new List<HistLog.Record>();
                for (int i = 0; i < hour_recs.Count; i++)
                {
                    // Runs one query per timestamp. The returned row's Index is what every value
                    // row at that time points to.
                    int histlogtableid = time_index.QueryRecord(table_id, _hour, hourrecs[i]._timestamp, hourrecs[i].ms).Index;
                    for (int j = 0; j < hour_recs[i].Count; j++)
                    {
                        int data_id = hour_recs[i].Keys[j];
                        HistLog.Record histlogitem = new HistLog.Record();
                        histlogitem.Index = histlogtableid;
                        histlogitem.DataID = data_id;
                        histlogitem.Value = hour_recs[i].Values[j];
                        histlogrecs.Add(histlogitem);
                    }
                }
                // All value rows of the bundle go in with one InsertRecords call.
                _err = HistLog.InsertRecords(_database, table_id, _hour, histlogrecs);
                if (_err <= 0)
                {
                    result = (ERROR_CODES)_err;
                    ConsoleUtils.WriteError("Failed to create HistLog entry: " + _err);
                    goto _DONE;
                }

                // mark the hour and count its value rows in the day's record
                allrec.Hour[_hour] = true;
                // Recs grows by the number of value rows written, which is what the historical
                // loader sums to size its imports. UpdateRecord then writes the changed day row
                // back.
                allrec.Recs[_hour] += histlogrecs.Count;
                _err = alllogs.UpdateRecord(allrec);
                if (_err <= 0)
                {
                    result = (ERROR_CODES)_err;
                    ConsoleUtils.WriteError("Failed to update AllHistoricalLogs entry: " + _err);
                    goto _DONE;
                }

                result = ERROR_CODES.SUCCESS;

            _DONE:
                return (int)result;
            }

            /// <summary>
            /// Writes the values of a single timestamp. It uses the same table lookup and creation
            /// as the bundled overload, then inserts one time row.
            /// </summary>
            private int AddRecord(DateTime timestamp, SortedList<int, double> items)
            {
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                int table_id = 0;

                // get the hour
                int _hour = timestamp.TimeOfDay.Hours;

                // ===
                // See if the matching AllHistLogs table exists, create it otherwise
                AllHistoricalLogs alllogs = new AllHistoricalLogs(_database);
                AllHistoricalLogs.Record allrec = alllogs.QueryRecord(timestamp);
                if (allrec == null)
                {
                    // Try to insert a new AllLogs table
                    allrec = new AllHistoricalLogs.Record(timestamp);
                    try
                    {
                        _err = AllHistoricalLogs.InsertRecord(_database, allrec);
                    }
                    catch (OleDbException)
                    {
                        // likely the table doesn't exist, create it

                        int _test = alllogs.QueryTable(DateTime.MinValue, new DateTime(3000, 1, 1));
                        if (_test == 0)
                        {
                            // really doesn't exist
                            AllHistoricalLogs.CreateTable(_database, true);
                            _err = AllHistoricalLogs.InsertRecord(_database, allrec);
                        }
                    }

                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create AllHistoricalLogs entry: " + _err);
                        goto _DONE;
                    }
                    // retrieve the table id
                    table_id = _err;

                    // create the new HistLogTimeIndex
                    _err = HistLogTimeIndex.CreateTable(_database, table_id, _hour, false);
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create HistLogTimeIndex table: " + _err);
                        goto _DONE;
                    }

                    // create the new HistLog
                    _err = HistLog.CreateTable(_database, table_id, _hour, false);
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create HistLog table: " + _err);
                        goto _DONE;
                    }
                }
                else
                {
                    table_id = allrec.LogTablesIndex;
                }
                
                // ===
                // now we have the right set of tables to insert w/ make a log
                // add the log
                HistLogTimeIndex.Record hourrec = new HistLogTimeIndex.Record(timestamp);
                try
                {
                    _err = HistLogTimeIndex.InsertRecord(_database, table_id, _hour, hourrec);
                }
                catch (OleDbException)
                {
                    // likely the table hasn't been created, create it
                    HistLogTimeIndex hourtest = new HistLogTimeIndex(_database);
                    int _test = hourtest.QueryTable(table_id, _hour);
                    if (_test == 0)
                    {
                        // really doesn't exist
                        HistLogTimeIndex.CreateTable(_database, table_id, _hour, true);
                        HistLog.CreateTable(_database, table_id, _hour, false);

                        _err = HistLogTimeIndex.InsertRecord(_database, table_id, _hour, hourrec);
                    }
                }

                if (_err <= 0)
                {
                    result = (ERROR_CODES)_err;
                    ConsoleUtils.WriteError("Failed to create HistLogTimeIndex entry: " + _err);
                    goto _DONE;
                }
                
                // The time-row insert's positive result is used directly as the Index of every
                // value row, with no query back.
                int histlogtableid = _err;
                List<HistLog.Record> histlogrecs = new List<HistLog.Record>();
                for (int i = 0; i < items.Count; i++)
                {
                    int data_id = items.Keys[i];
                    HistLog.Record histlogitem = new HistLog.Record();
                    histlogitem.Index = histlogtableid;
                    histlogitem.DataID = data_id;
                    histlogitem.Value = items.Values[i];
                    histlogrecs.Add(histlogitem);
                }
                _err = HistLog.InsertRecords(_database, table_id, _hour, histlogrecs);
                if (_err <= 0)
                {
                    result = (ERROR_CODES)_err;
                    ConsoleUtils.WriteError("Failed to create HistLog entry: " + _err);
                    goto _DONE;
                }

                result = ERROR_CODES.SUCCESS;

            _DONE:
                return (int)result;
            }

            /// <summary>
            /// Like the private overloads, a missing table is created when an insert fails.
            /// </summary>
            public int AddRecord(Base.LogEvent item)
            {
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;
                int table_id = 0;

                // get the hour
                int _hour = item.Timestamp.TimeOfDay.Hours;

                // ===
                // See if the matching AllHistLogs table exists, create it otherwise
                AllHistoricalLogs alllogs = new AllHistoricalLogs(_database);
                AllHistoricalLogs.Record allrec = alllogs.QueryRecord(item.Timestamp);
                if (allrec == null)
                {
                    // Try to insert a new AllLogs table
                    allrec = new AllHistoricalLogs.Record(item.Timestamp);
                    try
                    {
                        _err = AllHistoricalLogs.InsertRecord(_database, allrec);
                    }
                    catch (OleDbException)
                    {
                        // likely the table doesn't exist, create it

                        int _test = alllogs.QueryTable(DateTime.MinValue, new DateTime(3000, 1, 1));
                        if (_test == 0)
                        {
                            // really doesn't exist
                            AllHistoricalLogs.CreateTable(_database, true);
                            _err = AllHistoricalLogs.InsertRecord(_database, allrec);
                        }
                    }

                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create AllHistoricalLogs entry: " + _err);
                        goto _DONE;
                    }
                    // retrieve the table id
                    table_id = _err;

                    // create the new HistLogTimeIndex
                    _err = HistLogTimeIndex.CreateTable(_database, table_id, _hour, false);
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create HistLogTimeIndex table: " + _err);
                        goto _DONE;
                    }

                    // create the new HistLog
                    _err = HistLog.CreateTable(_database, table_id, _hour, false);
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create HistLog table: " + _err);
                        goto _DONE;
                    }
                }
                else
                {
                    table_id = allrec.LogTablesIndex;
                }
                
                // ===
                // now we have the right set of tables to insert w/ make a log
                // add the log
                HistLogTimeIndex.Record hourrec = new HistLogTimeIndex.Record(item.Timestamp);
                try
                {
                    _err = HistLogTimeIndex.InsertRecord(_database, table_id, _hour, hourrec);
                }
                catch (OleDbException)
                {
                    // likely the table hasn't been created, create it
                    HistLogTimeIndex hourtest = new HistLogTimeIndex(_database);
                    int _test = hourtest.QueryTable(table_id, _hour);
                    if (_test == 0)
                    {
                        // really doesn't exist
                        HistLogTimeIndex.CreateTable(_database, table_id, _hour, true);
                        HistLog.CreateTable(_database, table_id, _hour, false);

                        _err = HistLogTimeIndex.InsertRecord(_database, table_id, _hour, hourrec);
                    }
                }

                if (_err <= 0)
                {
                    result = (ERROR_CODES)_err;
                    ConsoleUtils.WriteError("Failed to create HistLogTimeIndex entry: " + _err);
                    goto _DONE;
                }
                
                int histlogtableid = _err;
                for (int i = 0; i < item.Description.Count; i++)
                {
                    // need to hash in the dataid
                    int data_id;
                    // Field names in "dataid.<id>" form lose the prefix before parsing, so
                    // "dataid.17" is parsed from "17". Any other name is parsed whole.
                    if (item.Description[i].name.StartsWith("dataid."))
                    {
                        data_id = (int)util.Val(item.Description[i].name.Substring("dataid.".Length));
                    }
                    else
                    {
                        data_id = (int)util.Val(item.Description[i].name);
                    }

                    HistLog.Record histlogitem = new HistLog.Record();
                    histlogitem.Index = histlogtableid;
                    histlogitem.DataID = data_id;
                    histlogitem.Value = item.Description[i].ToDouble(item[i]);
                    // Value rows are inserted one at a time, and the first failure stops the loop,
                    // leaving the rows already inserted in place.
                    _err = HistLog.InsertRecord(_database, table_id, _hour, histlogitem);
                    if (_err <= 0)
                    {
                        result = (ERROR_CODES)_err;
                        ConsoleUtils.WriteError("Failed to create HistLog entry: " + _err);
                        goto _DONE;
                    }
                }

                // mark the hour and count its value rows in the day's record
                allrec.Hour[_hour] = true;
                // Recs grows by the field count, which matches the number of value rows inserted
                // above.
                allrec.Recs[_hour] += item.Description.Count;
                _err = alllogs.UpdateRecord(allrec);
                if (_err <= 0)
                {
                    result = (ERROR_CODES)_err;
                    ConsoleUtils.WriteError("Failed to update AllHistoricalLogs entry: " + _err);
                    goto _DONE;
                }

                result = ERROR_CODES.SUCCESS;

            _DONE:
                return (int)result;
            }
            #endregion

            /// <summary>
            /// Prints every stored time in each of this class's timer lists, then the database
            /// wrapper's query, build and fill timers, each to three decimals. Stats are reset only
            /// by the constructor and Init(StringBag), so lists can hold times from several
            /// requests. It reads _database directly, so a database must already be set.
            /// </summary>
            protected override void _OnLogTimes()
            {
                _progress.Progress_Info("Convert statistics:");

                _progress.Progress_Info("  Process Day:");
                var pd = stats.times.process_day.ToArray();
                for (int i = 0; i < pd.Length; i++)
                    _progress.Progress_Info("    " + pd[i].ToString("0.000"));
                _progress.Progress_Info("  Process Hour:");
                pd = stats.times.process_hour.ToArray();
                for (int i = 0; i < pd.Length; i++)
                    _progress.Progress_Info("    " + pd[i].ToString("0.000"));
                _progress.Progress_Info("  Process Request:");
                pd = stats.times.process_request.ToArray();
                for (int i = 0; i < pd.Length; i++)
                    _progress.Progress_Info("    " + pd[i].ToString("0.000"));

                _progress.Progress_Info("  Query Table:");
                pd = stats.times.query_table.ToArray();
                for (int i = 0; i < pd.Length; i++)
                    _progress.Progress_Info("    " + pd[i].ToString("0.000"));


                _progress.Progress_Info("  Db Query:");
                pd = _database.stats.timers.Query.ToArray();
                for (int i = 0; i < pd.Length; i++)
                    _progress.Progress_Info("    " + pd[i].ToString("0.000"));

                _progress.Progress_Info("  Db Query Build:");
                pd = _database.stats.timers.QueryBuild.ToArray();
                for (int i = 0; i < pd.Length; i++)
                    _progress.Progress_Info("    " + pd[i].ToString("0.000"));

                _progress.Progress_Info("  Db Query Fill:");
                pd = _database.stats.timers.QueryFill.ToArray();
                for (int i = 0; i < pd.Length; i++)
                    _progress.Progress_Info("    " + pd[i].ToString("0.000"));
            }
            
            // ===========================================================================================================
            // - Database
            protected int _EnsureConnected()
            {
                // On first use, opens the database as an Access 97 connection using the "filename"
                // parameter. On every call it returns the wrapper's EnsureConnected status; a
                // value above zero means usable.
                ERROR_CODES result = ERROR_CODES.E_NOT_IMPLEMENTED;

                int _err = 0;

                // ensure connected to the database
                if (_database == null)
                {
                    _database = new DatabaseWrapper();

                    // Requires Init(StringBag) beforehand, because _params is set only there.
                    string filename = _params["filename"];

                    _err = _database.Connect(filename, DatabaseWrapper.CONNECTION_TYPE.CONN_ACCESS_97);
                    if (_err <= 0)
                    {
                        // failed to connect
                        ConsoleUtils.WriteError("Failed to connect to LogDb_v3 database: " + (ERROR_CODES)_err);
                        result = (ERROR_CODES)_err;
                        goto _DONE;
                    }
                }
                result = (ERROR_CODES)_database.EnsureConnected();

            _DONE:
                return (int)result;
            }

            /// <summary>
            /// Adopts an existing wrapper and sets its PersistantConnection flag. Since _database
            /// is then non-null, _EnsureConnected never reads _params.
            /// </summary>
            public override void Init(DatabaseWrapper db)
            {
                _database = db;
                _database.PersistantConnection = true;
            }

            /// <summary>
            /// Resets the statistics and keeps the parameter bag for a later _EnsureConnected; it
            /// does not connect.
            /// </summary>
            public override void Init(StringBag param_bag)
            {
                stats.Reset();
                _params = param_bag;
            }

            // used to speed up writes to the console
            private int update_num = 1;

            // ======================================
            // - Data source info
            public override string Description
            {
                get
                {
                    return "";
                }
            }

            public override string Name
            {
                get
                {
                    return "DataSource.LogDB_v3";
                }
            }

            public override string Version
            {
                get
                {
                    // Built from the assembly that contains this class.
                    return AppUtil.BuildAppVersionString(Assembly.GetExecutingAssembly(), false);
                }
            }

            // ======================================================================
            public LogDB_v3() : base()
            {
                // Statistics is a struct whose TimerList fields start null, so they are created
                // here before any timer is used.
                stats.Reset();
            }

            public LogDB_v3(DatabaseWrapper db) : this()
            {
                // Runs the parameterless constructor first, so the stats are ready before the
                // database is adopted.
                Init(db);
            }

            // =====

            public struct Statistics
            {
                // =====
                #region Times
                public Times times;
                /// <summary>
                /// The loaders and adders call Start and Store on these lists in pairs, and
                /// _OnLogTimes prints what they hold.
                /// </summary>
                public struct Times
                {
                    public TimerList query_table;
                    public TimerList add_item;
                    public TimerList process_hour;
                    public TimerList process_day;
                    public TimerList process_request;

                    /// <summary>
                    /// Replaces each list with a new one, dropping all stored times.
                    /// </summary>
                    public void Reset()
                    {
                        query_table = new TimerList();
                        add_item = new TimerList();
                        process_day = new TimerList();
                        process_hour = new TimerList();
                        process_request = new TimerList();
                    }

                    public string ReportStr
                    {
                        get
                        {
                            string result;
                            // Gives a one-line report of the latest day, hour, request and query
                            // times.
                            result = "d: " + process_day.last_time.ToString("0.000") + 
                                ", h: " + process_hour.last_time.ToString("0.000") + 
                                ", r: " + process_request.last_time.ToString("0.000") +
                                ", q: " + query_table.last_time.ToString("0.000");
                            return result;
                        }
                    }
                }
                #endregion

                // =====
                #region Counts
                public Counts counts;
                /// <summary>
                /// stats is a field and these are nested structs, so code updates them through the
                /// full stats.counts path. Copying stats.counts into a local would change only the
                /// copy.
                /// </summary>
                public struct Counts
                {
                    public CurrentDay day;
                    public Total total;
                    /// <summary>
                    /// Rows or records handled in the current request. Loaders reset it, adders
                    /// increment it, and it becomes the request's result.
                    /// </summary>
                    public int processed;

                    public void Reset()
                    {
                        day.Reset();
                        total.Reset();
                        processed = 0;
                    }

                    // =====
                    public struct CurrentDay
                    {
                        /// <summary>
                        /// Tracks the position within the hour being processed, as kept by
                        /// _add_histlog_entries.
                        /// </summary>
                        public CurrentHour current_hour;
                        public int hour_index;

                        public int day_index;
                        public DateTime day_timestamp;

                        public void Reset()
                        {
                            current_hour.Reset();
                            hour_index = 0;
                            day_index = 0;
                            day_timestamp = new DateTime();
                        }

                        public struct CurrentHour
                        {
                            public int total_records;
                            public int index;

                            public void Reset()
                            {
                                total_records = 0;
                                index = 0;
                            }
                        }
                    }

                    public struct Total
                    {
                        /// <summary>
                        /// days is the day-row count from the index query, and items is the record
                        /// total used for progress and time estimates.
                        /// </summary>
                        public int days;
                        public int items;

                        public void Reset()
                        {
                            days = 0;
                            items = 0;
                        }
                    }
                }
                #endregion

                // ======================================================================
                public void Reset()
                {
                    // Resets timers and counters together. The default constructor and
                    // Init(StringBag) call it; the loaders reset only the processed count.
                    times.Reset();
                    counts.Reset();
                }
            }
        }
    }
}
