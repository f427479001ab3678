// Stands in for Unity's Screen: a fixed landscape phone screen of 1334 x 750 pixels at 326 dpi (there is
// no display headless); the auto-rotation flags are kept as data.
namespace UnityEngine
{
  public static class Screen
  {
    public static int width { get { return 1334; } }
    public static int height { get { return 750; } }
    public static float dpi { get { return 326f; } }
    public static bool autorotateToLandscapeLeft { get; set; } = true;
    public static bool autorotateToLandscapeRight { get; set; } = true;
  }
}
