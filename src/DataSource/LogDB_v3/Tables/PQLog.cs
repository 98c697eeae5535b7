/*
 * Wraps one PQLog_ table per day index. QueryTable reads its rows into Record objects keyed by
 * computed start time, CreateTable builds the table's columns, and Record converts between a row,
 * a list of named fields and typed values. Records accumulate across QueryTable calls until Clear
 * is called. Column names appear in two spellings: bracketed in the CreateTable schema and in the
 * range filter, and bare when indexing a DataRow or building DB_Field values. A Record's
 * ConditionCode is also translated into PQEventType flags for the event classes.
 */
using System;
using System.Collections.Generic;
using RALDARA.Utilities.Conversion;
using RALDARA.Types.Database;
using LogUtils.DataSource.Logs.PQ;


namespace LogUtils.DataSource.LogDB_v3.Tables
{
    /// <summary>
    /// This object serves to isolate the DB interface from any other users.  All functions related to the PQLog<index> Table will be handled through this object.
    /// </summary>
    class PQLog
    {
        /// <summary>
        /// Combined with the day index to name a table; day 3 gives PQLog_3.
        /// </summary>
        public const string TABLE_NAME = "PQLog_";
        protected DatabaseWrapper _database;
        /// <summary>
        /// Keyed by StartTimeComputed, not by the raw StartDate/Time column.
        /// </summary>
        protected RALDARA.Types.Collections.PairedList<DateTime, Record> _records;
        public RALDARA.Types.Collections.PairedList<DateTime, Record> Records { get { return _records; } }
        /// <summary>
        /// Empties the records so the next QueryTable holds only its own rows.
        /// </summary>
        public void Clear()
        {
            _records.Clear();
        }

        /// <summary>
        /// Passes an empty condition instead of a time range and appends every returned row to the
        /// records already held; the result is the total held.
        /// </summary>
        public int QueryTable(int day_index)
        {
            DataResults results = _database.Query(TABLE_NAME + day_index, "*", "");
            if (results != null)
            {
                System.Data.DataRowCollection rows = results.Rows;
                for (int i = 0; i < rows.Count; ++i)
                {
                    Record rec = new Record(rows[i]);
                    _records.Add(rec.StartTimeComputed, rec);
                }
                // Records copy their values out of each row, so nothing kept refers to the results
                // after disposal.
                results.Dispose();
            }
            return _records.Count;
        }

        /// <summary>
        /// Filters on the stored StartDate/Time column, inclusive at both ends, while each record
        /// is keyed by StartTimeComputed, which also folds in Startms, so keys need not equal the
        /// filtered column.
        /// </summary>
        public int QueryTable(int day_index, DateTime start_time, DateTime end_time)
        {
            // Both times are formatted for the wrapper's DatabaseType by
            // DatabaseUtils.DateTimeToString, so the literal syntax follows the database in use.
            DataResults results = _database.Query(TABLE_NAME + day_index, "*", "[StartDate/Time] BETWEEN " + DatabaseUtils.DateTimeToString(start_time, _database.DatabaseType)
                + " AND " + DatabaseUtils.DateTimeToString(end_time, _database.DatabaseType));
            if (results != null)
            {
                System.Data.DataRowCollection rows = results.Rows;
                for (int i = 0; i < rows.Count; ++i)
                {
                    Record rec = new Record(rows[i]);
                    _records.Add(rec.StartTimeComputed, rec);
                }
                results.Dispose();
            }
            return _records.Count;
        }

