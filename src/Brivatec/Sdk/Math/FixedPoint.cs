using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Brivatec.Sdk.Math
{
    /// <summary>
    /// Deterministic 48.16 fixed-point number: Value is the raw long, 65536 means 1.0. Results
    /// depend only on integer arithmetic, so every device computes the same combat. The range is
    /// wide enough for millisecond times and power ratings; MaxValue stays 32767.99998, the stat
    /// cap. In JSON it is a plain number, e.g. 1.5.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(FixedPointJsonConverter))]
    public struct FixedPoint : IEquatable<FixedPoint>
    {
        public const int FractionalBits = 16;
        public const int One = 1 << FractionalBits;

        public static readonly FixedPoint Zero = new FixedPoint();
        public static readonly FixedPoint zero = Zero;
        public static readonly FixedPoint MaxValue = FromRaw(int.MaxValue);

        /// <summary>
        /// The raw 48.16 value.
        /// </summary>
        public long Value;

        public FixedPoint(int value)
        {
            Value = (long)value << FractionalBits;
        }

        public static FixedPoint FromRaw(long raw)
        {
            var result = new FixedPoint();
            result.Value = raw;
            return result;
        }

        /// <summary>
        /// Rounds to the nearest raw step, halves away from zero; d * 65536 is exact in double,
        /// so the result depends only on the value given.
        /// </summary>
        public static FixedPoint FromDouble(double value)
        {
            return FromRaw((long)System.Math.Round(value * One, MidpointRounding.AwayFromZero));
        }

        public static FixedPoint FromDecimal(decimal value)
        {
            return FromRaw((long)System.Math.Round(value * One, MidpointRounding.AwayFromZero));
        }

        public decimal ToDecimal()
        {
            return (decimal)Value / One;
        }

        public static implicit operator FixedPoint(int value)
        {
            return FromRaw((long)value << FractionalBits);
        }

        public static implicit operator FixedPoint(long value)
        {
            return FromRaw(value << FractionalBits);
        }

        public static implicit operator FixedPoint(float value)
        {
            return FromDouble(value);
        }

        public static implicit operator FixedPoint(double value)
        {
            return FromDouble(value);
        }

        /// <summary>
        /// Truncates toward zero, as a cast from float does: -1.5 gives -1.
        /// </summary>
        public static explicit operator int(FixedPoint value)
        {
            return (int)(value.Value / One);
        }

        public static explicit operator long(FixedPoint value)
        {
            return value.Value / One;
        }

        public static explicit operator float(FixedPoint value)
        {
            return (float)((double)value.Value / One);
        }

        public static FixedPoint operator +(FixedPoint a, FixedPoint b)
        {
            return FromRaw(unchecked(a.Value + b.Value));
        }

        public static FixedPoint operator -(FixedPoint a, FixedPoint b)
        {
            return FromRaw(unchecked(a.Value - b.Value));
        }

        public static FixedPoint operator -(FixedPoint a)
        {
            return FromRaw(unchecked(-a.Value));
        }

        /// <summary>
        /// The 128-bit product is shifted back, which rounds toward negative infinity.
        /// </summary>
        public static FixedPoint operator *(FixedPoint a, FixedPoint b)
        {
            return FromRaw(unchecked((long)(((Int128)a.Value * b.Value) >> FractionalBits)));
        }

        /// <summary>
        /// Truncates toward zero like integer division; dividing by zero throws.
        /// </summary>
        public static FixedPoint operator /(FixedPoint a, FixedPoint b)
        {
            return FromRaw(unchecked((long)(((Int128)a.Value << FractionalBits) / b.Value)));
        }

        public static FixedPoint operator %(FixedPoint a, FixedPoint b)
        {
            return FromRaw(a.Value % b.Value);
        }

        public static bool operator ==(FixedPoint a, FixedPoint b)
        {
            return a.Value == b.Value;
        }

        public static bool operator !=(FixedPoint a, FixedPoint b)
        {
            return a.Value != b.Value;
        }

        public static bool operator <(FixedPoint a, FixedPoint b)
        {
            return a.Value < b.Value;
        }

        public static bool operator >(FixedPoint a, FixedPoint b)
        {
            return a.Value > b.Value;
        }

        public static bool operator <=(FixedPoint a, FixedPoint b)
        {
            return a.Value <= b.Value;
        }

        public static bool operator >=(FixedPoint a, FixedPoint b)
        {
            return a.Value >= b.Value;
        }

        public static FixedPoint Abs(FixedPoint value)
        {
            return value.Value < 0 ? -value : value;
        }

        public static FixedPoint Min(FixedPoint a, FixedPoint b)
        {
            return a.Value <= b.Value ? a : b;
        }

        public static FixedPoint Max(FixedPoint a, FixedPoint b)
        {
            return a.Value >= b.Value ? a : b;
        }

        /// <summary>
        /// min is checked first, like Utils.Clamp.
        /// </summary>
        public static FixedPoint Clamp(FixedPoint value, FixedPoint min, FixedPoint max)
        {
            if (value.Value < min.Value) return min;
            if (value.Value > max.Value) return max;
            return value;
        }

        /// <summary>
        /// Rounds to the nearest whole number, halves away from zero: 2.5 gives 3, -2.5 gives -3.
        /// </summary>
        public static FixedPoint Round(FixedPoint value)
        {
            long raw = value.Value;
            long half = One / 2;
            long rounded = raw >= 0
                ? (raw + half) / One * One
                : -((-raw + half) / One * One);
            return FromRaw(rounded);
        }

        public bool Equals(FixedPoint other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is FixedPoint && Equals((FixedPoint)obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return ToDecimal().ToString(CultureInfo.InvariantCulture);
        }
    }
}
