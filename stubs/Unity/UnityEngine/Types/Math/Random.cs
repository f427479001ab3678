// Stands in for Unity's Random: a deterministic xorshift128 generator. It starts from a fixed seed,
// so runs repeat; InitState reseeds it.
using System;

namespace UnityEngine
{
  public static class Random
  {
    private static readonly object s_lock = new object();
    private static uint s_x, s_y, s_z, s_w;

    static Random()
    {
      InitState(0);
    }

    public static void InitState(int seed)
    {
      lock (s_lock)
      {
        s_x = (uint)seed;
        s_y = s_x * 1812433253u + 1u;
        s_z = s_y * 1812433253u + 1u;
        s_w = s_z * 1812433253u + 1u;
      }
    }

    private static uint NextUInt()
    {
      lock (s_lock)
      {
        uint t = s_x ^ (s_x << 11);
        s_x = s_y;
        s_y = s_z;
        s_z = s_w;
        s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
        return s_w;
      }
    }

    /// <summary>A number in [0, 1], both ends included.</summary>
    public static float value
    {
      get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
    }

    /// <summary>A number in [minInclusive, maxInclusive].</summary>
    public static float Range(float minInclusive, float maxInclusive)
    {
      return minInclusive + (maxInclusive - minInclusive) * value;
    }

    /// <summary>An integer in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
    public static int Range(int minInclusive, int maxExclusive)
    {
      if (maxExclusive <= minInclusive)
      {
        return minInclusive;
      }
      return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
    }

    /// <summary>A point inside the circle of radius 1 around the origin.</summary>
    public static Vector2 insideUnitCircle
    {
      get
      {
        float angle = value * 2f * Mathf.PI;
        float radius = (float)Math.Sqrt(value);
        return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
      }
    }
  }
}
