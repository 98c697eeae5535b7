using System;
using System.Collections.Generic;
using System.Data;
using RALDARA.Types.Database;
using RALDARA.Utilities;


namespace LogUtils.DataSource.LogDB_v3.Tables
{
    /// <summary>
    /// Wrapper for the AllHistoricalLogs table in the historical logs DB.
    /// Contains functions for reading, inserting and updating its contents and for creating the table.
    /// </summary>
	internal class AllHistoricalLogs
	{
        /// <summary>
        /// Static and shared by every instance. It picks "Date_Time" over "Date/Time" for the
        /// timestamp column in every query, insert, row read and table creation, so it must match
        /// the name the table was created with.
        /// </summary>
        public static bool USE_REAL_COL_NAMES = false;

        /// <summary>
        /// Returned by InsertRecord when the inserted record could not be read back
        /// </summary>
        private const int ERROR_RECORD_NOT_FOUND = -100;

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
            /// The date/time of the record
            /// </summary>
            public DateTime Timestamp;
            /// <summary>
            /// An array of bool values, one for each hour of the day
            /// </summary>
            public bool[] Hour;
            /// <summary>
            /// An array of record counts for each hour
            /// </summary>
            public int[] Recs;

            /// <summary>
            /// Returns a list of DB_Field objects containing the information in this record
            /// </summary>
            /// <returns>A list of DB_Field objects</returns>
            public DB_Field[] GetFields()
            {
                List<DB_Field> fields = new List<DB_Field>();

                // Only the date part is written, so each row stands for one whole day.
                // LogTablesIndex is left out, so the database assigns the key.
                fields.AddRange(new DB_Field[] { 
                    new DB_Field() { name = USE_REAL_COL_NAMES ? "Date_Time" : "Date/Time", value = Timestamp.Date } });

                // Hour and Recs must hold at least 24 entries. A shorter array throws
                // IndexOutOfRangeException here.
                for (int i = 0; i < 24; ++i)
                {
                    fields.Add(new DB_Field() { name = "Hour_" + i, value = Hour[i] });
                    fields.Add(new DB_Field() { name = "Recs_" + i, value = Recs[i] });
                }
                return fields.ToArray();
            }

            /// <summary>
            /// Constructor, builds an empty record for the day of the given time.
            /// </summary>
            /// <param name="time">The date</param>
            public Record(DateTime time)
            {
                // The time of day is dropped, so records built for 15:30 and for 08:00 on the same
                // day get the same key.
                Timestamp = time.Date;

                Hour = new bool[24];
                Recs = new int[24];
                for (int i = 0; i < 24; ++i)
                {
                    Hour[i] = false;
                    Recs[i] = 0;
                }
            }

            /// <summary>
            /// Constructor, builds a record from a DataRow
            /// </summary>
            /// <param name="row">A row</param>
            public Record(DataRow row)
            {
                // These are direct casts. A DBNull or a value of another type in any column throws
                // InvalidCastException.
                LogTablesIndex = (int)row["LogTablesIndex"];
                if (USE_REAL_COL_NAMES)
                {
                    Timestamp = (DateTime)row["Date_Time"];
                }
                else
                {
                    Timestamp = (DateTime)row["Date/Time"];
                }

                Hour = new bool[24];
                Recs = new int[24];
                for (int i = 0; i < 24; ++i)
                {
                    Hour[i] = (bool)row["Hour_" + i];
                    Recs[i] = (int)row["Recs_" + i];
                }
            }
        }

        /// <summary>
        /// DatabaseWrapper containing the historical log database with the AllHistoricalLogs table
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
        /// Queries the database for the records of the days from start_time to end_time
        /// </summary>
        /// <param name="start_time">Starting time</param>
        /// <param name="end_time">Ending time</param>
        /// <returns>The number of records in _records</returns>
        public int QueryTable(DateTime start_time, DateTime end_time)
        {
            DataResults results;
            string column = USE_REAL_COL_NAMES ? "Date_Time" : "[Date/Time]";
            // Each day's row is stamped at its midnight, so the days are compared: start at day D
            // 15:00 and end at day D+2 08:00 queries from D 00:00 to D+2 00:00, both ends included.
            results = _database.Query("AllHistoricalLogs", "*", column + " BETWEEN " + DatabaseUtils.DateTimeToString(start_time.Date, _database.DatabaseType)
                + " AND " + DatabaseUtils.DateTimeToString(end_time.Date, _database.DatabaseType));
            if (results != null)
            {
                DataRowCollection rows = results.Rows;
                for (int i = 0; i < rows.Count; ++i)
                {
                    Record rec = new Record(rows[i]);
                    // Rows are added to whatever earlier calls left in _records, and the returned
                    // count includes them. A day already present makes SortedList.Add throw
                    // ArgumentException, so call Clear between queries.
                    _records.Add(rec.Timestamp, rec);
                }
                results.Dispose();
            }
            return _records.Count;
        }

