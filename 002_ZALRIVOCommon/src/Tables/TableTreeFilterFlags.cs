/*
 * Filter options for a table tree that can be combined.
 */
using System;

namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// Each value is its own bit, so both options together give 1 | 2 = 3.
    /// </summary>
    [Flags]
    public enum TableTreeFilterFlags
    {
        None = 0,
        PreserveOriginalOrder = 1,
        Asynchronous = 2,
    }
}
