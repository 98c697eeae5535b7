/*
 * Reads waveform capture rows from a per-day database table and turns each row into a Record whose
 * fields mirror its columns. QueryTable queries the table named "WaveformLog_" plus the day index,
 * optionally limited to a Date/Time range, and adds each parsed row to a time-keyed sorted list
 * that grows across calls until Clear. GetAllSamples then picks a sample decoder from the device
 * type and from the wave format's sample rate and record format. Each decoder splits
 * carriage-return-separated sample text into doubles and wraps each channel in a Samples object
 * with its name, label, phase, first-sample time, sample length and value type.
 */
using System;
using System.Collections.Generic;
using RALDARA;
using RALDARA.Types;
using RALDARA.Types.Database;

using LogUtils.DataSource.Logs.Waveform;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
    /// <summary>
    /// Keeps every record read by successive QueryTable calls in one time-ordered list. It only
    /// queries the database and never writes to it.
    /// </summary>
    internal class WaveformLog
    {
        //
        // Member Variables
        //
        protected DatabaseWrapper _database;
        /// <summary>
        /// Filled only by QueryTable and emptied only by Clear. The key is the record's time, with
        /// or without its ms, depending on which overload added it.
        /// </summary>
        protected SortedListDup<DateTime, Record> _records;

        //
        // Properties
        //
        public SortedListDup<DateTime, Record> Records
        {
            // Returns the live list rather than a copy, so anyone holding it sees later queries
            // and Clear.
            get { return _records; }
        }

        //
        // Methods
        //
        public void Clear()
        {
            // Call this between days or ranges when only the new rows are wanted, because both
            // QueryTable overloads add to what is already here and return the running total.
            _records.Clear();
        }

        // Queries
        public int QueryTable(int day_index)
        {
            // Construct query for table
            DataResults data_results = _database.Query(
                "WaveformLog_" + day_index,
                "*",
                "");

            // Parse results if existing
            if (data_results != null)
            {
                // A null result skips parsing, so the method only returns the count already held,
                // which is 0 on a fresh or cleared instance.
                System.Data.DataRowCollection results = data_results.Rows;
                for (int i = 0; i < results.Count; i++)
                {
                    Record r = new Record(results[i]);
                    // The key is Date/Time alone, without ms, so captures within the same second
                    // get equal keys here. The ranged overload below adds ms instead.
                    _records.Add(r.Timestamp, r);
                }
                // Disposed only after every row has become a Record, whose fields hold the column
                // values, so nothing reads the result afterwards.
                data_results.Dispose();
            }


            // Return nbr of records
            return _records.Count;
        }
        /// <summary>
        /// Like the query above, but limited to rows whose Date/Time lies between the two times,
        /// both ends included. Returns the total count, including records from earlier queries.
        /// </summary>
        public int QueryTable(int day_index, DateTime start_time, DateTime end_time)
        {
            // Construct query for table
            DataResults data_results = _database.Query(
                "WaveformLog_" + day_index,
                "*",
                "[Date/Time] BETWEEN " + DatabaseUtils.DateTimeToString(start_time, _database.DatabaseType)
                + " AND " + DatabaseUtils.DateTimeToString(end_time, _database.DatabaseType));

            // Parse results if existing
            if (data_results != null)
            {
                // Parses rows the same way as the unranged overload; only the key differs.
                System.Data.DataRowCollection results = data_results.Rows;
                for (int i = 0; i < results.Count; i++)
                {
                    Record r = new Record(results[i]);
                    // The key includes the ms column: Date/Time 10:00:05 with ms 250 becomes
                    // 10:00:05.250, so captures in the same second sort by their sub-second time.
                    _records.Add(r.Timestamp.AddMilliseconds(r.ms), r);
                }
                data_results.Dispose();
            }

            // Return nbr of records
            return _records.Count;
        }

        // Constructors
        public WaveformLog(DatabaseWrapper wrapper)
        {
            // The wrapper reference is stored, and every query runs through it.
            this._database = wrapper;
            this._records = new SortedListDup<DateTime, Record>();
        }

        //  Records
        public class Record
        {
            // Record Definition

            public DateTime Timestamp;           // Date/time
            public short ms;                     // Database timestamp with 0 ms.   
            public short DTMode;                 // DTMode
            public short WaveformNumber;         // WaveformNumber
            public string TriggeredBy1;          // TriggeredBy1
            public string TriggeredBy2;          // TriggeredBy2
            public int TriggerCode;              // TriggerCode
            public int ConditionCode;            // ConditionCode
            public short ConditionCode_Input;    // ConditionCode_input
            public int Index;                    // Index - Start at Sample 0
            /// <summary>
            /// Always 12 entries, one per column V0 to V11, filled in order by the constructor.
            /// </summary>
            public double[] channel_rms;         // V0 ... V11
            public short WaveformTriggerNumber;  // WaveformTriggerNumber
            public bool Contiguous;              // Contiguous
            public short CaptureSequence;        // CaptureSequence
            public short SampleInTriggerCyc;     // SampleInTriggerCyc
            public short EndTriggerCycPT;        // EndTriggerCycPT
            public short TimingPT;               // TimingPT
            /// <summary>
            /// Raw sample text: 15 entries from columns Sample0 to Sample14, each holding values
            /// separated by carriage returns. Which channel each field belongs to depends on the
            /// decoder that GetAllSamples picks.
            /// </summary>
            public string[] SamplesMemo;         // Sample0 -> Sample 14
            public DateTime Trigger_Time;        // Database WFDT Occurance
            public short Trigger_ms;             // WFms.
            public short Trigger_DTMode;         // WFDTmode
            public int OrigFirstSample;          // OrigFirstSample
            public int OrigFirstWave;            // OrigFirstWave
            public short OrigWNumber;            // OrigWNumber
            public DateTime Start_Time;          // WSDT - First sample occurance
            public short Start_ms;               // WSms
            public int Start_DTMode;             // WSDTmode
            public DateTime End_Time;            // WEDT - One after the last sample occurance.
            public short End_ms;                 // WEms
            public short End_DTMode;             // WEDTmode
            /// <summary>
            /// Each decoder divides this by a channel's sample count to get the time per sample.
            /// </summary>
            public double Duration;              // WDuration - Length of the wave set in seconds.

            // Constructors
            public Record(System.Data.DataRow row)
            {
                // Each column is unboxed with a direct cast, so every column must exist and hold
                // exactly the cast type. A DBNull, or for example an int in a short column, throws
                // InvalidCastException and no Record is made.
                Timestamp = (DateTime)row["Date/Time"];
                ms = (short)row["ms"];  
                DTMode = (short)row["DTmode"];
                WaveformNumber = (short)row["WaveformNumber"];
                TriggeredBy1 = (string)row["TriggeredBy1"];
                TriggeredBy2 = (string)row["TriggeredBy2"];
                TriggerCode = (int)row["TriggerCode"];
                ConditionCode = (int)row["ConditionCode"];
                ConditionCode_Input = (short)row["ConditionCode_Input"];
                Index = (int)row["Index"];
                // Fixed at 12 channels, so columns V0 through V11 must all be present.
                channel_rms = new double[12];
                for (int i = 0; i < 12; i++)
                    channel_rms[i] = (double)row["V" + i];

                WaveformTriggerNumber = (short)row["WaveformTriggerNumber"];
                Contiguous = (bool)row["Contiguous"];
                CaptureSequence = (short)row["CaptureSequence"];
                SampleInTriggerCyc = (short)row["SampleInTriggerCyc"];
                EndTriggerCycPT = (short)row["EndTriggerCycPT"];
                TimingPT = (short)row["TimingPT"];
                // Fixed at 15 fields. Each SampleN column must be text, since the string cast
                // rejects DBNull.
                SamplesMemo = new string[15];
                for (int i = 0; i < 15; i++)
                    SamplesMemo[i] = (string)row["Sample" + i];

                // Trigger, start and end times each come from their own columns. Only Start_Time,
                // Start_ms and Duration are used by the decoders below.
                Trigger_Time = (DateTime)row["WTDate/Time"];
                Trigger_ms = (short)row["WTms"];
                Trigger_DTMode = (short)row["WTDTmode"];
                OrigFirstSample = (int)row["OrigFirstSample"];
                OrigFirstWave = (int)row["OrigFirstWave"];
                OrigWNumber = (short)row["OrigWNumber"];

                Start_Time = (DateTime)row["WSDT"];
                Start_ms = (short)row["WSms"];
                // Read as int, unlike the other DTmode columns, so WSDTmode must hold a 32-bit
                // value.
                Start_DTMode = (int)row["WSDTmode"];
                End_Time = (DateTime)row["WEDT"];
                End_ms = (short)row["WEms"];
                End_DTMode = (short)row["WEDTmode"];
                Duration = (double)row["WDuration"];
            }

            // Storage formats of the wave samples
            public enum SampleFormat
            {
                STRING_TAB_SINGLE_FIELD,
                STRING_TAB_TWO_FIELD,
                STRING_TAB_FOUR_FIELD,
                FILENAME
            }

            // Loads the samples of each channel from the record
            // Single field per channel, samples separated by carriage returns (\r)
            protected List<Samples> _getallsamples_STSF(DeviceInformation.Record dev, PQWaveLogDataItem.Record wave_format)
            {

                // Treats each of the 15 memo fields as its own channel, so field i gets the name,
                // label, phase and type for index i. Fields with no text are skipped, and so is
                // field 14, because its index has no name. Every other field adds one Samples
                // entry, so the list holds at most 14.
                List<Samples> waves = new List<Samples>();
                for (int i = 0; i < SamplesMemo.Length; i++)
                {
                    double[] samples = new double[0];
                    string name = _get_channel_name(i);

                    if(SamplesMemo[i] != null && SamplesMemo[i].Length > 0 && name.Length > 0)
                    {
                        // Empty entries are dropped, so a trailing or doubled carriage return adds
                        // no zero sample: 1.5\r-2\r gives exactly two values, 1.5 and -2.
                        string[] buffer = SamplesMemo[i].Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        if (buffer.Length > 0)
                        {
                            // double.TryParse uses the current culture and writes 0 into any slot
                            // whose text does not parse, so a bad value becomes 0 instead of
                            // raising an error.
                            samples = new double[buffer.Length];
                            for (int j = 0; j < buffer.Length; j++)
                                double.TryParse(buffer[j], out samples[j]);
                        }

                       // A field whose text splits into nothing still adds a Samples entry, with
                       // the empty array from above and a count of 0.
                       Samples sample_array = new Samples();
                       sample_array.name = name;
                       sample_array.channel_label = _get_channel_label(i, wave_format);
                       sample_array.phase_label = _get_channel_phase(i, wave_format);
                       sample_array.sample = samples;
                       sample_array.sample_count = samples.Length;
                       // Every channel of a record starts at the same moment: Start_Time plus
                       // Start_ms milliseconds.
                       sample_array.time_first_sample = Start_Time.AddMilliseconds(Start_ms);
                       sample_array.sample_type = _get_channel_type(i);
                       // Time per sample, also stored as rms_recorded through the chained
                       // assignment. A Duration of 0.2 s over 1024 samples gives about 0.000195 s.
                       // With 0 samples the double division gives infinity, or NaN when Duration
                       // is 0, instead of throwing.
                       sample_array.rms_recorded = sample_array.sample_length = Duration / sample_array.sample_count;

                       waves.Add(sample_array);
                    }
                }
                return waves;
            }

            // ST2F - Single Two Field - each wave channel is split into 2 fields
            protected List<Samples> _getallsamples_ST2F(DeviceInformation.Record dev, PQWaveLogDataItem.Record wave_format)
            {

                // Layout used when GetAllSamples sees a 256 sample rate. Memo fields 0-5 form
                // three channels, each split across a pair of fields, and fields 6-14 hold one
                // channel each.
                List<Samples> waves = new List<Samples>();
                int buffer_start = 0;

                // CURRENT_ONLY shifts the three paired channels from the names Va, Vb, Vc to Ia,
                // Ib, Ic. Every other format keeps the voltage names.
                if(wave_format.RecordFormat == PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_ONLY)
                    buffer_start = 3;

                for (int i = 0; i < 6; i+= 2)
                {
                    double[] samples = new double[0];
                    // Pair number i/2 plus the shift picks the name: field 2 with CURRENT_ONLY
                    // gives 2/2+3 = 4, which is Ib.
                    string name = _get_channel_name(i/2+buffer_start);

                    if(SamplesMemo[i] != null && SamplesMemo[i].Length > 0 && name.Length > 0)
                    {
                        string[] buffer1 = SamplesMemo[i].Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        string[] buffer2 = SamplesMemo[i+1].Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        // Both halves must contain values. If either splits to nothing, the
                        // channel is still added, but with no samples.
                        if (buffer1.Length > 0 && buffer2.Length > 0)
                        {
                            // The second field's values follow the first's: halves of 128 and 128
                            // give 256 samples, with the second half stored from position 128.
                            samples = new double[buffer1.Length + buffer2.Length];
                            for (int j = 0; j < buffer1.Length; j++)
                                double.TryParse(buffer1[j], out samples[j]);
                            for (int j = 0; j < buffer2.Length; j++)
                                double.TryParse(buffer2[j], out samples[j + buffer1.Length]);
                        }

                       Samples sample_array = new Samples();
                       sample_array.name = name;
                       // Label, phase and type receive the field index i (0, 2 or 4), not the pair
                       // number. At a 256 rate the label and phase tables for VOLTAGE_ONLY and
                       // CURRENT_ONLY give indexes 0-1, 2-3 and 4-5 the same phase, so 0, 2 and 4
                       // land on phases A, B and C.
                       sample_array.channel_label = _get_channel_label(i, wave_format);
                       sample_array.phase_label = _get_channel_phase(i, wave_format);
                       sample_array.sample = samples;
                       sample_array.sample_count = samples.Length;
                       sample_array.time_first_sample = Start_Time.AddMilliseconds(Start_ms);
                       sample_array.sample_type = _get_channel_type(i);
                       sample_array.rms_recorded = sample_array.sample_length = Duration / sample_array.sample_count;

                       waves.Add(sample_array);
                    }               
                }

                //sample lookup
                for (int i = 6; i < SamplesMemo.Length; i++)
                {
                    // Fields 6-14 are decoded one per channel, as in _getallsamples_STSF. At a 256
                    // rate their labels and phases come back empty, because the 256 tables only
                    // cover indexes 0-5.
                    double[] samples = new double[0];
                    string name = _get_channel_name(i);

                    if(SamplesMemo[i] != null && SamplesMemo[i].Length > 0 && name.Length > 0)
                    {
                        string[] buffer = SamplesMemo[i].Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        if (buffer.Length > 0)
                        {
                            samples = new double[buffer.Length];
                            for (int j = 0; j < buffer.Length; j++)
                                double.TryParse(buffer[j], out samples[j]);
                        }

                       Samples sample_array = new Samples();
                       sample_array.name = name;
                       sample_array.channel_label = _get_channel_label(i, wave_format);
                       sample_array.phase_label = _get_channel_phase(i, wave_format);
                       sample_array.sample = samples;
                       sample_array.sample_count = samples.Length;
                       sample_array.time_first_sample = Start_Time.AddMilliseconds(Start_ms);
                       sample_array.sample_type = _get_channel_type(i);
                       sample_array.rms_recorded = sample_array.sample_length = Duration / sample_array.sample_count;

                       waves.Add(sample_array);
                    }
                }

                return waves;
            }        

            // ST4F - Single Four Field - one wave channel is split into 4 fields
            protected List<Samples> _getallsamples_ST4F(DeviceInformation.Record dev, PQWaveLogDataItem.Record wave_format)
            {
                // Layout used when GetAllSamples sees a 512 sample rate. Memo fields 0-3 together
                // hold one channel, concatenated in order, and fields 6-14 hold one channel each;
                // fields 4 and 5 are not read.
                List<Samples> waves = new List<Samples>();
				int buffer_start = 0;
							// The record format picks which single channel fields 0-3 carry, as an
							// index into the name, label, phase and type tables. CURRENT_A gives
							// 3, named Ia; VOLTAGE_ONLY and any format not listed, such as
							// CURRENT_N, keep 0, named Va.
							switch (wave_format.RecordFormat)
							{
								case PQWaveLogDataItem.Record.RECORD_FORMAT.VOLTAGE_ONLY:
									buffer_start = 0;
									break;
								case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_ONLY:
									buffer_start = 1;
									break;
								case PQWaveLogDataItem.Record.RECORD_FORMAT.VOLTAGE_C:
									buffer_start = 2;
									break;
								case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_A:
									buffer_start = 3;
									break;
								case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_B:
									buffer_start = 4;
									break;
								case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_C:
									buffer_start = 5;
									break;
								default:
									break;
							}
						
                    double[] samples = new double[0];
                    // buffer_start is always 0-5, and each of those indexes has a name, so only an
                    // empty field 0 skips this channel.
                    string name = _get_channel_name(buffer_start);

                    // sample combine
                    if(SamplesMemo[0] != null && SamplesMemo[0].Length > 0 && name.Length > 0)
                    {
										// Each field is split separately and count totals their
										// entries, so the combined array is sized once.
										string[][] buffer = new string[4][];
                    int count = 0;
										for (int i = 0; i < 4; i++)
									    {
										   string[] sub_buffer = SamplesMemo[i].Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
											 buffer[i] = sub_buffer;
											 count += sub_buffer.Length;									    									 
										}										
                        // If all four fields split to nothing, samples stays empty and the channel
                        // is still added with a count of 0.
                        if (count > 0)
                        {
                            samples = new double[count];
                    				// cnt is the running start position: four fields of 128
                    				// entries each are written at 0, 128, 256 and 384, for 512
                    				// samples in all.
                    				int cnt = 0;
                            for (int i = 0; i < 4; i++)
                            {                  
                                for (int j = 0; j < buffer[i].Length; j++)
                                    double.TryParse(buffer[i][j], out samples[cnt + j]);
                                cnt = cnt + buffer[i].Length;
                            }
                        }

                        Samples sample_array = new Samples();
                        sample_array.name = name;
                        // All four fields describe the one channel chosen by buffer_start, so
                        // label, phase and type all use that index.
                        sample_array.channel_label = _get_channel_label(buffer_start, wave_format);
                        sample_array.phase_label = _get_channel_phase(buffer_start, wave_format);
                        sample_array.sample = samples;
                        sample_array.sample_count = samples.Length;
                        sample_array.time_first_sample = Start_Time.AddMilliseconds(Start_ms);
                        sample_array.sample_type = _get_channel_type(buffer_start);
                        sample_array.rms_recorded = sample_array.sample_length = Duration / sample_array.sample_count;
                        waves.Add(sample_array);
                    }

                    // sample split
                    for (int i = 6; i < SamplesMemo.Length; i++)
                    {
                        // Input fields 6-14 follow the same one-field-per-channel rule as in the
                        // other decoders.
                        samples = new double[0];
                        name = _get_channel_name(i);

                        if(SamplesMemo[i] != null && SamplesMemo[i].Length > 0 && name.Length > 0)
                        {
                            string[] buffer = SamplesMemo[i].Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
                            if (buffer.Length > 0)
                            {
                                samples = new double[buffer.Length];
                                for (int j = 0; j < buffer.Length; j++)
                                    double.TryParse(buffer[j], out samples[j]);
                            }

                           Samples sample_array = new Samples();
                           sample_array.name = name;
                           sample_array.channel_label = _get_channel_label(i, wave_format);
                           sample_array.phase_label = _get_channel_phase(i, wave_format);
                           sample_array.sample = samples;
                           sample_array.sample_count = samples.Length;
                           sample_array.time_first_sample = Start_Time.AddMilliseconds(Start_ms);
                           sample_array.sample_type = _get_channel_type(i);
                           sample_array.rms_recorded = sample_array.sample_length = Duration / sample_array.sample_count;


                           waves.Add(sample_array);
                        }
                    }

                    return waves;
            }

        /// <summary>
        /// Gives the short phase tag for a channel index. DELTA and OPEN_DELTA select two-letter
        /// pair tags such as ab; WYE, WYE_2_5 and any other hookup select tags ending in n, such as
        /// an. With the DEFAULT record format or a rate below 256, indexes 0-2 are voltages and 3-5
        /// are currents. At 256, index pairs 0-1, 2-3 and 4-5 share one phase for VOLTAGE_ONLY and
        /// CURRENT_ONLY. At 512 the record format alone decides. Any other case, including other
        /// rates from 256 up, gives an empty string.
        /// </summary>
        private string _get_channel_phase(int index, PQWaveLogDataItem.Record wave_format)
        {
            string label = "";
            bool del_wye = false;          

            switch(wave_format.HookUp)
            {
                case  PQWaveLogDataItem.Record.HOOKUP.DELTA :
                case  PQWaveLogDataItem.Record.HOOKUP.OPEN_DELTA :
                    del_wye = true;
                    break;  
                case PQWaveLogDataItem.Record.HOOKUP.WYE :
                case PQWaveLogDataItem.Record.HOOKUP.WYE_2_5 :
                default:
                    del_wye = false;
                    break;
            } 

            // A DEFAULT record format takes this branch at any sample rate, so the index decides
            // the tag even at 256 or 512.
            if (wave_format.RecordFormat == PQWaveLogDataItem.Record.RECORD_FORMAT.DEFAULT || wave_format.SampleRate < 256)
            {
                switch (index)
                {
                    case 0:
                        label = del_wye == false ? "an" : "ab";
                        break;
                    case 1:
                        label = del_wye == false ? "bn" : "bc";
                        break;
                    case 2:
                        label = del_wye == false ? "cn" : "ca";
                        break;
                    case 3:
                        label = "a";
                        break;
                    case 4:
                        label = "b";
                        break;
                    case 5:
                        label = "c";
                        break;
                    default:
                        break;
                }
            }
            else // 256 & 512
            {
                // Only 256 and 512 have tables here. Any other rate of 256 or more leaves the tag
                // empty.
                switch (wave_format.SampleRate)
                {
                    case 256:               
                        switch (wave_format.RecordFormat )
                        {
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.VOLTAGE_ONLY:
                                switch (index)
                                {
                                    case 0:
                                    case 1:
                                        label = del_wye == false ? "an" : "ab";
                                        break;
                                    case 2: 
                                    case 3:
                                        label = del_wye == false ? "bn" : "bc";
                                        break;
                                    case 4:
                                    case 5:
                                        label = del_wye == false ? "cn" : "ca";
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_ONLY:
                                switch (index)
                                {
                                    case 0:
                                    case 1:
                                        label = "a";
                                        break;
                                    case 2:
                                    case 3:
                                        label = "b";
                                        break;
                                    case 4:
                                    case 5:
                                        label = "c";
                                        break;
                                    default:
                                        break;
                                }		
                                break;
                            default:
                                break;
                        }
                        break;
                    // The index is not consulted at 512; the format alone picks the tag. For
                    // example, CURRENT_A gives a, and VOLTAGE_ONLY with a delta hookup gives ab.
                    case 512:
                        switch (wave_format.RecordFormat)
                        {
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.VOLTAGE_ONLY:
                                label = del_wye == false ? "an" : "ab";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_ONLY:
                                label = del_wye == false ? "bn" : "bc";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.VOLTAGE_C:
                                label = del_wye == false ? "cn" : "ca";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_A:
                                label = "a";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_B:
                                label = "b";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_C:
                                label = "c";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_N:
                                label = "n";
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            return label;
        }

        /// <summary>
        /// Builds the readable channel label with the same decision tree as _get_channel_phase,
        /// giving words such as Voltage AN or Current B in place of tags. For example, index 1 with
        /// the DEFAULT format and a delta hookup gives Voltage BC.
        /// </summary>
        private string _get_channel_label(int index, PQWaveLogDataItem.Record wave_format)
        {
            string label = "";
            bool del_wye = false;

            switch (wave_format.HookUp)
            {
                case PQWaveLogDataItem.Record.HOOKUP.DELTA:
                case PQWaveLogDataItem.Record.HOOKUP.OPEN_DELTA:
                    del_wye = true;
                    break;
                case PQWaveLogDataItem.Record.HOOKUP.WYE:
                case PQWaveLogDataItem.Record.HOOKUP.WYE_2_5:
                default:
                    del_wye = false;
                    break;
            }

            if (wave_format.RecordFormat == PQWaveLogDataItem.Record.RECORD_FORMAT.DEFAULT || wave_format.SampleRate < 256)
            {
                // Labels for indexes 0-2 depend on the hookup, while 3-5 always name currents A to
                // C.
                switch (index)
                {
                    case 0:
                        label = "Voltage " + ( del_wye == false ? "AN" : "AB");
                        break;
                    case 1:
                        label = "Voltage " + ( del_wye == false ? "BN" : "BC");
                        break;
                    case 2:
                        label = "Voltage " + (del_wye == false ? "CN" : "CA");
                        break;
                    case 3:
                        label = "Current A";
                        break;
                    case 4:
                        label = "Current B";
                        break;
                    case 5:
                        label = "Current C";
                        break;
                    default:
                        break;
                }
            }
            else // 256 & 512
            {
                switch (wave_format.SampleRate)
                {
                    case 256:               
                        switch (wave_format.RecordFormat )
                        {
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.VOLTAGE_ONLY:
                                switch (index)
                                {
                                    case 0:
                                    case 1:
                                        label = "Voltage " + (del_wye == false ? "AN" : "AB");
                                        break;
                                    case 2: 
                                    case 3:
                                        label = "Voltage " + (del_wye == false ? "BN" : "BC");
                                        break;
                                    case 4:
                                    case 5:
                                        label = "Voltage " + (del_wye == false ? "CN" : "CA");
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_ONLY:
                                switch (index)
                                {
                                    case 0:
                                    case 1:
                                        label = "Current A";
                                        break;
                                    case 2:
                                    case 3:
                                        label = "Current B";
                                        break;
                                    case 4:
                                    case 5:
                                        label = "Current C";
                                        break;
                                    default:
                                        break;
                                }		
                                break;
                            default:
                                break;
                        }
                        break;
                    // As in _get_channel_phase, the index is not used here; only the record format
                    // matters.
                    case 512:
                        switch (wave_format.RecordFormat)
                        {
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.VOLTAGE_ONLY:
                                label = "Voltage " + (del_wye == false ? "AN" : "AB");
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_ONLY:
                                label = "Voltage " + (del_wye == false ? "BN" : "BC");
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.VOLTAGE_C:
                                label = "Voltage " + (del_wye == false ? "CN" : "CA");
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_A:
                                label = "Current A";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_B:
                                label = "Current B";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_C:
                                label = "Current C";
                                break;
                            case PQWaveLogDataItem.Record.RECORD_FORMAT.CURRENT_N:
                                label = "Current N";
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            return label;
        }

            /// <summary>
            /// Indexes 0-5 give double and 6-13 give bool. Any other index, such as 14 or a
            /// negative one, falls through to double.
            /// </summary>
            private Type _get_channel_type(int index)
            {
                Type result = typeof(double);

                switch (index)
                {
                    case 0:
                        result = typeof(double);
                        break;
                    case 1:
                        result = typeof(double);
                        break;
                    case 2:
                        result = typeof(double);
                        break;
                    case 3:
                        result = typeof(double);
                        break;
                    case 4:
                        result = typeof(double);
                        break;
                    case 5:
                        result = typeof(double);
                        break;
                    case 6:
                        result = typeof(bool);
                        break;
                    case 7:
                        result = typeof(bool);
                        break;
                    case 8:
                        result = typeof(bool);
                        break;
                    case 9:
                        result = typeof(bool);
                        break;
                    case 10:
                        result = typeof(bool);
                        break;
                    case 11:
                        result = typeof(bool);
                        break;
                    case 12:
                        result = typeof(bool);
                        break;
                    case 13:
                        result = typeof(bool);
                        break;
                    default:
                        break;
                }
                return result;
            }
            /// <summary>
            /// Indexes 0-5 name the three voltages and three currents, and 6-13 name the eight
            /// inputs. Anything else gives an empty string, which every decoder treats as a channel
            /// to skip.
            /// </summary>
            private string _get_channel_name(int index)
            {
                string result = "";
                switch (index)
                {
                    case 0:
                        result = "Va";
                        break;
                    case 1:
                        result = "Vb";
                        break;
                    case 2:
                        result = "Vc";
                        break;
                    case 3:
                        result = "Ia";
                        break;
                    case 4:
                        result = "Ib";
                        break;
                    case 5:
                        result = "Ic";
                        break;
                    case 6:
                        result = "Input.1";
                        break;
                    case 7:
                        result = "Input.2";
                        break;                
                    case 8:
                        result = "Input.3";
                        break;                
                    case 9:
                        result = "Input.4";
                        break;                
                    case 10:
                        result = "Input.5";
                        break;                
                    case 11:
                        result = "Input.6";
                        break;
                    case 12:
                        result = "Input.7";
                        break;                
                    case 13:
                        result = "Input.8";
                        break;
                    default:
                        break;
                }
                return result;
            }
            /// <summary>
            /// Chooses the decoder from the device type and wave format. A NEXUS_1200 record uses
            /// the single-field layout for the DEFAULT format, the paired layout at a 256 rate and
            /// the four-field layout at 512, and returns nothing for other rates. SHARK_200 always
            /// uses the single-field layout. NEXUS_1500, UNKNOWN and any other type give an empty
            /// list.
            /// </summary>
            public List<Samples> GetAllSamples(DeviceInformation.Record dev, PQWaveLogDataItem.Record wave_format)
            {
                // Because the result starts as an empty list, every unmatched case returns an
                // empty list and never null.
                List<Samples> result = new List<Samples>();

                // Only DeviceTypeID is read from dev in this method.
                switch (dev.DeviceTypeID)
                {
                    case DeviceInformation.DEVICE_TYPE_ID.NEXUS_1200:
                        // The DEFAULT check comes first, so a DEFAULT record is decoded as
                        // single-field even at 256 or 512. A 1024 rate, for example, fails all
                        // three tests and leaves the empty list.
                        if (wave_format.RecordFormat == PQWaveLogDataItem.Record.RECORD_FORMAT.DEFAULT)
                            result = _getallsamples_STSF(dev, wave_format);                      
                        else if (wave_format.SampleRate == 256)
                            result = _getallsamples_ST2F(dev, wave_format);
                        else if (wave_format.SampleRate == 512)
                            result = _getallsamples_ST4F(dev, wave_format);
                        break;
                    case DeviceInformation.DEVICE_TYPE_ID.SHARK_200:
                        // Sample rate and record format do not affect the choice here, though the
                        // format still shapes labels and phases inside the decoder.
                        result = _getallsamples_STSF(dev, wave_format);
                        break;
                    case DeviceInformation.DEVICE_TYPE_ID.NEXUS_1500:
                        // NEXUS_1500 has no decoder here, so its records yield no samples.
                        break;
                    default:
                       // ignore
                        break;
                }
                return result;
            }
        }
    }	
}
