// Stands in for Unity's Quaternion: a rotation value type with real math. Euler angles are in
// degrees and applied in Unity's order (z, then x, then y).
using System;
using System.Globalization;

namespace UnityEngine
{
  public struct Quaternion : IEquatable<Quaternion>
  {
    public const float kEpsilon = 1E-06f;

    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w)
    {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

    /// <summary>The rotation as Euler angles in degrees, each in [0, 360).</summary>
    public Vector3 eulerAngles
    {
      get
      {
        // Rotation matrix entries of R = Ry * Rx * Rz.
        float m12 = 2f * (y * z - w * x);
        float m02 = 2f * (x * z + w * y);
        float m22 = 1f - 2f * (x * x + y * y);
        float m10 = 2f * (x * y + w * z);
        float m11 = 1f - 2f * (x * x + z * z);
        float m00 = 1f - 2f * (y * y + z * z);
        float m20 = 2f * (x * z - w * y);
        float ax = (float)Math.Atan2(-m12, Math.Sqrt(m02 * m02 + m22 * m22));
        float ay, az;
        if (Math.Abs(m12) < 0.9999999f)
        {
          ay = (float)Math.Atan2(m02, m22);
          az = (float)Math.Atan2(m10, m11);
        }
        else
        {
          ay = (float)Math.Atan2(-m20, m00);
          az = 0f;
        }
        return new Vector3(NormalizeAngle(ax * Mathf.Rad2Deg), NormalizeAngle(ay * Mathf.Rad2Deg), NormalizeAngle(az * Mathf.Rad2Deg));
      }
      set { this = Euler(value); }
    }

    private static float NormalizeAngle(float degrees)
    {
      degrees = degrees % 360f + 0f;
      if (degrees < 0f)
      {
        degrees += 360f;
      }
      return degrees >= 360f ? 0f : degrees;
    }

    private static Quaternion AngleAxis(float angle, Vector3 axis)
    {
      axis = axis.normalized;
      if (axis.sqrMagnitude == 0f)
      {
        return identity;
      }
      float half = angle * Mathf.Deg2Rad * 0.5f;
      float s = (float)Math.Sin(half);
      return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
    }

    public static Quaternion Euler(float x, float y, float z)
    {
      return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    }

    public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

    /// <summary>The rotation that turns Vector3.forward to forward with its up side towards up.</summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
      Vector3 f = forward.normalized;
      if (f.sqrMagnitude == 0f)
      {
        return identity;
      }
      Vector3 r = Vector3.Cross(upwards, f).normalized;
      if (r.sqrMagnitude == 0f)
      {
        return FromToRotation(Vector3.forward, f);
      }
      Vector3 u = Vector3.Cross(f, r);
      return FromMatrix(r.x, u.x, f.x, r.y, u.y, f.y, r.z, u.z, f.z);
    }

    public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

    /// <summary>The shortest rotation that turns fromDirection to toDirection.</summary>
    private static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
    {
      Vector3 a = fromDirection.normalized;
      Vector3 b = toDirection.normalized;
      float dot = Vector3.Dot(a, b);
      if (dot < -0.999999f)
      {
        Vector3 axis = Vector3.Cross(Vector3.right, a);
        if (axis.sqrMagnitude < 1E-06f)
        {
          axis = Vector3.Cross(Vector3.up, a);
        }
        return AngleAxis(180f, axis);
      }
      Vector3 c = Vector3.Cross(a, b);
      return Normalize(new Quaternion(c.x, c.y, c.z, 1f + dot));
    }

    private static Quaternion FromMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
    {
      float trace = m00 + m11 + m22;
      Quaternion q;
      if (trace > 0f)
      {
        float s = (float)Math.Sqrt(trace + 1f) * 2f;
        q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
      }
      else if (m00 > m11 && m00 > m22)
      {
        float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
        q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
      }
      else if (m11 > m22)
      {
        float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
        q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
      }
      else
      {
        float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
        q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
      }
      return Normalize(q);
    }

    public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

    private static Quaternion Normalize(Quaternion q)
    {
      float m = (float)Math.Sqrt(Dot(q, q));
      return m < Mathf.Epsilon ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
    }

    public static Quaternion Inverse(Quaternion q)
    {
      float sqr = Dot(q, q);
      return sqr < Mathf.Epsilon ? identity : new Quaternion(-q.x / sqr, -q.y / sqr, -q.z / sqr, q.w / sqr);
    }

    /// <summary>Angle in degrees between two rotations.</summary>
    public static float Angle(Quaternion a, Quaternion b)
    {
      float dot = Math.Min(Math.Abs(Dot(a, b)), 1f);
      return dot > 1f - kEpsilon ? 0f : (float)Math.Acos(dot) * 2f * Mathf.Rad2Deg;
    }

    /// <summary>Normalized linear interpolation along the shorter way; t is clamped to [0, 1].</summary>
    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
      t = Mathf.Clamp01(t);
      float sign = Dot(a, b) < 0f ? -1f : 1f;
      return Normalize(new Quaternion(
        a.x + (sign * b.x - a.x) * t,
        a.y + (sign * b.y - a.y) * t,
        a.z + (sign * b.z - a.z) * t,
        a.w + (sign * b.w - a.w) * t));
    }

    /// <summary>Spherical interpolation along the shorter way; t is clamped to [0, 1].</summary>
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }

    private static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
    {
      float dot = Dot(a, b);
      if (dot < 0f)
      {
        b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
        dot = -dot;
      }
      if (dot > 0.9995f)
      {
        return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
      }
      double theta = Math.Acos(dot);
      double sinTheta = Math.Sin(theta);
      float wa = (float)(Math.Sin((1 - t) * theta) / sinTheta);
      float wb = (float)(Math.Sin(t * theta) / sinTheta);
      return Normalize(new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w));
    }

    /// <summary>Turns from towards to by at most maxDegreesDelta degrees.</summary>
    public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
    {
      float angle = Angle(from, to);
      if (angle == 0f)
      {
        return to;
      }
      return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
    }

    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    /// <summary>Rotates the point by this rotation.</summary>
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      Vector3 u = new Vector3(q.x, q.y, q.z);
      Vector3 t = 2f * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }

    /// <summary>Equal when both describe (nearly) the same rotation, as Unity compares them.</summary>
    public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 1f - kEpsilon; }
    public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

    public bool Equals(Quaternion other) { return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w); }
    public override bool Equals(object other) { return other is Quaternion q && Equals(q); }
    public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }
  }
}
