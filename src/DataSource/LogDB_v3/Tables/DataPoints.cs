/*
 * Wraps the DataPoints table, which has a single INT column, DataID. CreateTable builds the
 * schema. QueryTable loads every row into Records, keyed by row position. UpdateRecord finds a row
 * by DataID and writes the record's values back, and InsertRecord adds a row through the
 * DatabaseWrapper.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RALDARA;
using RALDARA.Utilities;
using RALDARA.Types.Database;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
	class DataPoints
	{
		#region Fields
		public const string TABLE_NAME = "DataPoints";
		#endregion

		#region Public Properties
		public SortedList<int, Record> Records
		{
			get { return _records; }
		}
		#endregion

		#region Public Methods
		public void Clear()
		{
			_records.Clear();
		}

		/// <summary>
		/// Keys are row positions 0..n-1, and Records is not cleared first, so a second call
		/// without Clear throws when SortedList.Add meets an existing key; the returned count
		/// covers all records held.
		/// </summary>
		public int QueryTable()
		{
			DataResults rs = _database.Query(TABLE_NAME, " * ", "");
			if (rs != null)
			{
				DataRowCollection rows = rs.Rows;
				for (int i = 0; i < rows.Count; i++)
				{
					Record record = new Record(rows[i]);
					_records.Add(i, record);
				}
				rs.Dispose();
			}
			return _records.Count;
		}

		/// <summary>
		/// Only the first row whose DataID matches is edited and saved; no match gives
		/// DATABASE_ERROR.
		/// </summary>
		public int UpdateRecord(Record record)
		{
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			DataResults rs = _database.Query(TABLE_NAME, "*", "DataID = " + record.DataID.ToString());
			if ((rs != null) && (rs.Count > 0))
			{
				rs.Rows[0].BeginEdit();
				record.FillRow(rs.Rows[0]);
				rs.Rows[0].EndEdit();
				error = (ERROR_CODES)_database.Update(rs);
			}
			else
				error = ERROR_CODES.DATABASE_ERROR;
			if (rs != null) rs.Dispose();
			return (int)error;
		}

		/// <summary>
		/// Sends the record's fields from GetFields and returns Insert's code cast through
		/// ERROR_CODES.
		/// </summary>
		public int InsertRecord(Record record)
		{
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			error = (ERROR_CODES)_database.Insert(TABLE_NAME, "DataID=-1", record.GetFields());
			return (int)error;
		}

		public static int InsertRecord(DatabaseWrapper db, Record record)
		{
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			DataPoints points = new DataPoints(db);
			error = (ERROR_CODES)points.InsertRecord(record);
			return (int)error;
		}

		/// <summary>
		/// When delete_table is true the table is dropped first; OK is returned whatever
		/// CreateTable does.
		/// </summary>
		public static int CreateTable(DatabaseWrapper db, bool delete_table)
		{
			string table_name = DataPoints.TABLE_NAME;
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			List<DB_Field> fields = new List<DB_Field>();
			fields.Add(new DB_Field {name="DataID", type_str="INT"});

			if (delete_table)
				db.DeleteTable(table_name);

			db.CreateTable(table_name, fields);

			error = ERROR_CODES.OK;
			return (int)error;
		}
		#endregion

		#region Object Creation
		public DataPoints(DatabaseWrapper wrapper)
		{
			_database = wrapper;
			_records = new SortedList<int, Record>();
		}
		#endregion

		#region Protected Members
		protected DatabaseWrapper _database;
		protected SortedList<int, Record> _records;
		#endregion

		#region Table Record
		public class Record
		{
			#region Data Members
			public int DataID;
			#endregion

			#region Create Record
			public Record()
			{ }
			public Record(DataRow row)
			{
				// The (int) cast needs the column to hold a boxed Int32; DBNull or another numeric
				// type throws InvalidCastException.
				this.DataID = (int)row["DataID"];
			}
			#endregion

			#region Methods
			public int FillRow(DataRow row)
			{
				row["DataID"] = this.DataID;

				return (int)ERROR_CODES.SUCCESS;
			}

			public DB_Field[] GetFields()
			{
				DB_Field[] fields =
				{
					new DB_Field{name="DataID", value=this.DataID}
				};

				return fields;
			}
			#endregion
		}
		#endregion
	}
}
