using System.Collections.Generic;
using LogUtils.DataSource.LogDB_v3;
using LogUtils.DataSource.LogDB_v3.Tables;
using RALDARA.Utilities;

namespace LogUtilsLib.Tests
{
    // job 6: meter information from a connected database
    public class MeterInformationTests
    {
        [Fact]
        public void QueriesTheMeterSerialTypeItemsAndRollover()
        {
            using (TestDatabase t = new TestDatabase())
            {
                t.DeviceTable();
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
                Assert.Equal(new[] { 201001, 5, 42 }, items);

                ulong rollover;
                Assert.Equal(1, log.GetRollover(200001, out rollover));
                Assert.Equal(10000000UL, rollover);
                Assert.Equal((int)ERROR_CODES.E_HANDLER_UNKNOWN, log.GetRollover(200000, out rollover));
                Assert.Equal(0UL, rollover);
            }
        }
    }
}
