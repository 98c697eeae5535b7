using System;
using System.Collections.Generic;

using System.Data;

using RALDARA.Utilities;
using RALDARA.Types.Collections;
using RALDARA.Types.Database;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
	/// <summary>
	/// Values recorded at time-index entries, one table per day and hour named
	/// "HistLog_{day}_{hour}". A row pairs a time index with a DataID and its value, so one index
	/// can have a row per DataID.
	/// </summary>
	public class HistLog
	{
        /// <summary>
        /// This flag is independent of HistLogTimeIndex.USE_REAL_COL_NAMES. It renames both the
        /// index column and the value column ("ItemValue" or "Value"), and it must match the
        /// existing tables.
        /// </summary>
        public static bool USE_REAL_COL_NAMES = false;

        #region Fields/Properties
        protected DatabaseWrapper _database;
        protected List<Record> _records;
        /// <summary>
        /// List of all records for the table in question.  Query table to fill.
        /// </summary>
        public List<Record> Records
        {
            get { return _records; }
        }
        /// <summary>
        /// Returns the record corresponding to the given ID in the database.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Record this[int index]
        {
            get
            {
                // Linear scan. Several rows can share one Index (one per DataID), and this returns
                // the first in list order.
                for (int i = 0; i < _records.Count; ++i)
                {
                    if (_records[i].Index == index)
                    {
                        return _records[i];
                    }
                }
                return null;
            }
        }
        #endregion
        #region Methods
        public void Clear()
        {
            this._records.Clear();
        }
        /// <summary>
        /// Retrieves all records for selected day and hour.
        /// </summary>
        /// <param name="day_index">Index of day to be queried.</param>
        /// <param name="hour_index">Index of hour to be queried.</param>
        /// <returns>Number of records retrieved from the table.</returns>
        public int QueryTable(int day_index, int hour_index)
        {
            // Rows are appended to the records already held, so call Clear first to avoid
            // duplicates. Returns the total held.
            DataResults tbl = this._database.Query(
                "HistLog_" + day_index + "_" + hour_index,
                "*",
                "");
            if (tbl != null)
            {
                DataRowCollection rows = tbl.Rows;
                for (int i = 0; i < rows.Count; ++i)
                {
                    Record record = new Record(rows[i]);
                    _records.Add(record);
                }
                tbl.Dispose();
            }
            return _records.Count;
        }
        /// <summary>
        /// Retrieves a single record.
        /// </summary>
        /// <param name="day_index">Index of day to be queried.</param>
        /// <param name="hour_index">Index of hour to be queried.</param>
        /// <param name="index">Index of the single to queried from HistLogTimeIndex table.</param>
        /// <param name="dataid">Index of the data id queried.</param>
        /// <returns>Record found.</returns>
        public Record QueryRecord(int day_index, int hour_index, int index, int dataid)
        {
            Record return_value = null;
            // Both the index and DataID must match. Returns the first matching row, or null when
            // none matches.
            DataResults tbl = this._database.Query(
                "HistLog_" + day_index + "_" + hour_index,
                "*",
                (HistLog.USE_REAL_COL_NAMES ? "Date_TimeIndex" : "[Date/TimeIndex]") + "=" + index +
                    " AND [DataID]=" + dataid);
            if (tbl != null)
            {
                DataRowCollection rows = tbl.Rows;
                if (rows.Count > 0)
                {
                    return_value = new Record(rows[0]);
                }
                tbl.Dispose();
            }
            return return_value;
        }
        /// <summary>
        /// Updates a single record in an HistLog table in the database.
        /// </summary>
        /// <param name="day_index">Index of day table to be queried.</param>
        /// <param name="hour_index">Index of hour table to be queried.</param>
        /// <param name="record">Record to be inserted into database.</param>
        /// <returns>ERROR_CODES enum representing error level.</returns>
        public int UpdateRecord(int day_index, int hour_index, Record record)
        {
            ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
            DB_Field[] fields = record.GetFields();
            rc = (ERROR_CODES)_database.Update(
                "HistLog_" + day_index + "_" + hour_index,
                null,
                0,
                fields
                );
            return (int)rc;
        }
        /// <summary>
        /// Inserts a single record in an HistLog table in the database.
        /// </summary>
        /// <param name="day_index">Index of day table to be queried.</param>
        /// <param name="hour_index">Index of hour table to be queried.</param>
        /// <param name="record">Record to be inserted into database.</param>
        /// <returns>ERROR_CODES enum representing error level.</returns>
        public int InsertRecord(int day_index, int hour_index, Record record)
        {
            ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
            DB_Field[] fields = record.GetFields();
            // A positive result is replaced by the Index of the row read back by Index and DataID,
            // which equals record.Index. If the row cannot be read back, the result is
            // INVALID_INDEX. Non-positive results pass through unchanged.
            if ((int)(rc = (ERROR_CODES)_database.Insert(
                ("HistLog_" + day_index + "_" + hour_index),
                (HistLog.USE_REAL_COL_NAMES ? "Date_TimeIndex" : "Date/TimeIndex") + "=-1",
                fields
                )) > 0)
            {
                Record tmp_record = QueryRecord(
                    day_index, hour_index, record.Index, record.DataID);
                if (tmp_record != null)
                {
                    rc = (ERROR_CODES)tmp_record.Index;
                }
                else
                {
                    rc = ERROR_CODES.INVALID_INDEX;
                }
            }

            return (int)rc;
        }
        /// <summary>
        /// Inserts a single record in an HistLog table in the database.
        /// </summary>
        /// <param name="db">Database to insert record into.</param>
        /// <param name="day_index">Index of day table to be queried.</param>
        /// <param name="hour_index">Index of hour table to be queried.</param>
        /// <param name="record">Record to be inserted into database.</param>
        /// <returns>ERROR_CODES enum representing error level.</returns>
        public static int InsertRecord(DatabaseWrapper db, int day_index, int hour_index, Record record)
        {
            ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;

            HistLog table = new HistLog(db);
            rc = (ERROR_CODES)table.InsertRecord(day_index, hour_index, record);

            return (int)rc;
        }
        /// <summary>
        /// Inserts list of records in an HistLog table in the database.
        /// </summary>
        /// <param name="db">Database to insert record into.</param>
        /// <param name="day_index">Index of day table to be queried.</param>
        /// <param name="hour_index">Index of hour table to be queried.</param>
        /// <param name="records">List of records to be inserted into database.</param>
        /// <returns>ERROR_CODES enum representing error level.</returns>
        public static int InsertRecords(DatabaseWrapper db, int day_index, int hour_index, List<Record> records)
        {
            ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
            List<DB_Field[]> fields = new List<DB_Field[]>();
            for (int i = 0; i < records.Count; ++i)
            {
                fields.Add(records[i].GetFields());
            }
            // All records go to the wrapper in one Insert call, and its result is returned without
            // the read-back done by InsertRecord.
            rc = (ERROR_CODES)db.Insert(
                ("HistLog_" + day_index + "_" + hour_index),
                (HistLog.USE_REAL_COL_NAMES ? "Date_TimeIndex" : "Date/TimeIndex") + "=-1",
                fields
                );
            return (int)rc;
        }
        /// <summary>
        /// Creates an HistLog table for the given day and hour.
        /// </summary>
        /// <param name="db">Target database in which to create the table.</param>
        /// <param name="day_index">Index of day to be queried.</param>
        /// <param name="hour_index">Index of hour to be queried.</param>
        /// <param name="delete_table">Whether to delete the table if it already exists.</param>
        /// <returns>ERROR_CODES enum stating result.</returns>
        public static int CreateTable(DatabaseWrapper db, int day_index, int hour_index, bool delete_table)
        {
            string table_name = "HistLog_" + day_index + "_" + hour_index;
            ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
            #region Create, and setup Argument array.
            List<DB_Field> arg_list = new List<DB_Field>();
            // Here the index is a plain INT supplied by the caller, with no key or autoincrement,
            // so the schema does not reject duplicate rows.
            arg_list.Add(new DB_Field()
            {
                name = (HistLog.USE_REAL_COL_NAMES ? "Date_TimeIndex" : "[Date/TimeIndex]"),
                type_str = "INT"
            });
            arg_list.Add(new DB_Field()
            {
                name = "DataID",
                type_str = "INT"
            });
            arg_list.Add(new DB_Field()
            {
                name = (HistLog.USE_REAL_COL_NAMES ? "ItemValue" : "[Value]"),
                type_str = "DOUBLE"
            });
            #endregion
            // An existing table is dropped first only when delete_table is set. The result is
            // SUCCESS whatever the wrapper calls did.
            if (delete_table) db.DeleteTable(table_name);
            db.CreateTable(table_name, arg_list);
            rc = ERROR_CODES.SUCCESS;

            return (int)rc;
        }
        public HistLog(DatabaseWrapper wrapper)
        {
            _database = wrapper;
            _records = new List<Record>();
        }
        #endregion

        #region Sub-classes
        public class Record
        {
            public int Index;
            public int DataID;
            public double Value;
            public DB_Field[] GetFields()
            {
                DB_Field[] fields = new DB_Field[3]
                {
	                new DB_Field()
	                {
		                // Unlike the time-index table, Index is written here, since the caller
		                // supplies it.
		                name = (HistLog.USE_REAL_COL_NAMES ? "Date_TimeIndex" : "Date/TimeIndex"),
		                value = this.Index
	                }
	                ,new DB_Field()
	                {
		                name = "DataID",
		                value = this.DataID
	                }
	                ,new DB_Field()
	                {
		                name = (HistLog.USE_REAL_COL_NAMES ? "ItemValue" : "Value"),
		                value = this.Value
	                }
                };
                return fields;
            }
            /// <summary>
            /// Fields stay 0 until the caller sets them.
            /// </summary>
            public Record()
            {
                
            }
			public Record(DataRow row)
			{
				if (HistLog.USE_REAL_COL_NAMES)
				{
					Index = DatabaseUtils.GetInt(row["Date_TimeIndex"]);
				}
				else
				{
					Index = DatabaseUtils.GetInt(row["Date/TimeIndex"]);
				}
				DataID = DatabaseUtils.GetInt(row["DataID"]);
				Value = DatabaseUtils.GetDouble(row[HistLog.USE_REAL_COL_NAMES ? "ItemValue" : "Value"]);
			}
        }
        #endregion
    }
}
