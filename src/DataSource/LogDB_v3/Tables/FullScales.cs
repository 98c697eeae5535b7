/*
 * Loads the FullScales table into Records, keyed by each row's Index column. Each record parses
 * four ratio columns and eight full-scale columns from text into small value structs that can be
 * turned back into two-decimal strings.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RALDARA;
using RALDARA.Types.Database;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
	class FullScales
	{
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

		public int QueryTable()
		{
			DataResults rs = _database.Query("FullScales", "*", "");
			if (rs != null)
			{
				DataRowCollection rows = rs.Rows;
				for (int i = 0; i < rows.Count; i++)
				{
					Record record = new Record(rows[i]);
					// Keyed by the row's own Index, so two rows with the same Index make
					// SortedList.Add throw, and calling this again without Clear throws too.
					_records.Add(record.Index, record);
				}
				rs.Dispose();
			}
			return _records.Count;
		}
		#endregion

		#region Object Creation
		public FullScales(DatabaseWrapper wrapper)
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
			public int Index;
			public Ratio ratio_CT_abc;
			public Ratio ratio_CT_n;
			public Ratio ratio_PT_abc;
			public Ratio ratio_PT_aux;

			public FullScale fs_I_abc;
			public FullScale fs_I_n;
			public FullScale fs_Vpn_abc;
			public FullScale fs_V_aux;
			public FullScale fs_Vpp_abc;
			public FullScale fs_Power_phase;
			public FullScale fs_Power_total;
			public FullScale fs_Frequency;
			#endregion

			#region Constructor
			/// <summary>
			/// The ratio and full-scale fields are structs, so FromString fills them in place; the
			/// string casts throw if a column holds DBNull, and an empty string leaves a field at
			/// 0.
			/// </summary>
			public Record(DataRow row)
			{
				Index = (int)row["Index"];
				ratio_CT_abc.FromString((string)row["PTCT_Ratio1"]);
				ratio_CT_n.FromString((string)row["PTCT_Ratio2"]);
				ratio_PT_abc.FromString((string)row["PTCT_Ratio3"]);
				ratio_PT_aux.FromString((string)row["PTCT_Ratio4"]);

				fs_I_abc.FromString((string)row["FullScale1"]);
				fs_I_n.FromString((string)row["FullScale2"]);
				fs_Vpn_abc.FromString((string)row["FullScale3"]);
				fs_V_aux.FromString((string)row["FullScale4"]);
				fs_Vpp_abc.FromString((string)row["FullScale5"]);
				fs_Power_phase.FromString((string)row["FullScale6"]);
				fs_Power_total.FromString((string)row["FullScale7"]);
				fs_Frequency.FromString((string)row["FullScale8"]);
			}
			#endregion

			#region Value Types
			public struct Ratio
			{
				public double primary;
				public double secondary;

				/// <summary>
				/// Two decimals on each side, so 600 and 5 give "600.00/5.00".
				/// </summary>
				public override string ToString()
				{
					string str = primary.ToString("0.00") + "/" + secondary.ToString("0.00");
					return str;
				}

				/// <summary>
				/// Splits on '/', so "600/5" gives primary 600 and secondary 5, and "600" gives
				/// secondary 1.0; a part that fails to parse becomes 0 because TryParse writes 0 on
				/// failure, and parsing follows the current culture.
				/// </summary>
				public void FromString(string str)
				{
					if ((str == "") || (str == null))
						return;
					string[] str_array;
					str_array = str.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
					double.TryParse(str_array[0], out primary);
					if (str_array.Length < 2)
					{ 
						secondary = 1.0;
						return;
					}
					double.TryParse(str_array[1], out secondary);
				}
			}

			public struct FullScale
			{
				public double val;

				public override string ToString()
				{
					string str = val.ToString("0.00");
					return str;
				}

				/// <summary>
				/// An empty or null string leaves val unchanged; text that fails to parse sets it
				/// to 0.
				/// </summary>
				public void FromString(string str)
				{
					if ((str == "") || (str == null))
						return;
					double.TryParse(str, out val);
				}
			}
			#endregion
		}
		#endregion
	}
}