        /// <summary>
        /// Queries the database for the record of the day of the given timestamp
        /// </summary>
        /// <param name="timestamp">The day to look up</param>
        /// <returns>The record, or null if none was found</returns>
        public Record QueryRecord(DateTime timestamp)
        {
            Record rec = null;
            string column = USE_REAL_COL_NAMES ? "Date_Time" : "[Date/Time]";
            // This matches midnight of the day exactly, which is how GetFields stores it. If
            // several rows share the day, only the first one returned is used.
            DataResults results = _database.Query("AllHistoricalLogs", "*", column + " = " + DatabaseUtils.DateTimeToString(timestamp.Date, _database.DatabaseType));
            if (results != null)
            {
                DataRowCollection rows = results.Rows;
                if (rows.Count > 0)
                {
                    rec = new Record(rows[0]);
                }
                results.Dispose();
            }
            return rec;
        }

        /// <summary>
        /// Updates the table with the contents of a record
        /// </summary>
        /// <param name="record">The record</param>
        /// <returns>The result of the update</returns>
        public int UpdateRecord(Record record)
        {
            DB_Field[] fields = record.GetFields();
            int result = _database.Update("AllHistoricalLogs", null, 0, fields);
            return result;
        }

        /// <summary>
        /// Inserts a record into the table
        /// </summary>
        /// <param name="record">The record</param>
        /// <returns>The index of the inserted record if successful, otherwise error codes</returns>
        public int InsertRecord(Record record)
        {
            // A result of zero or less is returned unchanged.
            int result = _database.Insert("AllHistoricalLogs", "[LogTablesIndex]=-1", record.GetFields());
            if (result > 0)
            {
                // The new LogTablesIndex is found by looking the day back up, so this relies on
                // that day having a single row in the table.
                Record inserted = QueryRecord(record.Timestamp);
                if (inserted != null)
                {
                    result = inserted.LogTablesIndex;
                }
                else
                {
                    // The insert reported success but the day could not be read back. The caller
                    // still gets a non-positive value.
                    result = ERROR_RECORD_NOT_FOUND;
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts a record into the AllHistoricalLogs table of the given database
        /// </summary>
        /// <param name="db">Database containing the AllHistoricalLogs table</param>
        /// <param name="record">The record</param>
        /// <returns>The index of the inserted record if successful, otherwise error codes</returns>
        public static int InsertRecord(DatabaseWrapper db, Record record)
        {
            // This is a temporary wrapper. Its record list is never filled or kept.
            AllHistoricalLogs table = new AllHistoricalLogs(db);
            int result = table.InsertRecord(record);
            return result;
        }

        /// <summary>
        /// Creates the AllHistoricalLogs table in the given database
        /// </summary>
        /// <param name="db">The database</param>
        /// <param name="delete_table">Whether to delete an existing table first</param>
        /// <returns>1 if successful</returns>
        public static int CreateTable(DatabaseWrapper db, bool delete_table)
        {
            string table_name = "AllHistoricalLogs";
            List<DB_Field> fields = new List<DB_Field>();

            fields.Add(new DB_Field() { name = "LogTablesIndex", type_str = "AUTOINCREMENT PRIMARY KEY" });
            // The DDL needs brackets because the name holds "/". Elsewhere the name is used
            // without brackets, as a field or row column name.
            fields.Add(new DB_Field() { name = USE_REAL_COL_NAMES ? "Date_Time" : "[Date/Time]", type_str = "TIMESTAMP" });
            for (int i = 0; i < 24; ++i)
            {
                fields.Add(new DB_Field() { name = "Hour_" + i, type_str = "BIT" });
            }
            for (int i = 0; i < 24; ++i)
            {
                fields.Add(new DB_Field() { name = "Recs_" + i, type_str = "LONG" });
            }

            if (delete_table)
            {
                db.DeleteTable(table_name);
            }
            db.CreateTable(table_name, fields);
            return (int)ERROR_CODES.ERROR_GENERAL_SUCCESS;
        }

        /// <summary>
        /// Constructs an object to read the contents of the AllHistoricalLogs table in an existing database with
        /// the specified DatabaseWrapper.
        /// </summary>
        /// <param name="wrapper">Database containing the AllHistoricalLogs table</param>
        public AllHistoricalLogs(DatabaseWrapper wrapper)
        {
            _database = wrapper;
            _records = new SortedList<DateTime, Record>();
        }
    }
}
