/*
 * Reports Unity's game clock in whole milliseconds.
 */
using UnityEngine;

namespace QuareTor.Sdk.Helpers
{
    public static class TimeHelpers
    {
        public static long GetTimeInMilliseconds()
        {
            // The cast truncates, so 1.2345 s gives 1234.
            var timeInMilliseconds = (long) (Time.time * 1000);
            return timeInMilliseconds;
        }
    }
}
