using System;

#if !BESTHTTP_DISABLE_CACHING
using BestHTTP.Caching;
#endif

#if !BESTHTTP_DISABLE_COOKIES
using BestHTTP.Cookies;
#endif

namespace BestHTTP.Statistics
{
    [Flags]
    public enum StatisticsQueryFlags : byte
    {
        Connections = 0x01,
        Cache       = 0x02,
        Cookies     = 0x04,

        All = 0xFF
    }
}