        /// <summary>
        /// Creates the table of the given day, which QueryTable reads. The existing table is
        /// dropped first only when delete_table is true. The FAILED starting value is never
        /// returned; the result is always SUCCESS.
        /// </summary>
        public static int CreateTable(DatabaseWrapper db, int day_index, bool delete_table)
        {
            string table_name = PQLog.TABLE_NAME + day_index;
            RALDARA.Utilities.ERROR_CODES retVal = RALDARA.Utilities.ERROR_CODES.FAILED;

            List<DB_Field> fields = new List<DB_Field>();
            fields.Add(new DB_Field { name = "INDEX", type_str = "INT" });
            fields.Add(new DB_Field { name = "CHANNELID", type_str = "SHORT" });
            fields.Add(new DB_Field { name = "CHANNELNAME", type_str = "TEXT" });
            fields.Add(new DB_Field { name = "CONDITIONCODE", type_str = "SHORT" });
            fields.Add(new DB_Field { name = "CONDITIONNAME", type_str = "TEXT" });
            fields.Add(new DB_Field { name = "DURATION", type_str = "DOUBLE" });
            fields.Add(new DB_Field { name = "EDTMODE", type_str = "SHORT" });
            // Names containing a slash or % are bracketed for SQL here, while the DataRow
            // accessors below use them without brackets. The columns that the record holds as
            // short are SHORT, so the row constructor's (short) casts hold.
            fields.Add(new DB_Field { name = "[EndDate/Time]", type_str = "DATETIME" });
            fields.Add(new DB_Field { name = "ENDMS", type_str = "DOUBLE" });
            fields.Add(new DB_Field { name = "ESAMPLE", type_str = "SHORT" });
            fields.Add(new DB_Field { name = "EWNUMBER", type_str = "SHORT" });
            fields.Add(new DB_Field { name = "[PQ%]", type_str = "DOUBLE" });
            fields.Add(new DB_Field { name = "PQVALUE", type_str = "DOUBLE" });
            fields.Add(new DB_Field { name = "SDTMODE", type_str = "SHORT" });
            fields.Add(new DB_Field { name = "SSAMPLE", type_str = "SHORT" });
            fields.Add(new DB_Field { name = "[StartDate/Time]", type_str = "DATETIME" });
            fields.Add(new DB_Field { name = "STARTMS", type_str = "DOUBLE" });
            fields.Add(new DB_Field { name = "SWNUMBER", type_str = "SHORT" });
            fields.Add(new DB_Field { name = "WAVEFORMLINK", type_str = "BIT" });

            // Deleting first lets a caller rebuild a day's table from scratch; the column list is
            // the same either way.
            if (delete_table)
            {
                db.DeleteTable(table_name);
            }
            db.CreateTable(table_name, fields);

            retVal = RALDARA.Utilities.ERROR_CODES.SUCCESS;
            return (int)retVal;
        }

        public PQLog(DatabaseWrapper wrapper)
        {
            _database = wrapper;
            _records = new RALDARA.Types.Collections.PairedList<DateTime, Record>();
        }

        /// <summary>
        /// One row of a day table, with one field per column; field types match the CreateTable
        /// schema (SHORT as short, DOUBLE as double, DATETIME as DateTime, BIT as bool).
        /// </summary>
        public class Record
        {
            public int Index;
            public short ChannelID;
            public string ChannelName;
            public short ConditionCode;
            public string ConditionName;
            public double Duration;
            public short EDTMode;
            public DateTime EndDateTime;
            public double Endms;
            public short ESample;
            public short EWNumber;
            public double PQPercent;
            public double PQValue;
            public short SDTMode;
            public short SSample;
            public DateTime StartDateTime;
            public double Startms;
            public short SWNumber;
            public Boolean WaveformLink;

            /// <summary>
            /// The time QueryTable keys each record by, formed from StartDateTime and the Startms
            /// column through TimeConverter.AddMilliseconds.
            /// </summary>
            public DateTime StartTimeComputed
            {
                get {
                    DateTime start_time = TimeConverter.AddMilliseconds(StartDateTime, Startms);
                    return start_time;
                }
            }

            /// <summary>
            /// Codes 1 and 2 combine SURGE or SAG with both OUT_CONDITION and RETURN_CONDITION; -1
            /// and -2 give only OUT_CONDITION or only RETURN_CONDITION; any other code stays
            /// UNKNOWN. Example: ConditionCode 2 yields SAG | OUT_CONDITION | RETURN_CONDITION, and
            /// 0 or 3 yields UNKNOWN.
            /// </summary>
            public PQEventType GetEventType()
            {
                PQEventType type = PQEventType.UNKNOWN;
                switch(ConditionCode){
                    case 1:
                        type = PQEventType.SURGE | PQEventType.OUT_CONDITION | PQEventType.RETURN_CONDITION;
                        break;
                    case 2:
                        type = PQEventType.SAG | PQEventType.OUT_CONDITION | PQEventType.RETURN_CONDITION;
                        break;
                    case -1:
                        type = PQEventType.OUT_CONDITION;
                        break;
                    case -2:
                        type = PQEventType.RETURN_CONDITION;
                        break;
                }
                return type;
            }

