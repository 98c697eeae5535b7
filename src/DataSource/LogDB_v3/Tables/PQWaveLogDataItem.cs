using System;
using System.Collections.Generic;
using System.Linq;
using RALDARA.Types.Database;
using RALDARA.Utilities;
using RALDARA.Types;
using System.Data;
using LogUtils.Base;


namespace LogUtils.DataSource.LogDB_v3.Tables
{
    /// <summary>
    /// :Hook up format: for PowerSense and Dranetz systems
    /// :Data is summarized below for each format and each record:
    /// -WYE = 0
    /// -DELTA = 1
    /// -OPEN_DELTA = 2
    /// -WYE_2_5 = 3
    /// :Record Format: PowerSense X4 &amp; X3 Specific Formatting
    /// -PSX4_DEFAULT								= -1
    /// -Power System File Indexing 1				= 0
    /// -Power System File Indexing 2				= 1
    /// -Power System 2.5 Element 'b'				= 2
    /// -Power System 3 Element 'V3'				= 3
    ///    :Dranetz X4 Specific Formatting
    /// -DRAN_DEFAULT								= -1
    /// -Dranetz - Voltage Column A					= 0
    /// -Dranetz - Voltage Column B					= 1
    /// -Dranetz - Voltage Column C					= 2
    /// -Dranetz - N/A								= 3
    /// -Dranetz - Current Column A					= 4
    /// -Dranetz - Current Column B					= 5
    /// -Dranetz - Current Column C					= 6
    /// -Dranetz - Current Column N					= 7
    /// 
    /// :This would be specified as (C0_L1SAB = Vrms; C1_L1SAB = UNTY)
    /// </summary>
    internal class PQWaveLogDataItem
    {
        /// <summary>
        /// One row of the PQWaveLogDataItem table. The constructor reads every column by name, so a
        /// missing column throws.
        /// </summary>
        public class Record
        {
            public enum HOOKUP
            {
                WYE = 0,
                DELTA = 1,
                OPEN_DELTA = 2,
                WYE_2_5 = 3
            };
            public enum RECORD_FORMAT
            {
                /// <summary>
                /// Several names share a value: VOLTAGE_ONLY and VOLTAGE_A are both 0, and
                /// CURRENT_ONLY and VOLTAGE_B are both 1. Compare by value, since ToString may
                /// return either name.
                /// </summary>
                DEFAULT = -1,
                VOLTAGE_ONLY = 0,
                CURRENT_ONLY = 1,
                //Voltage
                VOLTAGE_A = 0,
                VOLTAGE_B = 1,
                VOLTAGE_C = 2,
                NONE = 3,
                //Current
                CURRENT_A = 4,
                CURRENT_B = 5,
                CURRENT_C = 6,
                CURRENT_N = 7
            }

            public int Index;
            public short SampleRate;
            public short CaptureNum;
            public short Mode;
            public short HSI;

            //float Limit[12][2]
            public double[] Limit1;
            public double[] Limit2;
            //char Limit_Label[24][75]
            public string[] Limit1_Labels;
            public string[] Limit2_Labels;

            public BitFlagMap WaveEnables;
            public BitFlagMap WaveEnables_Input;

            public BitFlagMap PQEnables;
            public BitFlagMap PQEnables_Input;

            public HOOKUP HookUp;
            public RECORD_FORMAT RecordFormat;

            public Record(DataRow row)
            {
                // Each cast unboxes, so the column must hold exactly that type. DBNull or a
                // different numeric type throws InvalidCastException.
                Index = (int)row["Index"];

                SampleRate = (short)row["SampleRate"];
                CaptureNum = (short)row["CaptureNum"];
                Mode = (short)row["Mode"];
                HSI = (short)row["HSI"];

                Limit1 = new double[12];
                Limit2 = new double[12];
                Limit1_Labels = new string[12];
                Limit2_Labels = new string[12];
                // Reads 12 channels with two limits and two labels each, from columns C0_L1
                // through C11_L2SAB.
                for (int i = 0; i < 12; i++)
                {
                    Limit1[i] = (double)row["C" + i + "_L1"];
                    Limit2[i] = (double)row["C" + i + "_L2"];
                    Limit1_Labels[i] = (string)row["C" + i + "_L1SAB"];
                    Limit2_Labels[i] = (string)row["C" + i + "_L2SAB"];
                }

                WaveEnables = new BitFlagMap(4);
                WaveEnables._set((int)row["WaveEnables"]);
                WaveEnables_Input = new BitFlagMap(1);
                WaveEnables_Input._set((byte)row["WaveEnables_Input"]);

                PQEnables = new BitFlagMap(4);
                PQEnables._set((int)row["PQEnables"]);
                PQEnables_Input = new BitFlagMap(1);
                PQEnables_Input._set((byte)row["PQEnables_Input"]);

                // Enum casts do not validate, so a stored number outside HOOKUP or RECORD_FORMAT
                // is kept as is.
                HookUp = (Record.HOOKUP)((int)row["HookUp"]);
                RecordFormat = (Record.RECORD_FORMAT)((int)row["RecordFormat"]);
            }
        }

        protected DatabaseWrapper _database;
        protected SortedList<int, Record> _records;
        public SortedList<int, Record> Records
        {
            get { return _records;  }
        }

        public PQWaveLogDataItem(DatabaseWrapper wrapper)
        {
            _database = wrapper;
            _records = new SortedList<int, Record>();
        }

        public void Clear()
        {
            _records.Clear();
        }
        public int QueryTable()
        {
            DataResults data = _database.Query("PQWaveLogDataItem", "*", "");
            if (data != null)
            {
                DataRowCollection rows = data.Rows;
                for (int i = 0; i < rows.Count; i++)
                {
                    Record rec = new Record(rows[i]);
                    // Records are keyed by Index. SortedList.Add throws on a repeated Index, so
                    // call Clear before querying again. The return is the total held, including
                    // earlier loads.
                    _records.Add(rec.Index,rec);
                }
                data.Dispose();
            }
            return _records.Count;
        }

    }
}
