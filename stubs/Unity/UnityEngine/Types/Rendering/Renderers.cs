// Stands in for Unity's Renderer, MeshRenderer and SkinnedMeshRenderer: the materials of a renderer, as data.
// As in Unity, reading material(s) gives the renderer its own copies of its shared materials.
namespace UnityEngine
{
  public class Renderer : Component
  {
    private Material[] _sharedMaterials;

    /// <summary>The materials shared with other renderers; a placeholder renderer has one blank material.</summary>
    public Material[] sharedMaterials
    {
      get { return (Material[])Shared.Clone(); }
      set { _sharedMaterials = (Material[])(value ?? new Material[0]).Clone(); }
    }

    /// <summary>This renderer's own materials (copied from the shared ones on first read); a new array each time.</summary>
    public Material[] materials
    {
      get
      {
        MakeOwnCopies();
        return (Material[])_sharedMaterials.Clone();
      }
      set { sharedMaterials = value; }
    }

    public Material material
    {
      get
      {
        MakeOwnCopies();
        return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
      }
      set
      {
        Material[] current = Shared.Length > 0 ? (Material[])Shared.Clone() : new Material[1];
        current[0] = value;
        _sharedMaterials = current;
      }
    }

    private Material[] Shared
    {
      get { return _sharedMaterials ?? (_sharedMaterials = new[] { new Material() }); }
    }

    private void MakeOwnCopies()
    {
      Material[] copies = (Material[])Shared.Clone();
      for (int i = 0; i < copies.Length; i++)
      {
        if (copies[i] != null && copies[i].Owner != this)
        {
          copies[i] = new Material(copies[i]) { name = copies[i].name + " (Instance)", Owner = this };
        }
      }
      _sharedMaterials = copies;
    }
  }

  public class MeshRenderer : Renderer
  {
  }

  public class SkinnedMeshRenderer : Renderer
  {
  }
}
