// Stands in for Unity's textures (Texture, Texture2D, RenderTexture) and Sprite: sized assets with no
// pixels (nothing is drawn headless).
namespace UnityEngine
{
  public class Texture : Object
  {
    public virtual int width { get; set; }
    public virtual int height { get; set; }
  }

  public class Texture2D : Texture
  {
    public Texture2D(int width, int height)
    {
      this.width = width;
      this.height = height;
    }

    public Texture2D()
    {
    }

    /// <summary>Would copy screen pixels into the texture; there are none headless.</summary>
    public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
    {
    }

    public void Apply()
    {
    }
  }

  public class RenderTexture : Texture
  {
    public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
    {
      this.width = width;
      this.height = height;
      this.depth = depth;
      this.format = format;
    }

    public int depth { get; set; }
    public RenderTextureFormat format { get; set; }

    /// <summary>Would allocate the texture on the graphics card; there is none headless.</summary>
    public bool Create()
    {
      return true;
    }

    public void Release()
    {
    }
  }

  public class Sprite : Object
  {
    private Texture2D _texture;

    /// <summary>The texture the sprite is cut from; a blank one for a placeholder sprite.</summary>
    public Texture2D texture
    {
      get { return _texture ?? (_texture = new Texture2D { name = name }); }
    }
  }
}
