/*
 * Checks the meter queries LogDB_v3 answers from a database: serial number and meter type from the
 * device table, the list of data ids, and a rollover value taken from the scaled-format row of the
 * current profile. TestDatabase helpers build only the tables each query reads. LogDB_v3 is built
 * either on the open database or from a file name alone. Queries return 1 when they find an
 * answer, GetRollover returns 0 when no profile exists, and all of them return
 * E_DB_CONNECTION_FAILED without a connection.
 */
using System.Collections.Generic;
using LogUtils.DataSource.LogDB_v3;
using LogUtils.DataSource.LogDB_v3.Tables;
using RALDARA.Utilities;

namespace LogUtilsLib.Tests
{
    // meter information from a connected database
    public class MeterInformationTests
    {
        [Fact]
        public void QueriesTheMeterSerialTypeItemsAndRollover()
        {
            using (TestDatabase t = new TestDatabase())
            {
                t.DeviceTable();
                // With two device rows, both the serial and the type come from B200, the second
                // row.
                t.Device("A100", "Nexus 1200");
                t.Device("B200", "Nexus 1500");
                t.Table("DataPoints", "DataID INT");
                foreach (int id in new[] { 201001, 5, 42 })
                    t.Row("DataPoints", "DataID", id);
                t.Table("AllProfiles", "ProfileIndex INT");
                t.Row("AllProfiles", "ProfileIndex", 1);
                t.Row("AllProfiles", "ProfileIndex", 2);
                ScaledFormats.CreateTable(t.Db, false);
                // profile 2 is the current one: digits 1 (6), kilo (3), 2 decimals gives 10^7
                ScaledFormats.InsertRecord(t.Db, new ScaledFormats.Record() { ProfileIndex = 1, Digits = 3, Units = 2 });
                ScaledFormats.InsertRecord(t.Db, new ScaledFormats.Record() { ProfileIndex = 2, Digits = 1, Units = 1, Decimals = 2 });

                LogDB_v3 log = new LogDB_v3(t.Db);

                string serial, type;
                Assert.Equal(1, log.QuerySerialNumber(out serial));
                Assert.Equal("B200", serial);
                Assert.Equal(1, log.QueryMeterType(out type));
                Assert.Equal("Nexus 1500", type);

                List<int> items = new List<int>();
                Assert.Equal(1, log.QueryItemsList(items));
                // QueryItemsList gives the ids in the order their rows were added, not sorted.
                Assert.Equal(new[] { 201001, 5, 42 }, items);

                ulong rollover;
                // Data id 200001 gets a rollover. 200000 is refused with E_HANDLER_UNKNOWN, and
                // the out value is set to 0.
                Assert.Equal(1, log.GetRollover(200001, out rollover));
                Assert.Equal(10000000UL, rollover);
                Assert.Equal((int)ERROR_CODES.E_HANDLER_UNKNOWN, log.GetRollover(200000, out rollover));
                Assert.Equal(0UL, rollover);

                // a data source given only the file name connects on the first query
                LogDB_v3 named = new LogDB_v3();
                named.Init(new RALDARA.Utilities.Collections.StringBag("[filename=" + t.FileName + "]"));
                Assert.Equal(1, named.QuerySerialNumber(out serial));
                Assert.Equal("B200", serial);
            }
        }

        [Fact]
        public void RolloverFollowsDigitsUnitsAndDecimals()
        {
            using (TestDatabase t = new TestDatabase())
            {
                t.Table("AllProfiles", "ProfileIndex INT");
                ScaledFormats.CreateTable(t.Db, false);
                LogDB_v3 log = new LogDB_v3(t.Db);
                ulong rollover;
                // With no profile row, GetRollover returns 0 rather than an error code.
                Assert.Equal(0, log.GetRollover(200001, out rollover));

                // (digits, units, decimals) and the power of ten; values out of range keep 5 digits,
                // unit 1 and no decimals
                int profile = 0;
                foreach (var c in new[] { (0, 0, 0, 5), (3, 2, 0, 14), (2, 0, 6, 1), (9, 9, 9, 6), (1, -1, -1, 7) })
                {
                    // Each pass adds a profile with the next index, and the rollover follows that
                    // newest row, so one log object sees five different formats.
                    t.Row("AllProfiles", "ProfileIndex", ++profile);
                    ScaledFormats.InsertRecord(t.Db, new ScaledFormats.Record() { ProfileIndex = profile, Digits = c.Item1, Units = c.Item2, Decimals = c.Item3 });
                    Assert.Equal(1, log.GetRollover(300000, out rollover));
                    Assert.Equal((ulong)System.Math.Pow(10, c.Item4), rollover);
                }
            }
        }

        [Fact]
        public void QueriesWithoutAConnectionFail()
        {
            // A wrapper that was never opened makes every query return E_DB_CONNECTION_FAILED.
            LogDB_v3 log = new LogDB_v3(new RALDARA.Types.Database.DatabaseWrapper());
            string text;
            ulong rollover;
            Assert.Equal((int)ERROR_CODES.E_DB_CONNECTION_FAILED, log.QuerySerialNumber(out text));
            Assert.Equal((int)ERROR_CODES.E_DB_CONNECTION_FAILED, log.QueryMeterType(out text));
            Assert.Equal((int)ERROR_CODES.E_DB_CONNECTION_FAILED, log.QueryItemsList(new List<int>()));
            Assert.Equal((int)ERROR_CODES.E_DB_CONNECTION_FAILED, log.GetRollover(200001, out rollover));
        }
    }
}
