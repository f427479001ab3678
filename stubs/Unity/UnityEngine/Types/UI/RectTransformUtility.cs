// Stands in for Unity's RectTransformUtility: maps between screen pixels and a RectTransform's local
// plane. The screen point is cast as a ray onto the rectangle's plane: straight along +z from the plane
// z = 0 with a null camera (a screen-space overlay canvas), else from the camera.
namespace UnityEngine
{
  public static class RectTransformUtility
  {
    /// <summary>The pixel position of a world point seen by cam; with a null cam, its x and y.</summary>
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
    {
      if (cam == null)
      {
        return new Vector2(worldPoint.x, worldPoint.y);
      }
      return cam.WorldToScreenPoint(worldPoint);
    }

    /// <summary>The point in rect's local space under screenPoint; false when the view ray misses its plane.</summary>
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
      localPoint = Vector2.zero;
      if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint))
      {
        return false;
      }
      localPoint = rect.InverseTransformPoint(worldPoint);
      return true;
    }

    /// <summary>True when screenPoint lies inside rect's rectangle.</summary>
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
    {
      return RectangleContainsScreenPoint(rect, screenPoint, null);
    }

    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
    {
      return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
    }

    private static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
    {
      worldPoint = Vector3.zero;
      Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
      Vector3 normal = rect.rotation * Vector3.back;
      float denominator = Vector3.Dot(ray.direction, normal);
      if (Mathf.Abs(denominator) < 1E-06f)
      {
        return false;
      }
      float distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
      if (cam != null && distance < 0f)
      {
        return false;
      }
      worldPoint = ray.GetPoint(distance);
      return true;
    }
  }
}
