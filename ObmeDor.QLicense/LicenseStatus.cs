/*
 * License check outcomes as bit flags, so several can combine in one value.
 */
using System;

namespace ObmeDor.QLicense
{
    [Flags]
    public enum LicenseStatus
    {
        UNDEFINED = 0,
        VALID = 1,
        INVALID = 2,
        EXPIRED = 4,
        CRACKED = 8
    }
}
