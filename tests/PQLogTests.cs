/*
 * Builds a PQ log as LogDB_v3 reads it: an AllPQLogs row naming table PQLog_3, and five rows in
 * that table. It then checks the events GetEvents returns for the PQ log type. Each row becomes
 * one PQEvent whose time, channel, duration, worst-case values and event type come from its
 * columns. The device table supplies the list's serial number.
 */
using System;
using System.Linq;
using LogUtils.Base;
using LogUtils.DataSource.LogDB_v3;
using LogUtils.DataSource.Logs;
using LogUtils.DataSource.Logs.PQ;
using RALDARA.Utilities.Collections;

namespace LogUtilsLib.Tests
{
    // the PQ log import
    public class PQLogTests
    {
        [Fact]
        public void PQImportGivesAnEventPerRecordWithItsConditionFlags()
        {
            DateTime day = new DateTime(2026, 12, 14);
            using (TestDatabase t = new TestDatabase())
            {
                t.DeviceTable();
                t.Device("P100", "Nexus 1200");
                t.Table("AllPQLogs", "LogTablesIndex INT", "Date/Time TIMESTAMP", "HTable BIT", "Recs INT");
                // LogTablesIndex 3 points at PQLog_3, the table created next.
                t.Row("AllPQLogs", "LogTablesIndex", 3, "Date/Time", day, "HTable", true, "Recs", 5);
                t.Table("PQLog_3", "INDEX INT", "CHANNELID SHORT", "CHANNELNAME TEXT", "CONDITIONCODE SHORT", "CONDITIONNAME TEXT",
                    "DURATION DOUBLE", "EDTMODE SHORT", "EndDate/Time TIMESTAMP", "ENDMS DOUBLE", "ESAMPLE SHORT", "EWNUMBER SHORT",
                    "PQ% DOUBLE", "PQVALUE DOUBLE", "SDTMODE SHORT", "SSAMPLE SHORT", "StartDate/Time TIMESTAMP", "STARTMS DOUBLE",
                    "SWNUMBER SHORT", "WAVEFORMLINK BIT");
                // One row per condition code, each an hour after the last, with duration, percent
                // and value stepping up by one per row.
                int[] codes = { 1, 2, -1, -2, 0 };
                for (int i = 0; i < codes.Length; i++)
                    t.Row("PQLog_3", "INDEX", i, "CHANNELID", 1, "CHANNELNAME", "Va", "CONDITIONCODE", codes[i], "CONDITIONNAME", "",
                        "DURATION", 0.5 + i, "EDTMODE", 0, "EndDate/Time", day.AddHours(9 + i), "ENDMS", 0.0, "ESAMPLE", 0, "EWNUMBER", 0,
                        "PQ%", 80.0 + i, "PQVALUE", 96.0 + i, "SDTMODE", 0, "SSAMPLE", 0, "StartDate/Time", day.AddHours(9 + i),
                        "STARTMS", 250.5, "SWNUMBER", 0, "WAVEFORMLINK", false);

                LogDB_v3 log = new LogDB_v3();
                log.Init(new StringBag("[filename=" + t.FileName + "]"));
                LogEventList events = log.GetEvents(new LogEventFilter() { log_type = LogEventType.PQ });

                Assert.Equal(5, events.Count);
                // The same import run under TestDatabase.DayFirst still yields five events.
                Assert.Equal(5, TestDatabase.DayFirst(() => log.GetEvents(new LogEventFilter() { log_type = LogEventType.PQ })).Count);
                Assert.Equal("P100", events.Settings.SerialNumber);
                PQEvent first = (PQEvent)events[0];
                // The event time is StartDate/Time plus STARTMS milliseconds: 09:00 plus 250.5 ms.
                Assert.Equal(day.AddHours(9).AddMilliseconds(250.5), first.Timestamp);
                Assert.Equal("pq", first.Description.Name);
                Assert.Equal("Va", first.EventDesc.channel);
                Assert.Equal(0.5, first.EventDesc.duration);
                Assert.Equal(80.0, first.EventDesc.worst_case_percent);
                Assert.Equal(96.0, first.EventDesc.worst_case_value);
                // Condition code 1 maps to a surge and 2 to a sag, each with both the out and
                // return flags. -1 gives out only, -2 return only, and 0 UNKNOWN.
                Assert.Equal(new[]
                {
                    PQEventType.SURGE | PQEventType.OUT_CONDITION | PQEventType.RETURN_CONDITION,
                    PQEventType.SAG | PQEventType.OUT_CONDITION | PQEventType.RETURN_CONDITION,
                    PQEventType.OUT_CONDITION, PQEventType.RETURN_CONDITION, PQEventType.UNKNOWN
                }, Enumerable.Range(0, 5).Select(i => ((PQEvent)events[i]).EventDesc.event_type));
            }
        }
    }
}