            /// <summary>
            /// Writes every field into a row whose columns use the bare names, the same spelling
            /// the row constructor reads; it returns SUCCESS in every case, and a missing column
            /// surfaces as an exception from the row indexer instead.
            /// </summary>
            public int FillRow(System.Data.DataRow row)
            {                                
                row["INDEX"] = this.Index;
                row["CHANNELID"] = this.ChannelID;
                row["CHANNELNAME"] = this.ChannelName;
                row["CONDITIONCODE"] = this.ConditionCode;
                row["CONDITIONNAME"] = this.ConditionName;
                row["DURATION"] = this.Duration;
                row["EDTMODE"] = this.EDTMode;
                row["EndDate/Time"] = this.EndDateTime;
                row["ENDMS"] = this.Endms;
                row["ESAMPLE"] = this.ESample;
                row["EWNUMBER"] = this.EWNumber;
                row["PQ%"] = this.PQPercent;
                row["PQVALUE"] = this.PQValue;
                row["SDTMODE"] = this.SDTMode;
                row["SSAMPLE"] = this.SSample;
                row["StartDate/Time"] = this.StartDateTime;
                row["STARTMS"] = this.Startms;
                row["SWNUMBER"] = this.SWNumber;
                row["WAVEFORMLINK"] = this.WaveformLink;

                return (int)RALDARA.Utilities.ERROR_CODES.SUCCESS;
            }
            /// <summary>
            /// Pairs each bare column name with the field's boxed value, in the same order as the
            /// CreateTable columns; short fields stay boxed as short.
            /// </summary>
            public DB_Field[] GetFields()
            {
                DB_Field[] vals = new DB_Field[] { 
                    new DB_Field { name = "INDEX", value = Index },
                    new DB_Field { name = "CHANNELID", value = ChannelID },
                    new DB_Field { name = "CHANNELNAME", value = ChannelName },
                    new DB_Field { name = "CONDITIONCODE", value = ConditionCode },
                    new DB_Field { name = "CONDITIONNAME", value = ConditionName },
                    new DB_Field { name = "DURATION", value = Duration },
                    new DB_Field { name = "EDTMODE", value = EDTMode },
                    new DB_Field { name = "EndDate/Time",  value = EndDateTime },
                    new DB_Field { name = "ENDMS", value = Endms },
                    new DB_Field { name = "ESAMPLE", value = ESample },
                    new DB_Field { name = "EWNUMBER", value = EWNumber },
                    new DB_Field { name = "PQ%", value = PQPercent },
                    new DB_Field { name = "PQVALUE", value = PQValue },
                    new DB_Field { name = "SDTMODE", value = SDTMode },
                    new DB_Field { name = "SSAMPLE", value = SSample },
                    new DB_Field { name = "StartDate/Time", value = StartDateTime },
                    new DB_Field { name = "STARTMS", value = Startms },
                    new DB_Field { name = "SWNUMBER", value = SWNumber },
                    new DB_Field { name = "WAVEFORMLINK", value = WaveformLink },
                
                
                };
                return vals;
            }
            /// <summary>
            /// Leaves every field at its default: zero, null strings, DateTime.MinValue and false.
            /// </summary>
            public Record() { }
            public Record(System.Data.DataRow row)
            {
                
                // Columns read through DatabaseUtils helpers go through those conversions, while
                // the short and DateTime columns are unboxed directly; those must come back as
                // exactly short or DateTime, and a DBNull in any of them throws
                // InvalidCastException.
                Index = DatabaseUtils.GetInt(row["INDEX"]);
                ChannelID = (short)row["CHANNELID"];
                ChannelName = DatabaseUtils.GetString(row["CHANNELNAME"]);
                ConditionCode = (short)row["CONDITIONCODE"];
                ConditionName = DatabaseUtils.GetString(row["CONDITIONNAME"]);
                Duration = DatabaseUtils.GetDouble(row["DURATION"]);
                EDTMode = (short)row["EDTMODE"];
                EndDateTime = (DateTime)row["EndDate/Time"];
                Endms = DatabaseUtils.GetDouble(row["ENDMS"]);
                ESample = (short)row["ESAMPLE"];
                EWNumber = (short)row["EWNUMBER"];
                PQPercent = DatabaseUtils.GetDouble(row["PQ%"]);
                PQValue = DatabaseUtils.GetDouble(row["PQVALUE"]);
                SDTMode = (short)row["SDTMODE"];
                SSample = (short)row["SSAMPLE"];
                StartDateTime = (DateTime)row["StartDate/Time"];
                Startms = DatabaseUtils.GetDouble(row["STARTMS"]);
                SWNumber = (short)row["SWNUMBER"];
                WaveformLink = DatabaseUtils.GetBool(row["WAVEFORMLINK"]);
            }
        }
    }
}
