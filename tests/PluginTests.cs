/*
 * Checks what the host sees of the plug-in: the name, description, version and file extensions a
 * DataSourceLoader reports for LogDB_v3, and the one change-log class found in the LogDB_v3
 * assembly.
 */
using System;
using System.Linq;
using LogUtils.DataSource;
using LogUtils.DataSource.LogDB_v3;
using RALDARA.App;

namespace LogUtilsLib.Tests
{
    // what the host reads of the plug-in
    public class PluginTests
    {
        [Fact]
        public void PluginReportsTheDataSourceNameAndVersion()
        {
            DataSourceLoader loader = new DataSourceLoader(new LogDB_v3());
            Assert.Equal("DataSource.LogDB_v3", loader.Name);
            Assert.Equal("", loader.Description);
            Assert.Equal("1.0.0.0", loader.Version);
            // Loader points back at the loader itself.
            Assert.Same(loader, loader.Loader);
            Assert.Empty(loader.FileExtensions);

            // A loader built with no data source reports null for name, description and version.
            DataSourceLoader empty = new DataSourceLoader();
            Assert.Null(empty.Name);
            Assert.Null(empty.Description);
            Assert.Null(empty.Version);
        }

        [Fact]
        public void ChangeLogHoldsTheFirstVersion()
        {
            // Single fails unless exactly one subclass of BaseChangeLog exists in the assembly. It
            // is created by reflection, and Init is called before Versions is read.
            Type type = typeof(LogDB_v3).Assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(BaseChangeLog)));
            BaseChangeLog log = (BaseChangeLog)Activator.CreateInstance(type);
            log.Init();

            // There is exactly one version entry, and its version matches what the loader reports.
            BaseChangeLog.VersionEntry version = Assert.Single(log.Versions);
            Assert.Equal("1.0.0.0", version.Version);
            Assert.Equal(new DateTime(2011, 8, 3, 12, 40, 0), version.Date);
            Assert.Equal(new[] { "Added Change Log.", "Includes LogUtils.Base, and DataSource.LogDB_v3." }, version.Changes);
        }
    }
}
