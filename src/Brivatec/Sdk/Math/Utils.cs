using System;
using UnityEngine;

namespace Brivatec.Sdk.Math
{
    public static class Utils
    {
        /// <summary>
        /// Returns min when val sorts below it and max when above it, otherwise val itself; min is
        /// checked first, so if min exceeds max the result is min for values below min and max for
        /// all others.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

    }
}
