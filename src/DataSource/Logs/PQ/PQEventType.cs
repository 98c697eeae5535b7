/*
 * Combinable PQ event flags; UNKNOWN sets no bit, and the condition flags use the upper 16 bits.
 */
using System;
using RALDARA.Utilities.Conversion;

namespace LogUtils.DataSource.Logs.PQ
{
    [Flags]
    public enum PQEventType
    {
        UNKNOWN = 0x00,
        SURGE = 0x01,
        SAG = 0x02,
        OUT_CONDITION = 0x00010000,
        RETURN_CONDITION = 0x00020000
    }

}
