/*
 * Adds nothing to LogDescription; it gives PQ events their own description type.
 */
using LogUtils.Base;

namespace LogUtils.DataSource.Logs.PQ
{
    public class PQLogDescription : LogDescription
    {
        public PQLogDescription() : base() { }
    }
}
