using System;

using RALDARA.App;

using LogUtils.Base;

namespace LogUtils.Base
{
	internal class ChangeLog : BaseChangeLog
	{
        public override void Init()
        {
            // ## 2011.08.03 ## Wednesday ## 12:40PM ##
            this.AddVersion("1.0.0.0", new DateTime(2011, 8, 3, 12, 40, 0));
            // :REVISION | Added to "initial" revision.
            this.AddChange("1.0.0.0", "Added Change Log.");
            this.AddChange("1.0.0.0", "Includes LogUtils.Base, and DataSource.LogDB_v3.");
        }
    }
}
