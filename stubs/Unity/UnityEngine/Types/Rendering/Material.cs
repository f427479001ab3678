// Stands in for Unity's Material: a shader plus property values, kept as data.
using System.Collections.Generic;

namespace UnityEngine
{
  public class Material : Object
  {
    /// <summary>A property value by id. Kept in a list of structs so that Instantiate copies it per material.</summary>
    private struct Property
    {
      public int Id;
      public object Value;
    }

    private List<Property> _properties = new List<Property>();
    private int? _renderQueue;

    /// <summary>The renderer that made this material as its own copy (see Renderer.materials).</summary>
    internal Renderer Owner;

    public Material(Shader shader)
    {
      this.shader = shader;
      name = shader != null ? shader.name : "";
    }

    /// <summary>A copy of source, with its shader and property values.</summary>
    public Material(Material source)
    {
      shader = source.shader;
      name = source.name;
      _properties = new List<Property>(source._properties);
      _renderQueue = source._renderQueue;
    }

    /// <summary>A blank material on the default shader (what a placeholder asset gets).</summary>
    public Material() : this(Shader.Find("Standard"))
    {
    }

    public Shader shader { get; set; }

    /// <summary>The render queue; 2000 (geometry) until set.</summary>
    public int renderQueue
    {
      get { return _renderQueue ?? 2000; }
      set { _renderQueue = value; }
    }

    private void Set(int id, object value)
    {
      int index = _properties.FindIndex(p => p.Id == id);
      if (index < 0)
      {
        _properties.Add(new Property { Id = id, Value = value });
      }
      else
      {
        _properties[index] = new Property { Id = id, Value = value };
      }
    }

    private T Get<T>(int id)
    {
      int index = _properties.FindIndex(p => p.Id == id);
      return index >= 0 && _properties[index].Value is T value ? value : default(T);
    }

    public void SetFloat(int nameID, float value) { Set(nameID, value); }

    public void SetTextureOffset(int nameID, Vector2 value) { Set(nameID, value); }
    public Vector2 GetTextureOffset(int nameID) { return Get<Vector2>(nameID); }
  }
}
