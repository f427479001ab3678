/*
 * Bit-flag locations that can be combined, so Ground | Table equals 5.
 */
using System;

namespace Pegasus.Location
{
    [Flags]
    public enum Location
    {
        Ground = 1,
        Floor = 1 << 1,
        Table = 1 << 2
    }
}
