// Stands in for Unity's LightmapSettings, LightmapData, LightProbes and RenderSettings: the scene's
// baked lighting and fog, kept as data.
namespace UnityEngine
{
  public sealed class LightProbes : Object
  {
  }

  public sealed class LightmapData
  {
    public Texture2D lightmapColor { get; set; }
    public Texture2D lightmapDir { get; set; }
  }

  public static class LightmapSettings
  {
    private static LightmapData[] s_lightmaps = new LightmapData[0];

    /// <summary>The scene's lightmaps; never null (an empty array when none).</summary>
    public static LightmapData[] lightmaps
    {
      get { return s_lightmaps; }
      set { s_lightmaps = value ?? new LightmapData[0]; }
    }

    public static LightProbes lightProbes { get; set; }
  }

  public static class RenderSettings
  {
    public static bool fog { get; set; }
    public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
    public static Color fogColor { get; set; } = Color.gray;
    public static float fogStartDistance { get; set; }
    public static float fogEndDistance { get; set; } = 300f;
    public static Material skybox { get; set; }
  }
}
