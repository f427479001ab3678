// Stands in for Unity's Input and Touch: headless there is no mouse or touch screen, so no button is
// ever pressed, there are no touches and the pointer stays at the origin.
using System;

namespace UnityEngine
{
  public struct Touch
  {
    public Vector2 position { get; set; }
    public Vector2 deltaPosition { get; set; }
  }

  public static class Input
  {
    public static Vector3 mousePosition { get { return Vector3.zero; } }

    public static int touchCount { get { return 0; } }

    public static bool GetMouseButton(int button)
    {
      return false;
    }

    public static bool GetMouseButtonDown(int button)
    {
      return false;
    }

    /// <summary>The touch at index; there are none, so every index is out of range.</summary>
    public static Touch GetTouch(int index)
    {
      throw new ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");
    }
  }
}
