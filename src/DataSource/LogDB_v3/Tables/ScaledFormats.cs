/*
 * Wraps the ScaledFormats table, which has five INT columns. Rows load into a PairedList keyed by
 * their position within the query. QueryTable loads all rows, QueryTable(int) loads one profile's
 * rows, and QueryTable_CurrentProfile first reads a ProfileIndex from AllProfiles and then loads
 * only that profile. CreateTable defines the schema, and InsertRecord and UpdateRecord write a
 * record's fields through the DatabaseWrapper.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RALDARA;
using RALDARA.Utilities;
using RALDARA.Types.Database;
using RALDARA.Types.Collections;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
	public class ScaledFormats
	{
		#region Fields
		public const string TABLE_NAME = "ScaledFormats";
		#endregion

		#region Public Properties
		public PairedList<int, Record> Records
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
		/// Keys restart at 0 for each query, and Records is not cleared first, so rows from
		/// repeated queries are added to what is already held; the count covers all of them.
		/// </summary>
		public int QueryTable()
		{
			DataResults rs = _database.Query(TABLE_NAME, "*", "");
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

		public int QueryTable(int profile_index)
		{
			// The filter is built by concatenation, so profile 3 gives "ProfileIndex=3".
			DataResults rs = _database.Query(TABLE_NAME, "*", "ProfileIndex=" + profile_index);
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

		public int QueryTable_CurrentProfile()
		{
			int curr_profile_index = -1;
			DataResults rs = null;
			// Takes ProfileIndex from the first row QueryTopOf returns for AllProfiles; if it
			// returns no rows, nothing is loaded and the method returns 0.
			rs = _database.QueryTopOf("AllProfiles", "ProfileIndex", null, "ProfileIndex");
			if ((rs != null) && (rs.Count > 0))
			{
				curr_profile_index = DatabaseUtils.GetInt(rs[0, "ProfileIndex"]);
				// Disposed before the call below, which opens its own result set.
				rs.Dispose();
				return this.QueryTable(curr_profile_index);
			}
			if (rs != null) rs.Dispose();
			return 0;
		}

		/// <summary>
		/// Sends every field from GetFields, the values from FillRow are not involved, and Update's
		/// return is cast through ERROR_CODES.
		/// </summary>
		public int UpdateRecord(Record record)
		{
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			DB_Field[] fields = record.GetFields();
			error = (ERROR_CODES)_database.Update(TABLE_NAME, null, 0, fields);
			return (int)error;
		}

		public int InsertRecord(Record record)
		{
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			error = (ERROR_CODES)_database.Insert(TABLE_NAME, "ProfileIndex=-1", record.GetFields());
			return (int)error;
		}

		public static int InsertRecord(DatabaseWrapper db, Record record)
		{
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			ScaledFormats formats = new ScaledFormats(db);
			error = (ERROR_CODES)formats.InsertRecord(record);
			return (int)error;
		}

		/// <summary>
		/// Creates five INT columns in the same order as GetFields; when delete_table is true the
		/// table is dropped first, and OK is returned whatever CreateTable does.
		/// </summary>
		public static int CreateTable(DatabaseWrapper db, bool delete_table)
		{
			string table_name = ScaledFormats.TABLE_NAME;
			ERROR_CODES error = ERROR_CODES.GENERIC_ERROR;
			List<DB_Field> fields = new List<DB_Field>();
			fields.Add(new DB_Field { name = "ProfileIndex", type_str = "INT" });
			fields.Add(new DB_Field { name = "FormatID", type_str = "INT" });
			fields.Add(new DB_Field { name = "Digits", type_str = "INT" });
			fields.Add(new DB_Field { name = "Units", type_str = "INT" });
			fields.Add(new DB_Field { name = "Decimals", type_str = "INT" });

			if (delete_table)
				db.DeleteTable(table_name);

			db.CreateTable(table_name, fields);

			error = ERROR_CODES.OK;
			return (int)error;
		}
		#endregion

		#region Object Creation
		public ScaledFormats(DatabaseWrapper wrapper)
		{
			_database = wrapper;
			_records = new PairedList<int, Record>();
		}
		#endregion

		#region Protected Members
		protected DatabaseWrapper _database;
		protected PairedList<int, Record> _records;
		#endregion

		#region Table Record
		public class Record
		{
			#region Data Members
			public int ProfileIndex;
			public int FormatID;
			public int Digits;
			public int Units;
			public int Decimals;
			#endregion

			#region Create Record
			public Record()
			{ }
			/// <summary>
			/// Each column is read through DatabaseUtils.GetInt rather than a direct cast.
			/// </summary>
			public Record(DataRow row)
			{
				this.ProfileIndex = DatabaseUtils.GetInt(row["ProfileIndex"]);
				this.FormatID = DatabaseUtils.GetInt(row["FormatID"]);
				this.Digits = DatabaseUtils.GetInt(row["Digits"]);
				this.Units = DatabaseUtils.GetInt(row["Units"]);
				this.Decimals = DatabaseUtils.GetInt(row["Decimals"]);
			}
			#endregion

			#region Methods
			/// <summary>
			/// Writes all five columns, so the row must have each of them.
			/// </summary>
			public int FillRow(DataRow row)
			{
				row["ProfileIndex"] = this.ProfileIndex;
				row["FormatID"] = this.FormatID;
				row["Digits"] = this.Digits;
				row["Units"] = this.Units;
				row["Decimals"] = this.Decimals;

				return (int)ERROR_CODES.SUCCESS;
			}

			public DB_Field[] GetFields()
			{
				DB_Field[] fields =
				{
					new DB_Field{name="ProfileIndex", value=this.ProfileIndex},
					new DB_Field{name="FormatID", value=this.FormatID},
					new DB_Field{name="Digits", value=this.Digits},
					new DB_Field{name="Units", value=this.Units},
					new DB_Field{name="Decimals", value=this.Decimals}
				};

				return fields;
			}
			#endregion
		}
		#endregion
	}
}
