// Stands in for Unity's Rect: a 2D rectangle given by its minimum corner and size.
using System;
using System.Globalization;

namespace UnityEngine
{
  public struct Rect : IEquatable<Rect>
  {
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height)
    {
      this.x = x;
      this.y = y;
      this.width = width;
      this.height = height;
    }

    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
    {
    }

    public Vector2 size
    {
      get { return new Vector2(width, height); }
      set { width = value.x; height = value.y; }
    }

    public float xMin { get { return Math.Min(x, x + width); } }
    public float xMax { get { return Math.Max(x, x + width); } }
    public float yMin { get { return Math.Min(y, y + height); } }
    public float yMax { get { return Math.Max(y, y + height); } }

    /// <summary>True when the point lies inside; the minimum edges count as inside, the maximum ones do not.</summary>
    public bool Contains(Vector2 point)
    {
      return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
    }

    public bool Equals(Rect other) { return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height); }
    public override bool Equals(object other) { return other is Rect r && Equals(r); }
    public override int GetHashCode() { return HashCode.Combine(x, y, width, height); }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
  }
}
