using System;
using System.Collections.Generic;
using System.Data;
using RALDARA.Types.Database;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
    /// <summary>
    /// Internal class - do not use externally, in case WfmFileDOR fails:
    /// Wrapper for the AllWaveformLogs table in the event logs DB.
    /// Contains some functions for reading and building a list of its contents.
    /// </summary>
    internal class AllWaveformLogs
    {
        /// <summary>
        /// Holds the variables defining a record in the table
        /// </summary>
        public class Record
        {
            /// <summary>
            /// The index of the record in the table
            /// </summary>
            public int LogTablesIndex;
            /// <summary>
            /// The date/time that the record of the day was created
            /// </summary>
            public DateTime Timestamp;
            /// <summary>
            /// The HTable column of the record
            /// </summary>
            public bool HTable;
            /// <summary>
            /// The number of waveform records for the day
            /// </summary>
            public int Recs;

            /// <summary>
            /// Constructor, builds a record from a DataRow
            /// </summary>
            /// <param name="row">A row</param>
            public Record(DataRow row)
            {
                // These are direct casts. A DBNull or a value of another type in any of these
                // columns throws InvalidCastException.
                LogTablesIndex = (int)row["LogTablesIndex"];
                // The "Date/Time" name is always used here. USE_REAL_COL_NAMES from
                // AllHistoricalLogs is not consulted.
                Timestamp = (DateTime)row["Date/Time"];
                HTable = (bool)row["HTable"];
                Recs = (int)row["Recs"];
            }
        }

        /// <summary>
        /// DatabaseWrapper containing the event log database with the AllWaveformLogs table
        /// </summary>
        protected DatabaseWrapper _database;
        /// <summary>
        /// A sorted list of records if querying the database
        /// </summary>
        protected SortedList<DateTime, Record> _records;

        /// <summary>
        /// Gets a sorted list of records representing the records in the table
        /// </summary>
        public SortedList<DateTime, Record> Records { get { return _records; } }
        /// <summary>
        /// Clears the sorted list
        /// </summary>
        public void Clear() { _records.Clear(); }

        /// <summary>
        /// Queries the event log database for records between start_time and end_time
        /// </summary>
        /// <param name="start_time">Starting time</param>
        /// <param name="end_time">Ending time</param>
        /// <returns>The number of records in _records</returns>
        public int QueryTable(DateTime start_time, DateTime end_time)
        {
            DataResults results;
            // Unlike AllHistoricalLogs, start and end keep their time of day and are not widened
            // to whole days. BETWEEN includes both ends.
            results = _database.Query("AllWaveformLogs", "*", "[Date/Time] BETWEEN " + DatabaseUtils.DateTimeToString(start_time, _database.DatabaseType)
                + " AND " + DatabaseUtils.DateTimeToString(end_time, _database.DatabaseType));
            if (results != null)
            {
                DataRowCollection rows = results.Rows;
                for (int i = 0; i < rows.Count; ++i)
                {
                    Record rec = new Record(rows[i]);
                    // Rows are keyed by full timestamp and added to those from earlier calls. A
                    // timestamp already present throws ArgumentException, so call Clear between
                    // queries.
                    _records.Add(rec.Timestamp, rec);
                }
                results.Dispose();
            }
            return _records.Count;
        }


        /// <summary>
        /// Constructs an object to read the contents of the AllWaveformLogs table in an existing database with
        /// the speficied DatabaseWrapper.
        /// </summary>
        /// <param name="wrapper">Database containing the AllWaveformLogs table</param>
        public AllWaveformLogs(DatabaseWrapper wrapper)
        {
            _database = wrapper;
            _records = new SortedList<DateTime, Record>();
        }
    }
}
