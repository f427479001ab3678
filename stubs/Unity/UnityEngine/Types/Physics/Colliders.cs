// Stands in for Unity's Collider, SphereCollider and CapsuleCollider: collision shapes as data (there
// is no physics simulation; see Physics).
namespace UnityEngine
{
  public class Collider : Component
  {
    public bool enabled { get; set; } = true;
  }

  public class SphereCollider : Collider
  {
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
  }

  public class CapsuleCollider : Collider
  {
    public Vector3 center { get; set; }
    public float height { get; set; } = 2f;
  }
}
