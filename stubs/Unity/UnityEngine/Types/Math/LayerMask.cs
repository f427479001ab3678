// Stands in for Unity's LayerMask: a bit mask of layers, and the layer-name table.
namespace UnityEngine
{
  public struct LayerMask
  {
    // Unity's built-in layers. The project's own layer names live in its TagManager settings, which are
    // not shipped; here each other name gets the next free user layer (8 to 31) the first time it is asked for.
    private static readonly string[] s_names = new string[32];
    private static readonly object s_lock = new object();

    static LayerMask()
    {
      s_names[0] = "Default";
      s_names[1] = "TransparentFX";
      s_names[2] = "Ignore Raycast";
      s_names[4] = "Water";
      s_names[5] = "UI";
    }

    private int _mask;

    public int value { get { return _mask; } set { _mask = value; } }

    /// <summary>The layer index of a layer name; -1 for an empty name or when all 32 layers are taken.</summary>
    public static int NameToLayer(string layerName)
    {
      if (string.IsNullOrEmpty(layerName))
      {
        return -1;
      }
      lock (s_lock)
      {
        for (int i = 0; i < s_names.Length; i++)
        {
          if (s_names[i] == layerName)
          {
            return i;
          }
        }
        for (int i = 8; i < s_names.Length; i++)
        {
          if (s_names[i] == null)
          {
            s_names[i] = layerName;
            return i;
          }
        }
        return -1;
      }
    }
  }
}
