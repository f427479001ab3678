// Stands in for Unity's Mesh and MeshFilter: a mesh is only its bounding box here (no vertices headless).
namespace UnityEngine
{
  public sealed class Mesh : Object
  {
    public Bounds bounds { get; set; }
  }

  public class MeshFilter : Component
  {
    private Mesh _mesh;

    /// <summary>The filter's mesh; a blank one when none was set.</summary>
    public Mesh mesh
    {
      get { return _mesh ?? (_mesh = new Mesh()); }
      set { _mesh = value; }
    }
  }
}
