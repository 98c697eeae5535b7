/*
 * Checks sample arithmetic and the waveform import. The first two tests work on Samples and
 * WaveformEvent directly: appending blocks, the values computed from them, and how event points
 * shift when blocks join. WaveDatabase builds a TestDatabase with a device, a waveform setting row
 * and a waveform table of one row per record. Import reads that database back through LogDB_v3,
 * and each import test disposes its database with using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogUtils.Base;
using LogUtils.DataSource.LogDB_v3;
using LogUtils.DataSource.Logs;
using LogUtils.DataSource.Logs.Waveform;
using RALDARA.Utilities.Collections;

namespace LogUtilsLib.Tests
{
    // waveform samples and the waveform import
    public class WaveformTests
    {
        /// <summary>cycles of a 60 Hz cosine of amplitude 100 at 128 samples a cycle.</summary>
        public static double[] Cosine(int cycles)
        {
            // At 128 samples a cycle, 60 Hz is 7680 samples a second, the sample length used
            // below; index 0 gives cos(0), so the first sample is the peak of 100.
            return Enumerable.Range(0, cycles * 128).Select(i => 100 * Math.Cos(2 * Math.PI * i / 128)).ToArray();
        }

        [Fact]
        public void AppendedSineGivesRmsFrequencyAndSampleTimes()
        {
            DateTime first = new DateTime(2026, 12, 14, 10, 0, 0);
            double[] half = Cosine(6);
            Samples samples = new Samples();
            // Two blocks of 6 cycles give 1536 samples, which span 0.2 s at 7680 a second; the RMS
            // of a cosine of amplitude 100 is 100/√2 ≈ 70.71.
            for (int i = 0; i < 2; i++)
                samples.Append(new Samples() { sample = half, sample_count = half.Length, sample_length = 1.0 / 7680, time_first_sample = first });

            Assert.Equal(half.Concat(half), samples.sample);
            Assert.Equal(70.71, samples.rms_computed, 2);
            Assert.InRange(samples.frequency_computed, 59, 61);
            Assert.Equal(100, samples.max_sample, 6);
            // Index 1536 is one past the last sample, 1536/7680 = 0.2 s after the first block
            // starts, and sample 1535 lies 1535/7680 s after it; the 10 tick tolerance, one
            // microsecond, allows for rounding.
            Assert.Equal(first.AddSeconds(0.2), samples.GetTimeOfSample(samples.sample_count), TimeSpan.FromTicks(10));
            Assert.Equal(first.AddSeconds(1535.0 / 7680), samples.GetTimeOfSample(1535), TimeSpan.FromTicks(10));
        }

        [Fact]
        public void WaveformEventAppendShiftsTheNewPointsBySamplesHeld()
        {
            WaveformEvent wave = new WaveformEvent();
            EventPoints first = new EventPoints();
            first.points.Add(3, new TriggerPoint() { index = 3 });
            // Append returns how many samples the event holds after the block, here the 4 of the
            // first block, and 6 after the second.
            Assert.Equal(4, wave.Append(new Samples() { sample = new double[] { 1, 2, 3, 4 }, sample_count = 4 }, first));

            EventPoints second = new EventPoints();
            second.points.Add(1, new WaveformEventPoint() { index = 1 });
            second.points.Add(2, new TriggerPoint() { index = 2 });
            Assert.Equal(6, wave.Append(new Samples() { sample = new double[] { 5, 6 }, sample_count = 2 }, second));

            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6 }, wave.samples.sample);
            // the plain point moves past the 4 samples held, trigger points keep their index
            Assert.Equal(new[] { 2, 3, 5 }, Enumerable.Range(0, 3).Select(i => wave.event_points.points[i].index));
            // the first trigger point in index order
            Assert.Equal(2, wave.event_points.Trigger.index);
            Assert.Null(new EventPoints().Trigger);
        }

        static readonly DateTime Day = new DateTime(2026, 12, 14);

        /// <summary>
        /// A database with one device, one waveform setting and one day of waveform records, each
        /// given as (time, contiguous, memos).
        /// </summary>
        public static TestDatabase WaveDatabase(int device_type, int rate, int format, int hookup, params (DateTime, bool, string[])[] records)
        {
            TestDatabase t = new TestDatabase();
            t.DeviceTable();
            t.Device("W100", "Nexus 1200", device_type);
            t.Table("AllWaveformLogs", "LogTablesIndex INT", "Date/Time TIMESTAMP", "HTable BIT", "Recs INT");
            // LogTablesIndex 7 matches the WaveformLog_7 table made below, and Recs counts the
            // records given.
            t.Row("AllWaveformLogs", "LogTablesIndex", 7, "Date/Time", Day, "HTable", true, "Recs", records.Length);

            List<string> columns = new List<string>() { "Index INT", "SampleRate SHORT", "CaptureNum SHORT", "Mode SHORT", "HSI SHORT",
                "WaveEnables INT", "WaveEnables_Input BYTE", "PQEnables INT", "PQEnables_Input BYTE", "HookUp INT", "RecordFormat INT" };
            List<object> row = new List<object>() { "Index", 0, "SampleRate", rate, "CaptureNum", 1, "Mode", 0, "HSI", 0,
                "WaveEnables", 0x1FF, "WaveEnables_Input", (byte)1, "PQEnables", 0, "PQEnables_Input", (byte)0, "HookUp", hookup, "RecordFormat", format };
            // Each of the 12 channels gets an L1 and an L2 limit, each a value of 1.0 plus an
            // empty SAB text, which adds 48 columns to the 11 fixed ones.
            for (int i = 0; i < 12; i++)
                foreach (string limit in new[] { "L1", "L2" })
                {
                    columns.Add("C" + i + "_" + limit + " DOUBLE");
                    columns.Add("C" + i + "_" + limit + "SAB TEXT");
                    row.AddRange(new object[] { "C" + i + "_" + limit, 1.0, "C" + i + "_" + limit + "SAB", "" });
                }
            t.Table("PQWaveLogDataItem", columns.ToArray());
            t.Row("PQWaveLogDataItem", row.ToArray());

            columns = new List<string>() { "Date/Time TIMESTAMP", "ms SHORT", "DTmode SHORT", "WaveformNumber SHORT", "TriggeredBy1 TEXT",
                "TriggeredBy2 TEXT", "TriggerCode INT", "ConditionCode INT", "ConditionCode_Input SHORT", "Index INT", "WaveformTriggerNumber SHORT",
                "Contiguous BIT", "CaptureSequence SHORT", "SampleInTriggerCyc SHORT", "EndTriggerCycPT SHORT", "TimingPT SHORT",
                "WTDate/Time TIMESTAMP", "WTms SHORT", "WTDTmode SHORT", "OrigFirstSample INT", "OrigFirstWave INT", "OrigWNumber SHORT",
                "WSDT TIMESTAMP", "WSms SHORT", "WSDTmode INT", "WEDT TIMESTAMP", "WEms SHORT", "WEDTmode SHORT", "WDuration DOUBLE" };
            columns.AddRange(Enumerable.Range(0, 12).Select(i => "V" + i + " DOUBLE"));
            columns.AddRange(Enumerable.Range(0, 15).Select(i => "Sample" + i + " TEXT"));
            t.Table("WaveformLog_7", columns.ToArray());
            foreach (var r in records)
            {
                // WDuration is 0.001 times the most '\r'-separated values in any memo, so memos
                // "1\r2\r-1" and "3" give 0.003, and an empty memo still counts as one value. The
                // import test expects the event time at WTms, 250 ms, and the first sample time at
                // WSms, 100 ms.
                row = new List<object>() { "Date/Time", r.Item1, "ms", 0, "DTmode", 0, "WaveformNumber", 1, "TriggeredBy1", "", "TriggeredBy2", "",
                    "TriggerCode", 0, "ConditionCode", 0, "ConditionCode_Input", 0, "Index", 0, "WaveformTriggerNumber", 1, "Contiguous", r.Item2,
                    "CaptureSequence", 0, "SampleInTriggerCyc", 0, "EndTriggerCycPT", 0, "TimingPT", 1, "WTDate/Time", r.Item1, "WTms", 250,
                    "WTDTmode", 0, "OrigFirstSample", 0, "OrigFirstWave", 0, "OrigWNumber", 0, "WSDT", r.Item1, "WSms", 100, "WSDTmode", 0,
                    "WEDT", r.Item1, "WEms", 0, "WEDTmode", 0, "WDuration", 0.001 * r.Item3.Max(m => m.Split('\r').Length) };
                for (int i = 0; i < 12; i++)
                    row.AddRange(new object[] { "V" + i, 1.0 });
                // Memos fill Sample0 onward in order, and the columns past the last memo get empty
                // text.
                for (int i = 0; i < 15; i++)
                    row.AddRange(new object[] { "Sample" + i, i < r.Item3.Length ? r.Item3[i] : "" });
                t.Row("WaveformLog_7", row.ToArray());
            }
            return t;
        }

        /// <summary>Imports the waveform log of the database.</summary>
        public static LogEventList Import(TestDatabase t)
        {
            LogDB_v3 log = new LogDB_v3();
            // The StringBag text carries the database file name, and a new LogEventFilter is
            // passed to GetWaveformEvents.
            log.Init(new StringBag("[filename=" + t.FileName + "]"));
            return log.GetWaveformEvents(new LogEventFilter());
        }

        [Fact]
        public void WaveformImportGivesAnEventPerChannelAndCapture()
        {
            // one memo a channel: Va, Vb and Ia; the second capture is contiguous with the first
            string[] memos = { "1\r2\r-1", "3\r4\r5", "", "7\r8\r9" };
            // The record one second after 9:00 is contiguous, so it extends the first capture, and
            // there are two captures. Three channels in each give 6 events.
            using (TestDatabase t = WaveDatabase(3, 128, -1, 0, (Day.AddHours(9), false, memos),
                (Day.AddHours(9).AddSeconds(1), true, new[] { "6", "", "", "0" }), (Day.AddHours(10), false, memos)))
            {
                LogEventList events = Import(t);

                Assert.Equal(6, events.Count);
                // A second import under a culture that writes dates day first must find the same 6
                // events.
                Assert.Equal(6, TestDatabase.DayFirst(() => Import(t)).Count);
                Assert.Equal(new[] { "wave.Ia", "wave.Va", "wave.Vb" }, events.EventTypes);
                Assert.Equal("W100", events.Settings.SerialNumber);
                Assert.Equal("Meter W100", events.Settings.MeterDesignation);
                Assert.Equal("Nexus 1200", events.Settings.MeterType);

                WaveformEvent va = (WaveformEvent)events.GetEventsList(new[] { "wave.Va" })[0];
                Assert.Equal(Day.AddHours(9).AddMilliseconds(250), va.Timestamp);
                // The contiguous record's first memo, "6", follows the 1, 2, -1 of the first
                // record, so the largest sample is 6 and the smallest, -1, sits at index 2.
                Assert.Equal(new double[] { 1, 2, -1, 6 }, va.samples.sample);
                Assert.Equal("Voltage AN", va.samples.channel_label);
                Assert.Equal("an", va.samples.phase_label);
                Assert.Equal(Day.AddHours(9).AddMilliseconds(100), va.samples.time_first_sample);
                // 7680 equals 128 × 60, as in Cosine.
                Assert.Equal(7680, va.samples.samples_per_second);
                Assert.Equal(6, va.samples.max_sample);
                Assert.Equal(2, va.samples.min_sample_index);
                Assert.Equal(1, va.event_points.Trigger.index);

                WaveformEvent vb = (WaveformEvent)events.GetEventsList(new[] { "wave.Vb" })[0];
                Assert.Equal(new double[] { 3, 4, 5 }, vb.samples.sample);
                Assert.Equal("Current A", ((WaveformEvent)events.GetEventsList(new[] { "wave.Ia" })[1]).samples.channel_label);
            }
        }

        [Fact]
        public void WaveformLayoutsAndHookupsNameTheChannels()
        {
            // (device, rate, format, hookup, memos) and the channels as name:label:phase:samples
            var cases = new (int, int, int, int, string[], string[])[]
            {
                (3, 512, 0, 1, new[] { "1", "2", "3", "4" }, new[] { "Va:Voltage AB:ab:1 2 3 4" }),
                (4, 512, 0, 0, new[] { "1", "2" }, new[] { "Va:Voltage AN:an:1", "Vb:Voltage AN:an:2" }),
                (3, 256, 1, 0, new[] { "1\r2", "3", "4", "5", "6", "7", "0\r1" }, new[] { "Ia:Current A:a:1 2 3", "Ib:Current B:b:4 5",
                    "Ic:Current C:c:6 7", "Input.1:::0 1" }),
                (3, 512, 2, 1, new[] { "1", "2", "3", "4", "9" }, new[] { "Vc:Voltage CA:ca:1 2 3 4" }),
                (3, 256, 0, 2, new[] { "1", "2", "3", "4", "5", "6" }, new[] { "Va:Voltage AB:ab:1 2", "Vb:Voltage BC:bc:3 4", "Vc:Voltage CA:ca:5 6" }),
                (5, 128, -1, 0, new[] { "1" }, new string[0]),
            };
            // Each case gets its own database with one non-contiguous record, and both sides are
            // sorted, so the order of the import does not matter. In the first case, the four
            // single-value memos form one Va channel of four samples, labelled line to line for
            // hookup 1. The last case, device type 5, expects no events.
            foreach (var c in cases)
                using (TestDatabase t = WaveDatabase(c.Item1, c.Item2, c.Item3, c.Item4, (Day.AddHours(9), false, c.Item5)))
                {
                    LogEventList events = Import(t);
                    // Count is cast to int for Enumerable.Range, and each event is cast to
                    // WaveformEvent. An empty label or phase leaves nothing between the colons, as
                    // in "Input.1:::0 1".
                    IEnumerable<string> channels = Enumerable.Range(0, (int)events.Count).Select(i => ((WaveformEvent)events[i]).samples)
                        .Select(w => w.name + ":" + w.channel_label + ":" + w.phase_label + ":" + string.Join(" ", w.sample));
                    Assert.Equal(c.Item6.OrderBy(n => n), channels.OrderBy(n => n));
                }
        }
    }
}
