/*
 * Reads and writes per-hour time-index tables named HistLogTimeIndex_{day}_{hour}. Each row in
 * these tables gives an auto-numbered index to one instant, stored as whole seconds plus a
 * separate millisecond column. Query methods turn result rows into Record objects and add them to
 * an in-memory list keyed by that index. Inserts write a Record's fields, then query back by
 * timestamp and ms to learn the index the database assigned. The static USE_REAL_COL_NAMES switch
 * picks between two column-naming schemes, is shared by every instance and must match the scheme a
 * table was created with, while two static timers separate database query time from
 * record-building time.
 */
using System;
using System.Collections.Generic;

using System.Data;

using RALDARA.Utilities;
using RALDARA.Utilities.Diagnostic;
using RALDARA.Types.Collections;
using RALDARA.Types.Database;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
	public class HistLogTimeIndex
	{
        /// <summary>
        /// Read on every call and never cached, so changing it mid-run changes the column names
        /// used by later creates, queries, inserts and row parsing.
        /// </summary>
        public static bool USE_REAL_COL_NAMES = false;

		#region Vars and properties
			protected DatabaseWrapper _database;
			/// <summary>
			/// Keyed by Record.Index. Query methods append to it without clearing, so call Clear
			/// between queries unless results from several hours are meant to accumulate.
			/// </summary>
			protected PairedList<int, Record> _records;
			public PairedList<int, Record> Records { get { return _records; } }
			/// <summary>
			/// Looks only at records already loaded by a QueryTable call and does not touch the
			/// database; an index that was not loaded yields null.
			/// </summary>
			public Record this[int index]
			{
				get 
				{
					Record return_value = null;
					this._records.TryGetValue(index, out return_value);
					return return_value;
				}
			}
		#endregion
		#region Methods
			public void Clear()
			{
				this._records.Clear();
			}
			/// <summary>
			/// Loads every row of the hour's table. The returned count is everything now held,
			/// including records from earlier queries that were not cleared.
			/// </summary>
			public int QueryTable(int day_index, int hour_index)
			{
				// time_query brackets only the database call and time_fill brackets only the row
				// conversion, so the two timers keep database latency apart from parsing cost.
				time_query.Start();
				DataResults tbl = this._database.Query(
                    "HistLogTimeIndex_" + day_index + "_" + hour_index,
					"*",
					"");
				time_query.Store();
				time_fill.Start();
				if (tbl != null)
				{
					DataRowCollection rows = tbl.Rows;
					for (int i = 0; i < rows.Count; ++i)
					{
						Record record = new Record(rows[i]);
						_records.Add(record.Index, record);
					}
					tbl.Dispose();
				}
				time_fill.Store();
				return _records.Count;
			}
            /// <summary>
            /// Matches one instant by its whole-second Date/Time value plus the ms column, the same
            /// split Record(DateTime) produces. When several rows match, only the first row
            /// returned is used, and null means none matched.
            /// </summary>
            public Record QueryRecord(int day_index, int hour_index, DateTime timestamp, int ms)
            {
                Record return_value = null;
                time_query.Start();
                DataResults tbl = this._database.Query(
                    "HistLogTimeIndex_" + day_index + "_" + hour_index,
                    "*",
                    (HistLogTimeIndex.USE_REAL_COL_NAMES ? "Date_Time" : "[Date/Time]") +
                        " = " + DatabaseUtils.DateTimeToString(timestamp, this._database.DatabaseType) +
                        " AND ms=" + ms);
                time_query.Store();
                time_fill.Start();
                if (tbl != null)
                {
                    DataRowCollection rows = tbl.Rows;
                    if (rows.Count > 0)
                    {
                        return_value = new Record(rows[0]);
                    }
                    tbl.Dispose();
                }
                time_fill.Store();
                return return_value;
            }
            /// <summary>
            /// The range filter applies to the whole-second column only, and SQL BETWEEN includes
            /// both ends. With a start of 12:00:05 and an end of 12:00:06, a row stored as 12:00:06
            /// with ms 900 is still returned.
            /// </summary>
            public int QueryTable(int day_index, int hour_index, DateTime time_start, DateTime time_end)
            {
                time_query.Start();
                DataResults tbl = this._database.Query(
                    "HistLogTimeIndex_" + day_index + "_" + hour_index,
                    "*", 
                    (HistLogTimeIndex.USE_REAL_COL_NAMES ? "Date_Time" : "[Date/Time]") +
                        " BETWEEN " + DatabaseUtils.DateTimeToString(time_start, this._database.DatabaseType) +
                        " AND " + DatabaseUtils.DateTimeToString(time_end, this._database.DatabaseType));
                time_query.Store();
                time_fill.Start();
                if (tbl != null)
                {
                    DataRowCollection rows = tbl.Rows;
                    for (int i = 0; i < rows.Count; ++i)
                    {
                        Record record = new Record(rows[i]);
                        _records.Add(record.Index, record);
                    }
                    tbl.Dispose();
                }
                time_fill.Store();
                return _records.Count;
            }
            public int UpdateRecord(int day_index, int hour_index, Record record)
            {
                ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
                DB_Field[] fields = record.GetFields();
                rc = (ERROR_CODES)_database.Update(
                    "HistLogTimeIndex_" + day_index + "_" + hour_index,
                    null,
                    0,
                    fields
                    );
                return (int)rc;
            }
            /// <summary>
            /// A positive result becomes the new row's index: after a positive insert result the
            /// row is read back by timestamp and ms, and its Index is returned, or INVALID_INDEX if
            /// nothing is found. A non-positive insert result is returned unchanged. The passed
            /// record's Index is not updated, so callers must take it from the return value.
            /// </summary>
            public int InsertRecord(int day_index, int hour_index, Record record)
            {
                ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
                DB_Field[] fields = record.GetFields();
                if ((int)(rc = (ERROR_CODES)_database.Insert(
                    ("HistLogTimeIndex_" + day_index + "_" + hour_index),
                    (HistLogTimeIndex.USE_REAL_COL_NAMES ? "Date_TimeIndex" : "[Date/TimeIndex]") + "=-1",
                    fields
                    )) > 0)
                {
                    // The read-back depends on the timestamp and ms pair being unique within the
                    // hour; if another row has the same pair, this returns the index of whichever
                    // matching row the query returns first.
                    Record tmp_record = QueryRecord(
                        day_index, hour_index, record._timestamp, record.ms);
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
            /// Builds a temporary instance so callers without a HistLogTimeIndex can insert; that
            /// instance's loaded list is never used.
            /// </summary>
            public static int InsertRecord(DatabaseWrapper db, int day_index, int hour_index, Record record)
            {
                ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
                HistLogTimeIndex table = new HistLogTimeIndex(db);
                rc = (ERROR_CODES)table.InsertRecord(day_index, hour_index, record);
                return (int)rc;
            }
			/// <summary>
			/// Converts every record to a field array and passes them all to the wrapper in one
			/// call. Unlike InsertRecord it reads back no assigned indexes, so the result is
			/// whatever the wrapper's Insert reports.
			/// </summary>
			public static int InsertRecords(DatabaseWrapper db, int day_index, int hour_index, List<Record> records)
			{
				ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
				List<DB_Field[]> fields = new List<DB_Field[]>();
                for (int i = 0; i < records.Count; ++i)
				{
					fields.Add(records[i].GetFields());
				}
				rc = (ERROR_CODES)db.Insert(
					("HistLogTimeIndex_" + day_index + "_" + hour_index),
                    (HistLogTimeIndex.USE_REAL_COL_NAMES ? "Date_TimeIndex" : "Date/TimeIndex") + "=-1",
					fields
					);
				return (int)rc;
			}

            /// <summary>
            /// The index column is AUTOINCREMENT PRIMARY KEY, which is why Record.GetFields never
            /// writes Index. With delete_table true an existing table of the same name is dropped
            /// first, losing its rows. The code returned is SUCCESS once both calls return, because
            /// their own results are not read.
            /// </summary>
            public static int CreateTable(DatabaseWrapper db, int day_index, int hour_index, bool delete_table)
            {
                string table_name = "HistLogTimeIndex_" + day_index + "_" + hour_index;
                ERROR_CODES rc = ERROR_CODES.CANNOT_CONVERT;
                #region Create, and setup Argument array.
                List<DB_Field> arg_list = new List<DB_Field>();
                if (HistLogTimeIndex.USE_REAL_COL_NAMES)
                {
                    #region Args
                    arg_list.Add(new DB_Field()
                    {
                        name = "[Date_TimeIndex]",
                        type_str = "AUTOINCREMENT PRIMARY KEY"
                    });
                    arg_list.Add(new DB_Field()
                    {
                        name = "[Date_Time]",
                        type_str = "TIMESTAMP"
                    });
                    #endregion
                }
                else
                {
                    #region Args
                    arg_list.Add(new DB_Field()
                    {
                        name = "[Date/TimeIndex]",
                        type_str = "AUTOINCREMENT PRIMARY KEY"
                    });
                    arg_list.Add(new DB_Field()
                    {
                        name = "[Date/Time]",
                        type_str = "TIMESTAMP"
                    });
                    #endregion
                }
                arg_list.Add(new DB_Field()
                {
                    name = "ms",
                    type_str = "SHORT"
                });
                arg_list.Add(new DB_Field()
                {
                    name = "DTMode",
                    type_str = "SHORT"
                });
                arg_list.Add(new DB_Field()
                {
                    name = "TypeID",
                    type_str = "SHORT"
                });
                arg_list.Add(new DB_Field()
                {
                    name = "ProfileIndex",
                    type_str = "LONG"
                });
                #endregion
                if (delete_table) db.DeleteTable(table_name);
                db.CreateTable(table_name, arg_list);
                rc = ERROR_CODES.SUCCESS;

                return (int)rc;
            }
            public HistLogTimeIndex(DatabaseWrapper wrapper)
            {
                _database = wrapper;
                _records = new PairedList<int, Record>();
            }
        #endregion

        #region Sub-classes and Types
        /// <summary>
        /// Static, so every instance and every query adds to the same two timers.
        /// </summary>
        public static TimerList time_query = new TimerList();
        public static TimerList time_fill = new TimerList();
		public class Record
		{
            public int Index;
            /// <summary>
            /// Whole-second part of the instant; this is the value stored in, and matched against,
            /// the Date/Time column.
            /// </summary>
            public DateTime _timestamp;
            /// <summary>
            /// Full instant, rebuilt as _timestamp plus ms. GetFields does not write it, so change
            /// _timestamp or ms, not this field, before saving.
            /// </summary>
            public DateTime Timestamp;
            /// <summary>
            /// Millisecond part, 0 to 999 when built from a DateTime, kept in its own SHORT column.
            /// </summary>
            public short ms;
			public short DTMode;
			public short TypeID;
            public int ProfileIndex;
            /// <summary>
            /// Writes five columns and leaves out Index because the table assigns it. Timestamp is
            /// also left out, since it is derived from _timestamp and ms.
            /// </summary>
            public DB_Field[] GetFields()
            {
                DB_Field[] fields = new DB_Field[5]
                {
	                new DB_Field()
	                {
		                name = (HistLogTimeIndex.USE_REAL_COL_NAMES ? "Date_Time" : "Date/Time"),
		                value = this._timestamp
	                }
	                ,new DB_Field()
	                {
		                name = "ms",
		                value = this.ms
	                }
	                ,new DB_Field()
	                {
		                name = "DTMode",
		                value = this.DTMode
	                }
	                ,new DB_Field()
	                {
		                name = "TypeID",
		                value = this.TypeID
	                }
	                ,new DB_Field()
	                {
		                name = "ProfileIndex",
		                value = this.ProfileIndex
	                }
                };
                return fields;
            }
            public Record(DateTime timestamp)
            {
                // Example: 12:00:05.250 gives _timestamp 12:00:05.000 and ms 250, and Timestamp
                // recombines them to 12:00:05.250. Index stays 0 until InsertRecord returns the
                // one the database assigned.
                _timestamp = timestamp.AddMilliseconds(-timestamp.Millisecond);
                ms = (short)timestamp.Millisecond;
                DTMode = -1;
                TypeID = 0;
                ProfileIndex = 0;

                Timestamp = _timestamp.AddMilliseconds(ms);
            }
			/// <summary>
			/// Casts each column directly, so a null or differently typed value in the index,
			/// timestamp, ms, DTMode or TypeID column throws. Only ProfileIndex is checked for
			/// DBNull, and it stays 0 in that case.
			/// </summary>
			public Record(DataRow row)
			{
                if (HistLogTimeIndex.USE_REAL_COL_NAMES)
                {
                    Index = (int)row["Date_TimeIndex"];
                    _timestamp = (DateTime)row["Date_Time"];
                }
                else
                {
                    Index = (int)row["Date/TimeIndex"];
                    _timestamp = (DateTime)row["Date/Time"];
                }
				ms = (short)row["ms"];
				DTMode = (short)row["DTMode"];
				TypeID = (short)row["TypeID"];
                object tmp_value = row["ProfileIndex"];
                if (tmp_value.GetType() != typeof(System.DBNull))
                {
                    ProfileIndex = (int)tmp_value;
                }

                // Rebuilds the full instant the same way the DateTime constructor does, so both
                // constructors agree on Timestamp.
                Timestamp = _timestamp.AddMilliseconds(ms);
            }
		}
        #endregion
    }
}
