// Stands in for Unity's QualitySettings: the settings the game reads and sets, kept as data.
namespace UnityEngine
{
  public static class QualitySettings
  {
    public static int vSyncCount { get; set; } = 1;
    public static int asyncUploadBufferSize { get; set; } = 16;
    public static int asyncUploadTimeSlice { get; set; } = 2;
  }
}
