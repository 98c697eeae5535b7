/*
 * Gives each test its own database file in a new temporary folder, opened through the wrapper. The
 * helpers build tables and rows and fail the test at once when a wrapper call does not return 1.
 * DeviceTable and Device use Table and Row to add a meter. Dispose clears the SQLite connection
 * pools before deleting the folder, so pooled connections no longer hold the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RALDARA.Types.Database;

namespace LogUtilsLib.Tests
{
    /// <summary>A new SQLite database file in a temporary folder, and the tables a test makes itself.</summary>
    public sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits without hyphens, so each instance gets a
        /// folder of its own; the constructor creates it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "logutils-" + Guid.NewGuid().ToString("N"));
        public readonly string FileName;
        public readonly DatabaseWrapper Db = new DatabaseWrapper();

        public TestDatabase()
        {
            Directory.CreateDirectory(Folder);
            FileName = Path.Combine(Folder, "log.db");
            Assert.Equal(1, Db.Connect(FileName, DatabaseWrapper.CONNECTION_TYPE.CONN_ACCESS_97));
        }

        /// <summary>Makes a table from "name TYPE" pairs.</summary>
        public void Table(string table, params string[] columns)
        {
            // Each spec is split at spaces and only the first two parts are used, so "Date/Time
            // TIMESTAMP" gives a name and a type, and a spec with no space throws at c[1].
            Assert.Equal(1, Db.CreateTable(table, columns.Select(c => c.Split(' '))
                .Select(c => new DB_Field() { name = c[0], type_str = c[1] }).ToList()));
        }

        /// <summary>Inserts a row from name/value pairs.</summary>
        public void Row(string table, params object[] pairs)
        {
            List<DB_Field> fields = new List<DB_Field>();
            // Names sit at even positions with their values after them; an odd count makes pairs[i
            // + 1] throw, and a non-string name fails the cast.
            for (int i = 0; i < pairs.Length; i += 2)
                fields.Add(new DB_Field() { name = (string)pairs[i], value = pairs[i + 1] });
            Assert.Equal(1, Db.Insert(table, null, fields.ToArray()));
        }

        public void DeviceTable()
        {
            Table("DeviceInformation", "DeviceTypeID INT", "DeviceType TEXT", "Address INT", "HardwareID TEXT",
                "HardwareName TEXT", "TimeZone TEXT", "HardwareTypeName TEXT", "VSwitch INT");
        }

        public void Device(string serial, string type_name, int type_id = 3)
        {
            Row("DeviceInformation", "DeviceTypeID", type_id, "DeviceType", "LAST", "Address", 1, "HardwareID", serial,
                "HardwareName", "Meter " + serial, "TimeZone", "UTC", "HardwareTypeName", type_name, "VSwitch", 0);
        }

        /// <summary>Events that note each post as "name desc data".</summary>
        public static RALDARA.Events.Events Recorder(List<string> posts)
        {
            RALDARA.Events.Events events = new RALDARA.Events.Events();
            // The kind is dropped and a null data adds no trailing space, so a post of ("open",
            // kind, "file", null) is noted as "open file".
            events.Posted += (name, kind, desc, data) => posts.Add(name + " " + desc + (data == null ? "" : " " + data));
            return events;
        }

        /// <summary>Runs f under a culture that writes dates day first.</summary>
        public static T DayFirst<T>(Func<T> f)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                return f();
            }
            finally
            {
                // Restoring the culture in finally puts it back even when f throws.
                CultureInfo.CurrentCulture = culture;
            }
        }

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
