// Stands in for Unity's Bounds: an axis-aligned box given by its centre and extents.
using System;

namespace UnityEngine
{
  public struct Bounds : IEquatable<Bounds>
  {
    private Vector3 _center;
    private Vector3 _extents;

    public Vector3 center { get { return _center; } set { _center = value; } }
    public Vector3 extents { get { return _extents; } set { _extents = value; } }
    public Vector3 max { get { return _center + _extents; } }

    public bool Equals(Bounds other) { return _center.Equals(other._center) && _extents.Equals(other._extents); }
    public override bool Equals(object other) { return other is Bounds b && Equals(b); }
    public override int GetHashCode() { return HashCode.Combine(_center, _extents); }

    public override string ToString()
    {
      return "Center: " + _center + ", Extents: " + _extents;
    }
  }
}
