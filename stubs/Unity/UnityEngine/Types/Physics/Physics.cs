// Stands in for Unity's Physics and RaycastHit: there is no physics scene headless, so a raycast never hits.
namespace UnityEngine
{
  public struct RaycastHit
  {
    public Collider collider { get; set; }
  }

  public static class Physics
  {
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
      hitInfo = default(RaycastHit);
      return false;
    }
  }
}
