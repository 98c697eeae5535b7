/*
 * Checks each table helper through a full cycle: create its table, insert one record and then a
 * list, query the rows back, and update one. HistLogTimeIndex and HistLog take the numbers 3 and
 * 14 on every call to pick their table, while ScaledFormats queries are narrowed by profile.
 */
using System;
using System.Collections.Generic;
using LogUtils.DataSource.LogDB_v3.Tables;

namespace LogUtilsLib.Tests
{
    // the public table helpers
    public class TableHelperTests
    {
        /// <summary>
        /// T0 carries 250 ms, which the time index keeps in its own ms field.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2026, 12, 14, 14, 0, 5, 250);

        [Fact]
        public void TimeIndexRowsGoInComeBackAndChange()
        {
            using (TestDatabase t = new TestDatabase())
            {
                Assert.Equal(1, HistLogTimeIndex.CreateTable(t.Db, 3, 14, false));
                Assert.Equal(1, HistLogTimeIndex.InsertRecord(t.Db, 3, 14, new HistLogTimeIndex.Record(T0)));
                // InsertRecords returns how many rows it wrote.
                Assert.Equal(2, HistLogTimeIndex.InsertRecords(t.Db, 3, 14, new List<HistLogTimeIndex.Record>()
                    { new HistLogTimeIndex.Record(T0.AddMinutes(10)), new HistLogTimeIndex.Record(T0.AddMinutes(20)) }));

                HistLogTimeIndex table = new HistLogTimeIndex(t.Db);
                // Rows are numbered from 1 in insert order, so [2] is the T0 + 10 minutes row,
                // with its 250 ms kept in ms.
                Assert.Equal(3, table.QueryTable(3, 14));
                Assert.Equal(T0.AddMinutes(10), table[2].Timestamp);
                Assert.Equal(250, table[2].ms);
                table.Clear();
                // A range from a quarter second before T0 to T0 + 10 minutes takes the first two
                // rows, the end row included.
                Assert.Equal(2, table.QueryTable(3, 14, T0.AddSeconds(-0.25), T0.AddMinutes(10)));

                // Lookup uses the time without its milliseconds plus a separate ms value. T0 + 20
                // min − 250 ms with ms 250 finds row 3, while the same time with ms 0 finds
                // nothing.
                HistLogTimeIndex.Record record = table.QueryRecord(3, 14, T0.AddMinutes(20).AddMilliseconds(-250), 250);
                Assert.Equal(3, record.Index);
                record.DTMode = 2;
                // UpdateRecord writes the changed DTMode back, as the next lookup shows.
                Assert.Equal(1, table.UpdateRecord(3, 14, record));
                Assert.Equal(2, table.QueryRecord(3, 14, record._timestamp, 250).DTMode);
                Assert.Null(table.QueryRecord(3, 14, record._timestamp, 0));
            }
        }

        [Fact]
        public void ValueRowsGoInComeBackAndChange()
        {
            using (TestDatabase t = new TestDatabase())
            {
                Assert.Equal(1, HistLog.CreateTable(t.Db, 3, 14, false));
                // InsertRecord returns 4 here, equal to the record's Index; InsertRecords returns
                // its row count.
                Assert.Equal(4, HistLog.InsertRecord(t.Db, 3, 14, new HistLog.Record() { Index = 4, DataID = 101, Value = 1.5 }));
                Assert.Equal(2, HistLog.InsertRecords(t.Db, 3, 14, new List<HistLog.Record>()
                    { new HistLog.Record() { Index = 5, DataID = 101, Value = 2.5 }, new HistLog.Record() { Index = 5, DataID = 102, Value = 3.5 } }));

                HistLog table = new HistLog(t.Db);
                Assert.Equal(3, table.QueryTable(3, 14));
                // Index 5 holds two rows, for ids 101 and 102, and the indexer gives the 101 row.
                // QueryRecord picks a row by index and id together.
                Assert.Equal(101, table[5].DataID);
                Assert.Equal(3.5, table.QueryRecord(3, 14, 5, 102).Value);
                // Index 4 has only id 101, so asking for 102 gives null.
                Assert.Null(table.QueryRecord(3, 14, 4, 102));

                // The update finds its row by Index and DataID.
                Assert.Equal(1, table.UpdateRecord(3, 14, new HistLog.Record() { Index = 4, DataID = 101, Value = 9.5 }));
                Assert.Equal(9.5, table.QueryRecord(3, 14, 4, 101).Value);
            }
        }

        [Fact]
        public void ScaledFormatRowsGoInComeBackAndChange()
        {
            using (TestDatabase t = new TestDatabase())
            {
                Assert.Equal(1, ScaledFormats.CreateTable(t.Db, false));
                Assert.Equal(1, ScaledFormats.InsertRecord(t.Db, new ScaledFormats.Record() { ProfileIndex = 1, FormatID = 1, Digits = 2 }));
                Assert.Equal(1, ScaledFormats.InsertRecord(t.Db, new ScaledFormats.Record() { ProfileIndex = 2, FormatID = 1, Digits = 3 }));

                ScaledFormats table = new ScaledFormats(t.Db);
                // With no argument, every profile's row comes back; with a profile index, only
                // that profile's row.
                Assert.Equal(2, table.QueryTable());
                table.Clear();
                Assert.Equal(1, table.QueryTable(2));
                ScaledFormats.Record record = table.Records.Values[0];
                Assert.Equal(3, record.Digits);

                record.Units = 2;
                Assert.Equal(1, table.UpdateRecord(record));
                // Clearing and querying again makes Units come from the database, not from the
                // record object just changed.
                table.Clear();
                table.QueryTable(2);
                Assert.Equal(2, table.Records.Values[0].Units);
            }
        }
    }
}
