/*
 * Loads rows of the AllPQLogs table whose Date/Time falls in a range and keeps them sorted by that
 * timestamp. QueryTable adds to the collection without clearing it, so callers use Clear between
 * queries when they want only the new range. Record maps one row's columns to fields.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using RALDARA.Utilities.Conversion;
using RALDARA.Types.Database;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
    class AllPQLogs
    {
        protected DatabaseWrapper _database;
        protected SortedList<DateTime, Record> _records;
        public SortedList<DateTime, Record> Records { get { return _records; } }
        public void Clear()
        {
            _records.Clear();
        }

        public int QueryTable(DateTime start_time, DateTime end_time)
        {
            // BETWEEN includes both ends.
            DataResults results = _database.Query("AllPQLogs", "*", "[Date/Time] BETWEEN " + DatabaseUtils.DateTimeToString(start_time, _database.DatabaseType)
                + " AND " + DatabaseUtils.DateTimeToString(end_time, _database.DatabaseType));
            if (results != null)
            {
                System.Data.DataRowCollection rows = results.Rows;
                for (int i = 0; i < rows.Count; ++i)
                {
                    Record rec = new Record(rows[i]);
                    // SortedList.Add throws ArgumentException if a timestamp is already present,
                    // including one kept from an earlier query.
                    _records.Add(rec.Timestamp, rec);
                }
                results.Dispose();
            }
            // The count covers everything held, old rows included, not just the rows this call
            // returned.
            return _records.Count;
        }
        public AllPQLogs(DatabaseWrapper wrapper)
        {
            _database = wrapper;
            _records = new SortedList<DateTime, Record>();
        }

        public class Record
        {
            public int LogTablesIndex;
            public DateTime Timestamp;
            public bool HTable;
            public int Recs;

            public Record(System.Data.DataRow row)
            {
                // Direct casts unbox, so each column must come back as exactly int, DateTime or
                // bool; a DBNull there throws InvalidCastException.
                LogTablesIndex = (int)row["LogTablesIndex"];
                Timestamp = (DateTime)row["Date/Time"];
                HTable = (bool)row["HTable"];
                Recs = (int)row["Recs"];
            }
        }
    }
}
